using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using TorlaDex.Model;
using Xamarin.Forms;

namespace TorlaDex
{
	public class ClipboardInfo
	{
		public ClipboardInfo()
		{
		}

		public string Text { get; set; }

		public bool ContainsHanzi { get; set; }

		public bool IsURI { get; set; }

		public bool Error { get; set; }

	}

	public static class ClipboardService
	{
		static IClipboardService OSDepInst => DependencyService.Get<IClipboardService>();

		public static string GetClipboard()
		{
			return OSDepInst.GetClipboard();
		}

		public static void SetClipboard(string text)
		{
			OSDepInst.SetClipboard(text);
		}

		public static async System.Threading.Tasks.Task<ClipboardInfo> GetClipboardTextLoadUri(Page parent)
		{
			var res = GetClipboardText();
			if (res.IsURI) res = await GetTextFromURI(res.Text, parent);
            if (!res.Error && !res.ContainsHanzi) await parent.DisplayAlert("No Chinese text found", "Copy any Chinese text (e.g. from the internet) and click this button to read it", "OK");
            return res;
		}


		public static ClipboardInfo GetClipboardText()
		{
			var res = new ClipboardInfo();
            res.Text = OSDepInst.GetClipboard();
            Uri uri = null;
            if (Uri.TryCreate(res.Text, UriKind.Absolute, out uri) && uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) uri = null;
            res.IsURI = uri != null;
            res.ContainsHanzi = res.IsURI || Hanzi.ContainsHanzi(res.Text);
            return res;
		}

		public static async Task<ClipboardInfo> GetTextFromURI (string url, Page parent)
		{
			var res = new ClipboardInfo ();
			Uri uri = null;
			try {
				uri = new Uri (url);
			} catch (Exception) {
            }
            if (uri != null) {
                try
                {                  
					var resp = WebRequest.Create(uri);
					using (var response = resp.GetResponse())
					using (var reader = new StreamReader(response.GetResponseStream()))
					{
						var content = await reader.ReadToEndAsync();
						res.Text = HtmlToText.ConvertHtml (content);
					}
				} catch (Exception) {
					await parent.DisplayAlert ("Error", "Couldn't load text from "+url+". Make sure that you're connected to the internet and the URL is correct", "OK");
					res.Error = true;
				}
			}
			res.ContainsHanzi = Hanzi.ContainsHanzi (res.Text);
			return res;
		}

	}
}
