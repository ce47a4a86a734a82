/*
 * Extension methods used all over the shared code: adding views to layouts and grids, margins,
 * tap handlers and screen positions of views, and small string and list helpers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TorlaDex.Model;
using Xamarin.Forms;

namespace TorlaDex
{
    public static class ExtensionMethods
    {
        private static readonly Random random = new Random();

        public static StackLayout AddChild(this StackLayout sl, View v)
        {
            sl.Children.Add(v);
            return sl;
        }

        public static Grid AddChild(this Grid g, View v, int col = 0, int row = 0)
        {
            g.Children.Add(v, col, row);
            return g;
        }

        public static void AddChildInRow(this Grid g, View v, int row = 0)
        {
            g.Children.Add(v, 0, row);
        }

        public static void AddChildInCol(this Grid g, View v, int col)
        {
            g.Children.Add(v, col, 0);
        }

        /// <summary>
        /// Sets the given sides of the margin; a side given as -1 keeps its current value.
        /// </summary>
        public static void SetMargin(this View v, double left = -1, double top = -1, double right = -1, double bottom = -1)
        {
            Thickness m = v.Margin;
            v.Margin = new Thickness(left == -1 ? m.Left : left, top == -1 ? m.Top : top,
                                     right == -1 ? m.Right : right, bottom == -1 ? m.Bottom : bottom);
        }

        /// <summary>
        /// Replaces the tap recognizers of the view with one that runs onTap.
        /// </summary>
        public static void SetTapRecognizer(this View v, Action onTap)
        {
            foreach (var tgr in v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                v.GestureRecognizers.Remove(tgr);
            v.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(onTap) });
        }

        public static double AbsoluteX(this VisualElement v)
        {
            double x = 0;
            for (Element e = v; e is VisualElement ve; e = e.Parent)
                x += ve.X;
            return x;
        }

        public static double AbsoluteY(this VisualElement v)
        {
            double y = 0;
            for (Element e = v; e is VisualElement ve; e = e.Parent)
                y += ve.Y;
            return y;
        }

        public static void SetText(this FormattedString fs, params string[] parts)
        {
            fs.Spans.Clear();
            foreach (string part in parts)
                fs.Spans.Add(new Span { Text = part });
        }

        public static string RemoveNewLine(this string s)
        {
            return s?.Replace("\r", "").Replace("\n", "");
        }

        /// <summary>
        /// Replaces every occurrence of each character of chars.
        /// </summary>
        public static string ReplaceAll(this string s, string chars, string replacement)
        {
            foreach (char c in chars ?? "")
                s = s.Replace(c.ToString(), replacement);
            return s;
        }

        public static bool ContainsAny(this string s, string chars)
        {
            return s.IndexOfAny(chars.ToCharArray()) >= 0;
        }

        public static bool EndsWithAny(this string s, string chars)
        {
            return s.Length > 0 && chars.IndexOf(s[s.Length - 1]) >= 0;
        }

        public static IEnumerable<string> GetLines(this string s, bool removeEmptyLines)
        {
            return s.Replace("\r\n", "\n").Replace('\r', '\n')
                    .Split(new[] { '\n' }, removeEmptyLines ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None);
        }

        /// <summary>
        /// Upper-case hex of the first character's UTF-8 bytes, e.g. "E4B880" for 一 (the key of StrokeOrderChars.txt).
        /// </summary>
        public static string GetUTF8HexCode(this string s)
        {
            return BitConverter.ToString(Encoding.UTF8.GetBytes(char.ConvertFromUtf32(char.ConvertToUtf32(s, 0)))).Replace("-", "");
        }

        public static string RemoveDiacritics(this string s)
        {
            var sb = new StringBuilder();
            foreach (char c in s.Normalize(NormalizationForm.FormD))
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    sb.Append(c);
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        public static string ToSimpl(this string s)
        {
            return TradSimplConversion.ToSimpl(s);
        }

        /// <summary>
        /// Shuffles the list in place.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                T tmp = list[i];
                list[i] = list[j];
                list[j] = tmp;
            }
        }

        public static bool PurchaseIsOK(this Plugin.InAppBilling.Abstractions.PurchaseState s)
        {
            return s == Plugin.InAppBilling.Abstractions.PurchaseState.Purchased
                || s == Plugin.InAppBilling.Abstractions.PurchaseState.Restored;
        }
    }
}
