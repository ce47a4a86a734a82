// Stand-in for EpubSharp: hands the reading on to the served package VersOne.Epub and gives the book's
// HTML files in reading order.
using System.Collections.Generic;
using System.Linq;

namespace EpubSharp
{
	public static class EpubReader
	{
		public static EpubBook Read(string filePath)
		{
			var book = VersOne.Epub.EpubReader.ReadBook(filePath);
			return new EpubBook(book.ReadingOrder.Select(file => new EpubTextFile(file.Content)).ToList());
		}
	}

	public class EpubBook
	{
		public EpubBook(List<EpubTextFile> html)
		{
			Resources = new EpubResources(html);
		}

		public EpubResources Resources { get; }
	}

	public class EpubResources
	{
		public EpubResources(List<EpubTextFile> html)
		{
			Html = html;
		}

		public List<EpubTextFile> Html { get; }
	}

	public class EpubTextFile
	{
		public EpubTextFile(string textContent)
		{
			TextContent = textContent;
		}

		public string TextContent { get; }
	}
}
