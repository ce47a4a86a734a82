/*
 * Downloads an RSS document for a FeedInfo and turns every rss/channel/item element into an
 * unsaved FeedItem tagged with the feed's URL and title. Missing child elements leave fields at
 * their defaults. Any failure shows a toast and returns whatever items were built before it.
 */
using TorlaDex.UI.CustomControls;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace TorlaDex.UI.MainPageAndHelpers.RSSFeed
{
	public static class FeedService
	{
		public static async Task<List<FeedItem>> GetFeedItems(FeedInfo fi)
		{
			string internalURL = fi.URL;
			string linkURL = fi.LinkURL;
			string feedTitle = fi.Title;

			List<FeedItem> feedItems = new List<FeedItem>();

			try
			{
				string result;
				using (WebClient wc = new WebClient())
				{
					byte[] response = wc.DownloadData(internalURL);

					// The bytes are decoded as UTF-8 whatever encoding the XML declares.
					result = Encoding.UTF8.GetString(response);
				}

				XmlDocument xml = new XmlDocument();
				// With no resolver, external DTDs and entities referenced by the feed are not
				// fetched.
				xml.XmlResolver = null;
				xml.LoadXml(result);

				XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(xml.NameTable);
				// Prefixes are mapped to the URIs the root element declares, so dc:creator and
				// content:encoded match whatever URIs this feed uses.
				xmlnsManager.AddNamespace("dc", xml.DocumentElement.GetNamespaceOfPrefix("dc"));
				xmlnsManager.AddNamespace("content", xml.DocumentElement.GetNamespaceOfPrefix("content"));

				// The path starts at an rss root, so a document with any other root element
				// produces an empty list.
				XmlNodeList rssNodes = xml.SelectNodes("rss/channel/item");

				for(int i = 0; i < rssNodes.Count; i++)
				{
					FeedItem item = new FeedItem()
					{
						FeedURL = internalURL,
						FeedTitle = feedTitle
					};
					// The feed's LinkURL is the fallback when an item has no link element.
					item.Link = linkURL;
					if (rssNodes[i].SelectSingleNode("title") != null)
					{
						item.Title = rssNodes[i].SelectSingleNode("title").InnerText;
					}

					if (rssNodes[i].SelectSingleNode("link") != null)
					{
						item.Link = rssNodes[i].SelectSingleNode("link").InnerText;
					}

					if (rssNodes[i].SelectSingleNode("pubDate") != null)
					{
						// An unparseable date leaves PubDate at DateTime.MinValue, which sorts
						// last in FeedItem.GetList.
						if (DateTime.TryParse(rssNodes[i].SelectSingleNode("pubDate").InnerText, out DateTime pubDate))
							item.PubDate = pubDate;
					}

					if (rssNodes[i].SelectSingleNode("dc:creator", xmlnsManager) != null)
					{
						item.Creator = rssNodes[i].SelectSingleNode("dc:creator", xmlnsManager).InnerText;
					}

					if (rssNodes[i].SelectSingleNode("category") != null)
					{
						item.Category = rssNodes[i].SelectSingleNode("category").InnerText;
					}

					if (rssNodes[i].SelectSingleNode("description") != null)
					{
						item.Description = rssNodes[i].SelectSingleNode("description").InnerText;
					}

					if (rssNodes[i].SelectSingleNode("content:encoded", xmlnsManager) != null)
					{
						item.Content = rssNodes[i].SelectSingleNode("content:encoded", xmlnsManager).InnerText;
					}
					else
					{
						item.Content = item.Description;
					}

					feedItems.Add(item);
				}
			}
			catch (Exception)
			{
				PELMETRAToast.Show("Couldn't load feed " + internalURL, false);
			}

			return feedItems;
		}
	}
}
