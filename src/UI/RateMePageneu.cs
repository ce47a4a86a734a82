/*
 * Shows a rating prompt: five star icons in a row, with two hidden panels below them. Tapping a
 * star fills it and every star before it, disables all five, then reveals the feedback panel for
 * one to four stars or the store-rating panel for five. The feedback panel logs the typed text as
 * an issue and closes the page. The rating panel either opens the store listing or closes the page
 * with a thank-you toast. Building the rating panel can also grant a two-week free premium period.
 */
using System;
using System.Threading.Tasks;
using TorlaDex.UI.CustomControls;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorlaDex.UI
{
	public class RateMePageneu : PELMETRAContentPage
    {
		StackLayout slMain = new StackLayout()
		{
			VerticalOptions = LayoutOptions.Center
		};

		/// <summary>
		/// The constructor fills this array before any tap can happen, so each star's handler can
		/// update all five icons.
		/// </summary>
		PELMETRAStarIcon[] stars { get; }

		public RateMePageneu() : base(true)
        {
			try
			{
				this.BackgroundColor = Color.Black;

				stars = new PELMETRAStarIcon[5];

				var slStars = new StackLayout()
				{
					Orientation = StackOrientation.Horizontal,
					HorizontalOptions = LayoutOptions.Center
				};

				for (int i = 0; i <= 4; i++)
				{
					// Copying i gives each handler its own value. Capturing the loop variable
					// itself would leave every handler seeing 5 once the loop has finished.
					int max = i;

					async Task StarTappedEventHandler(bool val, string x, string y, string z)
					{
						for (int j = 0; j <= 4; j++)
						{
							// For example, tapping the third star gives max 2: stars 0 to 2 become
							// Starred and stars 3 and 4 become NotStarred.
							if (j <= max) stars[j].StarredState = PELMETRAStarIcon.StarredStates.Starred;
							else stars[j].StarredState = PELMETRAStarIcon.StarredStates.NotStarred;
							// Disabling every star means the rating can be chosen only once while
							// the page is open.
							stars[j].IsEnabled = false;
						}

						// Only the last star, max 4, leads to the rating panel; the first four
						// stars all lead to the feedback panel.
						if (max < 4) On4StarsOrLess();
						else On5Stars();
					};

					stars[i] = new PELMETRAStarIcon(false, StarTappedEventHandler);
					slStars.AddChild(stars[i]);
				}

				slMain.AddChild(slStars);

				Init4StarSL();
				Init5StarSL();

				Content = slMain;
			}
			catch (Exception ex)
			{
				// If any step throws, the error is logged and the page may be left with no
				// content.
				Logger.Log(ex, Logger.LogType.Error, ".ctor");
			}
        }

		StackLayout sl5Stars = new StackLayout();
		StackLayout sl4OrLess = new StackLayout();

		private void Init4StarSL()
		{
			sl4OrLess.IsVisible = false;

			var label1 = new Label()
			{
				Text = "What could we improve to make you rate us with 5 stars?",
				FontSize = 20,
				HorizontalTextAlignment = TextAlignment.Center
			};

			var edit = new Editor()
			{
				HeightRequest = 200
			};

			var btnNow = new PELMETRAButton("Send")
			{
				Large = true
			};

			// The page is popped first and the toast shown afterwards, so the toast appears over
			// the previous page.
			btnNow.Clicked += async (o, e) =>
			{
				Logger.LogIssue("User Feedback", edit.Text, true);
				await Navigation.PopAsync();
				PELMETRAToast.Show("Thanks for your feedback!", true);
			};

			var label2 = new Label()
			{
				Text = "Feedback is anonymous, so we can't reply to it. If you'd like a reply please send an email to",
				HorizontalTextAlignment = TextAlignment.Center
			};

			var email = new PELMETRASimpleLinkLabel("feedback@reader.example", () =>
			{
				Xamarin.Forms.Device.OpenUri(new Uri("mailto:feedback@reader.example?subject=Feedback"));
			})
			{
				HorizontalTextAlignment = TextAlignment.Center,
				OnDarkBackground = true
			};

			sl4OrLess.AddChild(label1);
			sl4OrLess.AddChild(edit);
			sl4OrLess.AddChild(btnNow);
			sl4OrLess.AddChild(label2);
			sl4OrLess.AddChild(email);

			slMain.AddChild(sl4OrLess);
		}

		private void Init5StarSL()
		{
			sl5Stars.IsVisible = false;

			string thankYou = "\nAs a thank you for your help we're giving you all premium features for free for the next two weeks!";

			// The free period is granted when this panel is built, before any star is tapped. It
			// is skipped for premium-bundle owners and for anyone already granted it. Setting
			// HadFree14Days stops the offer and its text from appearing again on later visits.
			if (Licensing.HasPremiumBundle || Licensing.HadFree14Days) thankYou = "";
			else
			{
				Licensing.NewFreeUntil = DateTime.Now.AddDays(14);
				Licensing.HadFree14Days = true;
			}

			var label1 = new PELMETRAWhiteLabel()
			{
				Text = $"Please help us spread the app by rating/reviewing it on the Play Store - 5-star-rating help us a lot to get the revenue we need to keep improving this app!{thankYou}",
				FontSize = 20,
				HorizontalTextAlignment = TextAlignment.Center
			};

			var btnNow = new PELMETRAButton("Rate/Review on the Play Store")
			{
				Large = true
			};

			var btnAlready = new PELMETRAButton("I already rated it")
			{
				Large = true
			};

			btnNow.Clicked += BtnNow_Clicked;
			btnAlready.Clicked += BtnAlready_Clicked;

			sl5Stars.AddChild(label1);
			sl5Stars.AddChild(btnNow);
			sl5Stars.AddChild(btnAlready);

			slMain.AddChild(sl5Stars);
		}

		void BtnNow_Clicked(object sender, EventArgs e)
		{
            Logger.LogWarning("RateMe - Now clicked", false);

            // Both store buttons turn the reminder off. For five stars these clicks are the only
            // place it is cleared, since On5Stars leaves it set.
            Settings.ShowRateReminder = false;

            Xamarin.Forms.Device.OpenUri(new Uri("https://play.google.com/store/apps/details?id=com.pelrarel.dushu"));
        }

		async void BtnAlready_Clicked(object sender, EventArgs e)
		{
            Logger.LogWarning("RateMe - Already clicked", false);

            Settings.ShowRateReminder = false;

            PELMETRAToast.Show("Thank you for rating DuShu!", false);

			await Navigation.PopAsync();
		}

		protected override bool OnBackButtonPressed()
		{
            Logger.LogWarning("RateMe - BackButton clicked", false);

			return base.OnBackButtonPressed();
		}

		/// <summary>
		/// A rating of four or fewer stops the reminder at once, then swaps the feedback panel in
		/// for the rating panel.
		/// </summary>
		public void On4StarsOrLess()
		{
			Settings.ShowRateReminder = false;
			sl4OrLess.IsVisible = true;
			sl5Stars.IsVisible = false;
		}

		public void On5Stars()
		{
			sl4OrLess.IsVisible = false;
			sl5Stars.IsVisible = true;
		}
	}
}
