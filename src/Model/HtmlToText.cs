/*
 * Flattens HTML to plain text with HtmlAgilityPack by walking the node tree recursively. ConvertTo
 * and ConvertContentTo call each other: the document and elements recurse into their children,
 * text nodes are written out decoded, and each paragraph start writes a CRLF. Comments and other
 * node kinds add nothing.
 */
using System;
using System.IO;
using HtmlAgilityPack;

namespace TorlaDex.Model
{
    public static class HtmlToText
    {
        public static string ConvertFile(String path)
        {
            var doc = new HtmlDocument();
            doc.Load(path);

            StringWriter sw = new StringWriter();
            ConvertTo(doc.DocumentNode, sw);
            sw.Flush();
            return sw.ToString();
        }

        public static string ConvertHtml(String html)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(html);

            StringWriter sw = new StringWriter();
            ConvertTo(doc.DocumentNode, sw);
            sw.Flush();
            string txt = sw.ToString();

            // A leading declaration such as "<?xml ...?>" can come through as text, so everything
            // up to the first "?>" is cut. ConvertFile does not do this.
            if (txt.StartsWith("<?"))
            {
                int end = txt.IndexOf("?>");
                if (end > 0)
                    txt = txt.Substring(end + 2);
            }

            // Only CR and LF are trimmed at the ends; spaces are kept.
            txt = txt.Trim(new char[] { '\r', '\n' });
            return txt;
        }

        private static void ConvertContentTo(HtmlNode node, TextWriter outText)
        {
            foreach (var subnode in node.ChildNodes)
            {
                ConvertTo(subnode, outText);
            }
        }

        private static void ConvertTo(HtmlNode node, TextWriter outText)
        {
            switch (node.NodeType)
            {
                case HtmlNodeType.Document:
                    ConvertContentTo(node, outText);
                    break;

                case HtmlNodeType.Text:
                    // script and style must not be output
                    string parentName = node.ParentNode.Name;
                    if ((parentName == "script") || (parentName == "style"))
                        break;

                    // get text
                    string html = ((HtmlTextNode)node).Text;

                    // is it in fact a special closing node output as text?
                    if (HtmlNode.IsOverlappedClosingElement(html))
                        break;

                    // check the text is meaningful and not a bunch of whitespaces
                    if (html.Trim().Length > 0)
                    {
                        // Entities such as "&amp;" are turned into their characters before
                        // writing; the text keeps its own spacing.
                        outText.Write(HtmlEntity.DeEntitize(html));
                    }

                    break;

                case HtmlNodeType.Element:
                    switch (node.Name)
                    {
                        // The CRLF is written before the paragraph's content, so each paragraph
                        // starts on a new line. Other tags such as div or br add no break.
                        case "p":
                            // treat paragraphs as crlf
                            outText.Write("\r\n");
                            break;
                    }

                    if (node.HasChildNodes)
                    {
                        ConvertContentTo(node, outText);
                    }
                    break;
            }
        }
    }
}
