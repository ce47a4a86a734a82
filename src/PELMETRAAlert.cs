/*
 * Shows a yes/no alert on the page in front (the top of the main page's navigation) and runs
 * onYes or onNo with the answer.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorlaDex
{
	public static class PELMETRAAlert
	{
		public static async Task ShowAlert(string title, string msg, Action onYes, Action onNo, string yesText, string noText)
		{
			Page page = Application.Current.MainPage;
			if (page is MasterDetailPage masterDetailPage)
				page = masterDetailPage.Detail;
			if (page is NavigationPage navigationPage)
				page = navigationPage.CurrentPage;
			if (await page.DisplayAlert(title, msg, yesText, noText))
				onYes?.Invoke();
			else
				onNo?.Invoke();
		}
	}
}
