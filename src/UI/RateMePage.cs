/*
 * Builds the page shown after the user says whether they like the app, and the constructor picks
 * one of two layouts from the like flag. The unhappy layout collects free-text feedback, logs it
 * and closes. The happy layout offers four buttons wired to the handlers above, which log the
 * choice and, except for rate-now, pop the page. The shared Settings.ShowRateReminder flag is
 * cleared by the never and already choices and by the unhappy layout itself. Later, rate-now and
 * the back button leave that flag unchanged.
 */
using System;

using Xamarin.Forms;
using TorlaDex.UI.CustomControls;

namespace TorlaDex.UI
{
    public class RateMePage : PELMETRAContentPage
    {
        /// <summary>
        /// Pops the page without touching ShowRateReminder, so the reminder stays enabled.
        /// </summary>
        private async void BtnLater_Clicked(object sender, EventArgs e)
        {
            Logger.LogWarning("RateMe - later clicked");
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Opens the store listing but neither pops the page nor clears ShowRateReminder, so the
        /// user comes back to this page and may be reminded again.
        /// </summary>
        private void BtnNow_Clicked(object sender, EventArgs e)
        {
            Logger.LogWarning("RateMe - Now clicked");
            Device.OpenUri(new Uri("https://play.google.com/store/apps/details?id=com.pelrarel.dushu"));
        }

        private async void BtnAlready_Clicked(object sender, EventArgs e)
        {
            Logger.LogWarning("RateMe - Already clicked");
            // Clearing the flag stops future reminders, and the thank-you toast is shown before
            // the page closes.
            Settings.ShowRateReminder = false;
            PELMETRAToast.Show("Thank you for rating DuShu!");
            await Navigation.PopAsync();
        }

        private async void BtnNever_Clicked(object sender, EventArgs e)
        {
            Logger.LogWarning("RateMe - Never clicked");
            Settings.ShowRateReminder = false;
            await Navigation.PopAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            Logger.LogWarning("RateMe - BackButton clicked");
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// like picks the layout: false builds the feedback form and true builds the rating
        /// buttons. The four button handlers are only attached in the liked branch.
        /// </summary>
        public RateMePage(bool like) : base(true)
        {
            StackLayout layout = new StackLayout { VerticalOptions = LayoutOptions.Center };
            BackgroundColor = Color.Black;

            //page if user wasn't happy with DuShu
            if (!like)
            {
                // Set as soon as the page is built, so the reminder is turned off whether the user
                // sends feedback or just goes back.
                Settings.ShowRateReminder = false;

                layout.AddChild(new Label { Text = "Sorry to hear that. What could we do to change your mind?", FontSize = 20, HorizontalTextAlignment = TextAlignment.Center });
                Editor edit = new Editor() { HeightRequest = 200 };
                layout.AddChild(edit);
                Button BtnSend = new Button { Text = "Send" };
                BtnSend.Clicked += async (object o, EventArgs e) =>
                {
                    // Blank or whitespace-only text is not logged, but the page still closes.
                    if (!string.IsNullOrWhiteSpace(edit.Text))
                        Logger.LogIssue("User Feedback", edit.Text, true);
                    await Navigation.PopAsync();
                    // Runs after the pop has completed, so the toast appears once the form is
                    // gone.
                    PELMETRAToast.Show("Thanks for your feedback!");
                };
                layout.AddChild(BtnSend);
                layout.AddChild(new Label { Text = "Feedback is anonymous, so we can't reply to it. If you'd like a reply please send an email to", HorizontalTextAlignment = TextAlignment.Center });
                layout.AddChild(new PELMETRASimpleLinkLabel("feedback@reader-app.example", () => Device.OpenUri(new Uri("mailto:feedback@reader-app.example?subject=Feedback"))) { HorizontalTextAlignment = TextAlignment.Center, OnDarkBackground = true });

                Content = layout;
            }
            else //page if user liked DuShu
            {
                layout.AddChild(new Label { Text = "Then please help us spread it by rating/reviewing it on the Play Store!", FontSize = 20, HorizontalTextAlignment = TextAlignment.Center });
                Button BtnNow = new Button { Text = "Rate it now", TextColor = Color.Green };
                Button BtnLater = new Button { Text = "Later", TextColor = Color.Yellow };
                Button BtnNever = new Button { Text = "Never", TextColor = Color.Red };
                Button BtnAlready = new Button { Text = "I already rated it", TextColor = Color.White };

                if (Globals.OnAndriod)
                {
                    BtnNow.TextColor = Color.Green;
                    BtnLater.TextColor = Color.Yellow;
                    BtnNever.TextColor = Color.Red;
                    BtnAlready.TextColor = Color.White;
                }
                
                layout.AddChild(BtnNow);
                layout.AddChild(BtnLater);
                layout.AddChild(BtnNever);
                layout.AddChild(BtnAlready);
                layout.AddChild(new PELMETRASimpleLinkLabel("Or like/share our Facebook page", () => Device.OpenUri(new Uri("https://social.example/reader-app/"))) { HorizontalTextAlignment = TextAlignment.Center, OnDarkBackground = true });
                layout.AddChild(new Label { Text = "The more users we get, the more we can invest in improving DuShu!\r\nIf you have any problems, complaints or suggestions, we'd love to hear your feedback! Please contact us by sending an email to ", HorizontalTextAlignment = TextAlignment.Center });
                layout.AddChild(new PELMETRASimpleLinkLabel("feedback@reader-app.example", () => Device.OpenUri(new Uri("mailto:feedback@reader-app.example?subject=Feedback"))) { HorizontalTextAlignment = TextAlignment.Center, OnDarkBackground = true });

                BtnNow.Clicked += BtnNow_Clicked;
                BtnLater.Clicked += BtnLater_Clicked;
                BtnAlready.Clicked += BtnAlready_Clicked;
                BtnNever.Clicked += BtnNever_Clicked;

                // Only this layout is wrapped in a ScrollView with the default margin; the
                // feedback form is set as Content directly.
                Content = new ScrollView { Content = layout, Margin = DEFAULT_PAGE_MARGIN };
            }
        }
    }
}
