using System.Collections.Generic;
using System.IO;
using System.Linq;
using TorlaDex.AndroidHost;
using TorlaDex.Model;
using TorlaDex.UI.CustomControls;
using TorlaDex.UI.MainMenuPages;
using TorlaDex.UI.MainMenuPages.Tutorial;
using TorlaDex.UI.SettingsPages;
using Xamarin.Forms;
using Xunit;

namespace TorlaDex.Tests
{
	/// <summary>Settings, the Premium Version page and the tutorials, as the drawer opens them.</summary>
	[Collection(AppCollection.Name)]
	public class SettingsPremiumInfoTests
	{
		readonly AppFixture app;

		public SettingsPremiumInfoTests(AppFixture app)
		{
			this.app = app;
		}

		INavigation Navigation => ((FlyoutPage)app.App.MainPage).Detail.Navigation;

		static IEnumerable<Element> All(Element element)
		{
			yield return element;
			foreach (Element child in ((IElementController)element).LogicalChildren.ToList())
				foreach (Element descendant in All(child))
					yield return descendant;
		}

		static Picker ShowPinyinPicker(Page page) => All(page).OfType<Picker>().First(p => p.Items.Contains("For unknown characters"));

		static PELMETRACheckBox CheckBox(Page page, string label) =>
			All(page).OfType<PELMETRACheckBox>().First(c => c.Children.OfType<Label>().Any(l => l.Text == label));

		/// <summary>
		/// Pinyin "Never" and no usage data, chosen in General, are what the page shows after a
		/// restart (the settings file read anew); the vocabulary setting beside them stays.
		/// </summary>
		[Fact]
		public void GeneralSettingsStayAfterARestart()
		{
			const string usage = "Allow sending anonymous usage data";
			ShowPinyinOptions pinyin = Settings.ShowPinyin;
			bool charsKnown = Settings.SetCharsKnownAtSetWordKnown, logUsage = Settings.LogUsageDataSetting;
			string file = Plugin.Settings.CrossSettings.SettingsFilePath, copy = file + ".restart";
			try {
				app.Run(async () => {
					var page = new SettingsPage(true);
					await Navigation.PushAsync(page);
					ShowPinyinPicker(page).SelectedIndex = (int)ShowPinyinOptions.Never;
					CheckBox(page, usage).IsChecked = !logUsage;
					await Navigation.PopAsync();
				});
				File.Copy(file, copy, true);
				Plugin.Settings.CrossSettings.SettingsFilePath = copy;
				Settings.values.Clear();
				app.Run(async () => {
					var page = new SettingsPage(true);
					await Navigation.PushAsync(page);
					Assert.Equal("Never", ShowPinyinPicker(page).SelectedItem);
					Assert.Equal(!logUsage, CheckBox(page, usage).IsChecked);
					Assert.Equal(charsKnown, Settings.SetCharsKnownAtSetWordKnown);
					await Navigation.PopAsync();
				});
			} finally {
				Plugin.Settings.CrossSettings.SettingsFilePath = file;
				Settings.values.Clear();
				Settings.ShowPinyin = pinyin;
				Settings.LogUsageDataSetting = logUsage;
			}
		}

		/// <summary>
		/// The page offers the subscription and the one-time purchase; buying one, the restore and
		/// a made-up code all leave the app unpaid.
		/// </summary>
		[Fact]
		public void PurchaseRestoreAndWrongCodeLeaveItUnpaid()
		{
			int attempts = PremiumVersionPage.PurchaseAttemptsCount;
			app.Run(async () => {
				var page = new PremiumVersionPage();
				await Navigation.PushAsync(page);
				((IPageController)page).SendAppearing(); // as the phone does when it shows the page
			});
			app.Run(async () => {
				var list = All(Navigation.NavigationStack.Last()).OfType<ListView>().Single();
				Assert.Contains("restrictions of the free version", ((Label)list.Header).Text);
				var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
				Assert.Equal(new[] { Modules.Monthly, Modules.PremiumBundle },
					list.ItemsSource.Cast<PremiumVersionPage.ModulesViewModel>().Select(m => m.Module));
				list.NotifyRowTapped(1, rows[1]);
			});
			app.Run(async () => {
				Assert.Equal(attempts + 1, PremiumVersionPage.PurchaseAttemptsCount);
				await Globals.RestorePurchases();
				All((View)All(Navigation.NavigationStack.Last()).OfType<ListView>().Single().Footer).OfType<Entry>().Single().Text = "ABCD-1234-NOTVALID";
				Assert.False(Licensing.HasPremiumBundle);
				Assert.False(Licensing.HasModule(Modules.Monthly));
				await Navigation.PopAsync();
			});
		}

		/// <summary>The picker's Texts List Tutorial shows its two pages one tap after the other and closes after the last.</summary>
		[Fact]
		public void TutorialPagesOneAfterTheOther()
		{
			var picker = new TutorialPickerPage();
			TutorialPage tutorial = null;
			Label Text() => All(tutorial).OfType<Label>().First(l => !string.IsNullOrEmpty(l.Text));
			void Tap(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view);
			app.Run(async () => {
				await Navigation.PushAsync(picker);
				((IButtonController)All(picker).OfType<Button>().First(b => b.Text == "Texts List Tutorial")).SendClicked();
			});
			app.Run(async () => {
				tutorial = (TutorialPage)Navigation.NavigationStack.Last();
				HostPlatform.LayOut(app.App.MainPage);
			});
			Assert.Equal("Tutorial Page 1/2", tutorial.Title);
			Assert.StartsWith("This is the list of your texts.", Text().Text);
			app.Run(async () => Tap(Text()));
			Assert.Equal("Tutorial Page 2/2", tutorial.Title);
			Assert.StartsWith("Tap the menu button", Text().Text);
			app.Run(async () => Tap(Text()));
			Assert.Same(picker, Navigation.NavigationStack.Last());
			app.Run(() => Navigation.PopAsync());
		}
	}
}
