/*
 * Builds a page where the user picks a feedback topic and then opens the device's mail client with
 * a prefilled message. The constructor fills the picker with topics chosen from the FeedbackType
 * it receives. The send handler checks the selection and, for audio reports on Android, may divert
 * to the FAQ page first. Otherwise it builds the body with GetEmailBody, which reads the shared
 * Annotation state and the session log, hands a mailto URI to the platform, then closes the page.
 */
namespace TorlaDex.UI.TextPageAndHelpers
{
    using System;

    public class FeedbackEmailPage : TorlaDex.UI.CustomControls.PELMETRAContentPage
    {
        private FeedbackType Mode;
        /// <summary>
        /// These strings are both the text shown in the picker and the values compared in
        /// BtnSend_Clicked and GetEmailBody, so editing one changes the matching as well.
        /// </summary>
        const string R_EXERCISES = "the exercises";
        const string R_OTHER = "something else";
        const string R_FLASHCARDS = "the flashcards";
        const string R_SENT = "the current sentence";
        const string R_AUDIO = "the audio";
        Xamarin.Forms.Editor txtMsg = new Xamarin.Forms.Editor()
        {
            HeightRequest = 60,
            BackgroundColor = Xamarin.Forms.Color.FromRgb(20, 20, 20),
        };
        CustomControls.PELMETRAButton btnSend = new CustomControls.PELMETRAButton("Write Email") { Large = true };
        Xamarin.Forms.Picker pReason = new Xamarin.Forms.Picker();

        public FeedbackEmailPage(FeedbackType mode)
            : base(true)
        {
            Mode = mode;
            Title = "Feedback";
            BackgroundColor = Xamarin.Forms.Color.Black;
            var main = new Xamarin.Forms.StackLayout();
            var msg = "If you'd like to give feedback, report an error in this sentence or the app in general, you can do it here.";
            msg = "What would you like to give feedback about?";
            var lblMain = new Xamarin.Forms.Label() { Text = msg };
            main.AddChild(lblMain);

            System.Collections.Generic.List<string> reasons;
            // Exercises mode gives three topics (exercises, audio, something else) and Flashcards
            // mode gives three. Any other mode starts with audio and something else, and puts the
            // current sentence first only when Annotation.SavedText.CanBeEdited is false.
            if (mode == FeedbackType.Exercises)
            {
                reasons = new System.Collections.Generic.List<string>() { R_EXERCISES, R_AUDIO, R_OTHER };
            }
            else if (mode == FeedbackType.Flashcards)
            {
                reasons = new System.Collections.Generic.List<string>() { R_FLASHCARDS, R_AUDIO, R_OTHER };
            }
            else
            {
                reasons = new System.Collections.Generic.List<string>() { R_AUDIO, R_OTHER };
                if (!Annotation.SavedText.CanBeEdited) { reasons.Insert(0, R_SENT); }
            }
            pReason.ItemsSource = reasons;
            // With the first entry preselected, SelectedItem is normally set; the null check in
            // BtnSend_Clicked covers the case where it is not.
            pReason.SelectedIndex = 0;
            main.AddChild(pReason);
            btnSend.Clicked += BtnSend_Clicked;
            main.AddChild(btnSend);
            Content = main;
        }

        async void BtnSend_Clicked(object sender, EventArgs e)
        {
            if (pReason.SelectedItem == null)
            {
                await DisplayAlert("Select reason", "Please select what you want to give us feedback about", "OK");
                return;
            }
            if (pReason.SelectedItem.ToString() == R_AUDIO && Globals.OnAndriod)
            {
                var mesg1 = "Please check the FAQ section about audio and follow the advice there before reporting an audio error";
                if (!(await DisplayAlert("About Audio", mesg1, "I did", "Read it now")))
                {
                    await Navigation.PushAsync(new MainMenuPages.FAQPage());
                    return;
                }
            }
            try
            {
                // Only the body is percent-encoded with Uri.EscapeDataString, so its newlines and
                // quotes survive inside the query string; the subject is concatenated as it is.
                string subject = "DuShu Feedback " + Settings.DeviceID;
                var body = GetEmailBody();
                Xamarin.Forms.Device.OpenUri(new Uri("mailto:feedback@mail.example?subject=" + subject + "&body=" + Uri.EscapeDataString(body)));
            }
            catch (Exception ex1)
            {
                await ShowErrorMessage(ex1);
            }
            // Runs after both the success path and the error path, so the page closes whether or
            // not the mail app opened.
            await Navigation.PopAsync();
        }

        public string GetEmailBody()
        {
            // Within this class it is only called after BtnSend_Clicked has checked SelectedItem
            // for null.
            var feedback = "Feedback about " + pReason.SelectedItem.ToString();
            feedback += " in DuShu V" + Settings.Version + " for " + (Globals.OnIOS ? "iOS" : "Android") + " " + Xamarin.Forms.DependencyService.Get<IVersionInfo>().OSVersion;
            // An index at or past the end means the reader is beyond the last sentence. For
            // example, with 10 sentences and CurrSentenceIdx 10, the placeholder "final page" is
            // used.
            string curSent = "final page";
            if (Annotation.CurrSentenceIdx < Annotation.Sentences.Length)
            {
                curSent = Annotation.Sentences[Annotation.CurrSentenceIdx].Trim('\r', '\n');
            }
            if (pReason.SelectedItem.ToString() == R_SENT)
            {
                // The reported number is the zero-based CurrSentenceIdx, so the first sentence
                // appears as nr. 0.
                feedback += $" - \"{Annotation.TextTitle}\" sentence nr. {Annotation.CurrSentenceIdx} \"{curSent}\"";
            }
            feedback += ":";
            // The blank lines leave room for the user to type their message above the log section.
            feedback += "\n\n\n\n\n\n\n";
            feedback += "Log Data (please include this if you're reporting an error):\n";
            feedback += Logger.GetSessionLog();
            return feedback;
        }
    }
}
