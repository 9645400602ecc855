/*
 * Small text-cutting helpers for reading a page by its markers, as WordNet.Lookup does.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace RenreNor.Core
{
    public static class StringParser
    {
        /// <summary>
        /// The texts that lie between each start marker and the next end marker after it, markers
        /// left out, in the order they appear.
        /// </summary>
        public static IEnumerable<string> ParseItemsList(string start, string end, string text)
        {
            List<string> items = new List<string>();
            int position = text.IndexOf(start);
            while (position >= 0)
            {
                int itemStart = position + start.Length;
                int itemEnd = text.IndexOf(end, itemStart);
                if (itemEnd < 0)
                {
                    break;
                }
                items.Add(text.Substring(itemStart, itemEnd - itemStart));
                position = text.IndexOf(start, itemEnd + end.Length);
            }
            return items;
        }

        /// <summary>
        /// The trimmed text left of the first marker, or the whole text when there is none.
        /// </summary>
        public static string ExtractLeft(string marker, string text)
        {
            int position = text.IndexOf(marker);
            return (position < 0 ? text : text.Substring(0, position)).Trim();
        }

        /// <summary>
        /// The trimmed text right of the first marker, or the whole text when there is none.
        /// </summary>
        public static string ExtractRight(string marker, string text)
        {
            int position = text.IndexOf(marker);
            return (position < 0 ? text : text.Substring(position + marker.Length)).Trim();
        }

        /// <summary>
        /// Removes every part of the text that runs from a start marker to the next end marker,
        /// markers included (start "&lt;" and end "&gt;" strip tags).
        /// </summary>
        public static string RemoveAll(string start, string end, string text)
        {
            return Regex.Replace(text, Regex.Escape(start) + ".*?" + Regex.Escape(end), string.Empty, RegexOptions.Singleline);
        }
    }
}
