/*
 * Writes an HTML page that shows, for each application summary, a table of languages with a
 * completion bar, and copies each language's flag image from the application's embedded resources
 * into an images folder beside the page. The short overload forwards to the full one with no extra
 * columns. The page is built in one StringBuilder: a fixed head and style block, then for each
 * summary a header row, one row per culture and any caller-defined columns, then a footer. Flag
 * copy failures do not stop the export; their messages are gathered and raised together only after
 * the page file is written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Resources;

namespace RenreNor.Core
{
    public static class HtmlResourceGenerator
    {
        /// <summary>
        /// Exports the summaries to a HTML file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="summaries">The summaries.</param>
        public static void ExportToSummaryHTML(string fileName, List<ApplicationSummary> summaries)
        {
            // Passing null is allowed: the full overload swaps it for an empty column list, so
            // only the Language and Completion columns appear.
            ExportToSummaryHTML(fileName, summaries, null);
        }

        /// <summary>
        /// Builds the whole page in memory and writes it with one File.WriteAllText call, which
        /// overwrites any existing file; an empty summary list gives a page with only the head and
        /// footer and the plural title.
        /// </summary>
        public static void ExportToSummaryHTML(string fileName, List<ApplicationSummary> summaries, IEnumerable<ApplicationSummary.SummaryColumn> extraColumns)
        {
            // Holds one message per flag that failed to copy, so a single bad flag does not abort
            // the export.
            List<string> messages = new List<string>();

            StringBuilder page = new StringBuilder();
            // The title is singular only for exactly one summary, the generator tag carries the
            // first three parts of the program version, and the heading is stamped with today's
            // date in year-month-day form.
            page.Append("<html>\r\n          " +
                "<head>\r\n            " +
                "<title>Resource Completion ").Append(summaries.Count == 1 ? "Summary" : "Summaries").Append("</title>\r\n            " +
                "<meta name=\"generator\" content=\"RenreNor Express ").Append(Constants.GetVersion().ToString(3)).Append("\"/>\r\n            " +
                "<style type=\"text/css\">\r\n            " +
                ".translations {\r\n                " +
                "width: 90%;\r\n                " +
                "margin: 0 auto;\r\n                " +
                "border-collapse: collapse;\r\n	            " +
                "border: 1px solid #ccc;\r\n            " +
                "}\r\n            " +
                ".translations th {\r\n	            " +
                "padding: 7px 0;\r\n	            " +
                "font-weight: bold;\r\n	            " +
                "text-align: center;\r\n	            " +
                "border-bottom: 1px solid #ccc;\r\n            " +
                "}\r\n            " +
                ".translations td, .translations td a {\r\n	            " +
                "font-weight: normal;\r\n            " +
                "}\r\n            " +
                ".translations td {\r\n                " +
                "text-align: center;\r\n                " +
                "padding: 5px;\r\n            " +
                "}\r\n            " +
                ".translations .langname {\r\n                " +
                "text-align: right;\r\n                " +
                "padding-right: 1em;\r\n                " +
                "width: 40%;\r\n            " +
                "}\r\n            " +
                ".translations tbody tr:hover td {\r\n	            " +
                "background: #efefef;\r\n            " +
                "}\r\n            " +
                ".translations .langname img {\r\n                " +
                "padding: 0 0.4em;\r\n            " +
                "}\r\n            " +
                ".graph { \r\n                " +
                "position: relative; /* IE is dumb */\r\n                " +
                "width: 200px; \r\n                " +
                "border: 1px solid #BFD2FF; \r\n                " +
                "padding: 2px;\r\n            " +
                "}\r\n            " +
                ".graph .bar { \r\n                " +
                "display: block;\r\n                " +
                "position: relative;\r\n                " +
                "background: #BFD2FF; \r\n                " +
                "text-align: center; \r\n                " +
                "color: #000; \r\n                " +
                "height: 1.2em; \r\n                " +
                "line-height: 1.2em;\r\n            " +
                "}\r\n            " +
                ".graph .bar span { \r\n                " +
                "position: absolute; \r\n                " +
                "left: 1em; \r\n            " +
                "}\r\n          " +
                "</style>\r\n        " +
                "</head>\r\n        " +
                "<body>\r\n            " +
                "<h1>Resource Completion Summary - ").Append(DateTime.Now.ToString("yyyy-MM-dd")).Append("</h1>\n");
            FileInfo file = new FileInfo(fileName);
            // The folder sits beside the output file to match the relative images/... paths
            // written into each row, so the page and its folder must stay together.
            string imgDirectory = Path.Combine(file.DirectoryName, "images");
            if (!Directory.Exists(imgDirectory))
            {
                Directory.CreateDirectory(imgDirectory);
            }
            // Replacing null here lets both column loops below run without null checks.
            if (extraColumns == null)
            {
                extraColumns = new List<ApplicationSummary.SummaryColumn>();
            }
            // One 1 KB buffer is reused for every flag copy in the whole export.
            byte[] buffer = new byte[1024];
            foreach (ApplicationSummary summary in summaries)
            {
                page.Append("<h2>").Append(summary.DisplayName).AppendLine("</h2>\r\n            " +
                    "<table class=\"translations\">\r\n              " +
                    "<colgroup><col class=\"langname\"><col></colgroup>\r\n                " +
                    "<thead>\r\n                  " +
                    "<tr>\r\n                    " +
                    "<th scope=\"col\" class=\"langname\">Language</th><th scope=\"col\">Completion</th>");
                // Extra headers follow the two fixed ones in the caller's order, which the per-row
                // cells below repeat so they line up.
                foreach (ApplicationSummary.SummaryColumn column in extraColumns)
                {
                    page.AppendFormat("<th>{0}</th>\n", column.Header);
                }
                page.Append("\r\n                  " +
                    "</tr>\r\n                " +
                    "</thead>\r\n                " +
                    "<tbody>");
                foreach (ApplicationSummary.LanguageCompletion lang in summary.CompletionMap)
                {
                    // NumTranslations as a share of TotalElements, rounded to a whole percent: 37
                    // of 50 gives 74, and 1 of 8 (12.5) gives 12 because Math.Round rounds halves
                    // to even. The clamp keeps the bar width within 0 to 100, so 55 of 50 (110) is
                    // cut to 100.
                    int percentage = (int)Math.Round((double)lang.NumTranslations / ((double)summary.TotalElements) * 100, 0);
                    if (percentage > 100)
                    {
                        percentage = 100;
                    }
                    else if (percentage < 0)
                    {
                        percentage = 0;
                    }
                    string code = Utils.GetISO3166(lang.Culture);
                    // The flag name is the last two characters of the culture's ISO 3166 code in
                    // lower case, so a code ending in "GB" gives gb.png; a code shorter than two
                    // characters is used whole.
                    string flagCode = (code.Length >= 2 ? code.Substring(code.Length - 2) : code).ToLower() + ".png";
                    // The English name is both the visible text and the image alt text, and the
                    // bar's tooltip shows the raw counts, such as "37/50 translations".
                    page.Append("<tr>\r\n                    " +
                        "<td class=\"langname\">").AppendFormat("{0}<img alt=\"{0}\" src=\"images/{1}\" width=\"16\" height=\"11\" />",
                                                                lang.Culture.EnglishName, flagCode).Append("</td>\r\n                    " +
                        "<td><div class=\"graph\" title=\"").AppendFormat("{0}/{1} translations", lang.NumTranslations, summary.TotalElements).Append("\">" +
                        "<strong class=\"bar\" style=\"width: ").Append(percentage).Append("%;\">").Append(percentage)
                        .Append("%</strong></div></td>\r\n                    ");

                    foreach (ApplicationSummary.SummaryColumn column in extraColumns)
                    {
                        // Each placeholder is replaced in the column's content, with %Code% taking
                        // the culture name: content "%Code% (%NumTranslations%)" for fr-FR with 12
                        // translations gives "fr-FR (12)".
                        string insert = column.Content
                            .Replace("%EnglishName%", lang.Culture.EnglishName)
                            .Replace("%Code%", lang.Culture.Name)
                            .Replace("%NumTranslations%", lang.NumTranslations.ToString());
                        page.AppendFormat("<td>{0}</td>\n", insert);
                    }
                    page.Append("</tr>\n");

                    string fileTarget = Path.Combine(imgDirectory, flagCode);
                    // A flag already on disk is left untouched, so cultures sharing a flag file
                    // are copied once and files from earlier exports are not overwritten.
                    if (!File.Exists(fileTarget))
                    {
                        try
                        {
                            StreamResourceInfo info = null;
                            try
                            {
                                // Application.GetResourceStream throws IOException for a missing
                                // pack resource, so an unknown flag falls back to unknown.png,
                                // whose bytes are then saved under the requested flag name.
                                info = Application.GetResourceStream(new Uri("pack://application:,,,/Resources/images/flags/" + flagCode, UriKind.Absolute));
                            }
                            catch (IOException)
                            {
                                info = Application.GetResourceStream(new Uri("pack://application:,,,/Resources/images/flags/unknown.png", UriKind.Absolute));
                            }
                            // A null result writes no file and adds no message.
                            if (info != null)
                            {
                                using (BinaryReader reader = new BinaryReader(info.Stream))
                                {
                                    using (BinaryWriter writer = new BinaryWriter(File.OpenWrite(fileTarget)))
                                    {
                                        int count;
                                        // Copies in buffer-sized chunks until Read returns 0 at
                                        // the end of the resource stream.
                                        while ((count = reader.Read(buffer, 0, buffer.Length)) > 0)
                                        {
                                            writer.Write(buffer, 0, count);
                                        }
                                        writer.Close();
                                    }
                                    reader.Close();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure in lookup or copy, including an IOException from the
                            // fallback lookup, is recorded with the culture's English name and the
                            // loop moves on to the next row.
                            messages.Add(string.Format("Flag not copied for {0}: {1}", lang.Culture.EnglishName, ex.Message));
                        }
                    }
                }
                page.AppendLine("</tbody></table>");
            }
            page.AppendLine("Generated by <a href=\"http://www.translation-tools.example\">RenreNor by Alex Morgan</a></body></html>");
            File.WriteAllText(fileName, page.ToString());
            // Flags that could not be copied are reported once the page is written.
            if (messages.Count > 0)
            {
                // The caller receives every collected message in one exception rather than only
                // the first failure.
                throw new MultipleException(messages);
            }
        }
    }
}
