/*
 * Builds a feedback form whose options depend on the feedback mode, then sends what the user
 * picked and typed to the issue log. The constructor lays out radio options, a message box, an
 * optional e-mail box and the buttons; the list `RadioButtons` then drives input checks, the text
 * of the report and the rule that only one option is checked at a time.
 * `RadioButton_CheckedChanged` keeps the options exclusive and changes the hint text, guarded
 * against re-entry. `BtnSend_Clicked` checks the input, asks an extra question for audio reports,
 * logs `GetErrorHeader` and `GetErrorText`, shows a toast and closes the page.
 */
using System;
using System.Collections.Generic;
using System.Net;

using Xamarin.Forms;
using TorlaDex.UI.CustomControls;
using XLabs.Forms.Controls;
using XLabs.Forms;

namespace TorlaDex.UI.TextPageAndHelpers {
    public class FeedbackPage : PELMETRAContentPage {
        /// <summary>
        /// Exercises and Flashcards modes show two options; any other mode shows a general option,
        /// the audio option and sometimes the sentence option. `rbOther` is shared across modes and
        /// only its label changes.
        /// </summary>
        public FeedbackPage(FeedbackType mode) : base (true) {
            Mode = mode;
            Title = "Feedback";
            BackgroundColor = Color.Black;
            var sl = new StackLayout();
            string header = "What would you like to give feedback about?";
            var lblTop = new Label { Text = header };
            sl.AddChild(lblTop);
            if (mode == FeedbackType.Exercises) {
                rbExercises.Text = "The exercises";
                AddRB(sl, rbExercises);
                rbOther.Text = "Something else";
                AddRB(sl, rbOther);
                RadioButtons = new List<CustomRadioButton> {rbExercises, rbOther };
            } else if (mode == FeedbackType.Flashcards) {
                rbFlashcards.Text = "The flashcards";
                AddRB(sl, rbFlashcards);
                rbOther.Text = "Something else";
                AddRB(sl, rbOther);
                RadioButtons = new List<CustomRadioButton> { rbFlashcards, rbOther };
            } else {
                rbOther.Text = "The app in general";
                AddRB(sl, rbOther);
                // The sentence option appears only when the saved text cannot be edited, yet
                // `rbSentence` is still put in `RadioButtons` below, where it stays unchecked if
                // it was never shown.
                if (!Annotation.SavedText.CanBeEdited) {
                    rbSentence.Text = "issue with the current sentence";
                    AddRB(sl, rbSentence);
                }
                rbAudio.Text = "the audio";
                AddRB(sl, rbAudio);

                RadioButtons = new List<CustomRadioButton> { rbSentence, rbAudio, rbOther };
            }
            sl.AddChild(lblNote);
            sl.AddChild(txtMsg);

            var lblEmail = new Label { Text = "E-Mail-Address (optional; but we can't answer if you don't provide it)" };
            sl.AddChild(lblEmail);
            // The field is filled from the stored address, and `GetErrorText` saves any address
            // the user enters back to `Settings.EMail`.
            txtEmail.Text = Settings.EMail;
            sl.AddChild(txtEmail);

            btnSend.Clicked += BtnSend_Clicked;
            btnReview.Clicked += BtnReview_Clicked;
            sl.AddChild(btnReview);
            sl.AddChild(btnSend);

            Content = new ScrollView { Content = sl };
        }

        private void BtnReview_Clicked(object sender, EventArgs e) {
            Device.OpenUri(new Uri("https://play.google.com/store/apps/details?id=com.readandlearn." + Settings.Language));
        }

        /// <summary>
        /// The checks run in a fixed order: an option must be chosen, then the message must not be
        /// blank, then audio reports need a confirmation. Each failed check returns early and
        /// leaves the page open so the user can correct it.
        /// </summary>
        private async void BtnSend_Clicked(object sender, EventArgs e) {
            bool selected = false;
            CustomRadioButton rb = null;
            // The loop keeps the last checked option. Because the options are exclusive, this is
            // normally the only one.
            foreach (var r in RadioButtons) {
                if (r.Checked) {
                    rb = r;
                    selected = true;
                }
            }
            if (!selected) {
                await DisplayAlert("Nothing selected", "Please select what kind of feedback you'd like to give", "OK");
                return;
            }
            if (string.IsNullOrWhiteSpace(txtMsg.Text)) {
                await DisplayAlert("Need details", "Please enter your feedback in the box", "OK");
                return;
            }
            bool doLog = true;
            if (rb == rbAudio) {
                if (!await DisplayAlert("About Audio", "Please check the FAQ section about audio and follow the advice there before reporting an audio error", "I did", "Read it now")) {
                    await Navigation.PushAsync(new MainMenuPages.FAQPage());
                    return;
                }
            }
            if (doLog) {
                // `GetErrorText` is called here, so an address the user typed is saved to the
                // settings only when a report is actually sent.
                Logger.LogIssue(GetErrorHeader(), "Error in " + GetErrorText(),  true);
                PELMETRAToast.Show("Thanks for the feedback! We'll look into it and get back to you if you entered an e-mail-address.", IOSToastType.Short);
            }
            await Navigation.PopAsync();
        }

        List<CustomRadioButton> RadioButtons;
        CustomRadioButton rbSentence = new CustomRadioButton();
        CustomRadioButton rbAudio = new CustomRadioButton();
        CustomRadioButton rbOther = new CustomRadioButton();
        CustomRadioButton rbExercises = new CustomRadioButton();
        CustomRadioButton rbFlashcards = new CustomRadioButton();
        Editor txtMsg = new Editor { HeightRequest=60, BackgroundColor = Color.FromRgb(20, 20, 20) };
        Editor txtEmail = new Editor { BackgroundColor = Color.FromRgb(20, 20, 20) };
        Label lblNote = new Label { Text = "Please give us some more details about the issue." };
        PELMETRAButton btnSend = new PELMETRAButton("Send", false) { Large=true };
        PELMETRAButton btnReview = new PELMETRAButton("Public Review", false) { Large = true, IsVisible=false };

        FeedbackType Mode;
        /// <summary>
        /// `OnSizeAllocated` can run many times, for example on rotation, so this flag makes the
        /// default selection happen only on the first layout. In Text mode both assignments are
        /// false, so nothing starts checked.
        /// </summary>
        bool _defaultChecked = false;
        protected override void OnSizeAllocated(double width, double height) {
            base.OnSizeAllocated(width, height);
            if (_defaultChecked) {
                return;
            }
            _defaultChecked = true;
            rbExercises.Checked = Mode == FeedbackType.Exercises;
            rbFlashcards.Checked = Mode == FeedbackType.Flashcards;
        }

        /// <summary>
        /// Every option on the page is added through this method, so each one is wired to the
        /// exclusivity handler.
        /// </summary>
        void AddRB(StackLayout sl, CustomRadioButton rb) {
            sl.AddChild(rb);
            rb.CheckedChanged += RadioButton_CheckedChanged;
        }

        /// <summary>
        /// The header holds the version, a category, the text title, the sentence index and the
        /// sentence itself. The sentence and audio options keep the default category "Error in ".
        /// If the index is past the end, for example index 10 with 10 sentences, "Final page" is
        /// used instead of a sentence.
        /// </summary>
        public string GetErrorHeader() {
            string header = "Error in ";
            string sentence = "Final page";
            if (Annotation.CurrSentenceIdx < Annotation.Sentences.Length) {
                sentence = Annotation.Sentences[Annotation.CurrSentenceIdx].Trim('\r', '\n');
            }
            if (rbOther.Checked) {
                header = "General feedback";
            } else if (rbExercises.Checked) {
                header = "Exercises feedback ";
            } else if (rbFlashcards.Checked) {
                header = "Flashcards feedback ";
            }
            header = "V" + Settings.Version + " " + header;
            header = header + "\"" + Annotation.TextTitle + "\" senctence nr. " + Annotation.CurrSentenceIdx + " \"" + sentence + "\" ";
            return header;
        }
        /// <summary>
        /// The result is the label of the checked option, then ": ", the HTML-encoded message and
        /// the raw address. For example, audio checked, message "a&lt;b" and address "x" give "the
        /// audio: a&amp;lt;b Email: x".
        /// </summary>
        public string GetErrorText() {
            string error = "";
            foreach (var r in RadioButtons) {
                if (r.Checked) {
                    error = r.Text;
                }
            }
            string msg =  WebUtility.HtmlEncode(txtMsg.Text);
            if (!string.IsNullOrEmpty(txtEmail.Text)) {
                msg = msg + " Email: " + txtEmail.Text;
                Settings.EMail = txtEmail.Text;
            }
            if (!string.IsNullOrEmpty(msg)) {
                return error + ": " + msg;
            }
            return error;
        }
        /// <summary>
        /// Setting `other.Checked` below raises this event again, and this flag makes those nested
        /// calls return at once. Only the outer call then updates the note, and the loop cannot
        /// recurse.
        /// </summary>
        bool _inCheckedChanged = false;
        void RadioButton_CheckedChanged(object sender, XLabs.EventArgs<bool> e) {
            if (_inCheckedChanged) {
                return;
            }
            _inCheckedChanged = true;
            btnReview.IsVisible = false;
            // In Exercises and Flashcards modes the note is always "Your feedback:". In Text mode
            // it depends on which option raised the event.
            if (Mode != FeedbackType.Text) {
                lblNote.Text = "Your feedback:";
            } else if (sender == rbOther) {
                lblNote.Text = "Please give us some more details about the issue.";
            } else if (sender == rbAudio) {
                lblNote.Text = "Please note that audio is generated by Google text-to-speech and largely out of our control. If you're having general troubles with audio please check the FAQ for tips how to resolve them.";
            } else if (Annotation.DsText == null
                || (Annotation.CurrSentenceIdx < Annotation.DsText.HasTranslation.Count && !Annotation.DsText.HasTranslation[Annotation.CurrSentenceIdx])
                ) {
                if (sender == rbSentence) {
                    lblNote.Text = "You're reading a text that is not part of " + Globals.AppName + ". This issue it of our control, sorry.";
                }
            } else {
                lblNote.Text = "Please give us some more details about the issue.";
            }
            // Every option except the sender is unchecked, which keeps at most one option checked.
            foreach (CustomRadioButton other in RadioButtons) {
                if (other != sender) {
                    other.Checked = false;
                }
            }
            _inCheckedChanged = false;
        }
    }
}
