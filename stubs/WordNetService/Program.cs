/*
 * Stand-in for the WordNet web search (wordnetweb.princeton.edu/perl/webwn), which cannot be
 * reached here. A local HTTP server on 127.0.0.1 at the port given on its command line; it answers
 * ?s=word with a page in the web search's shape, an <h3> per part of speech and an <li> per sense
 * ("S: (n) word, synonym (gloss) <i>"example"</i>"), built from the real WordNet dictionary through
 * the wn command of Debian's wordnet package, and with the web search's "did not return any
 * results" page for a word the dictionary lacks.
 *
 *     mono WordNetService.exe 8080    then set WordNetServiceUrl to http://127.0.0.1:8080/?s=
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace WordNetService
{
    public static class Program
    {
        private static readonly string[][] PartsOfSpeech =
        {
            new[] { "noun", "Noun", "n" },
            new[] { "verb", "Verb", "v" },
            new[] { "adj", "Adjective", "adj" },
            new[] { "adv", "Adverb", "adv" }
        };

        public static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
            listener.Start();
            Console.WriteLine("Listening on http://127.0.0.1:" + args[0] + "/");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                byte[] page = Encoding.UTF8.GetBytes(Page(context.Request.QueryString["s"] ?? string.Empty));
                context.Response.ContentType = "text/html; charset=utf-8";
                context.Response.OutputStream.Write(page, 0, page.Length);
                context.Response.Close();
            }
        }

        private static string Page(string word)
        {
            if (!Regex.IsMatch(word, @"^[\w'.-]+$"))
            {
                return "<html><body><h3>Sorry(?) your search can only contain letters(?)</h3></body></html>";
            }

            StringBuilder page = new StringBuilder("<html><body>\n");
            string overview = Wn(word);
            foreach (string[] partOfSpeech in PartsOfSpeech)
            {
                Match section = Regex.Match(overview, "Overview of " + partOfSpeech[0] + " \\S+\\n(.*?)(?=\\nOverview of |$)", RegexOptions.Singleline);
                if (!section.Success)
                {
                    continue;
                }
                page.Append("<h3>").Append(partOfSpeech[1]).Append("</h3>\n<ul>\n");
                // A sense reads "3. (4) save, carry through -- (bring into safety; "We pulled through ...")".
                foreach (Match sense in Regex.Matches(section.Groups[1].Value, @"^\d+\. (?:\(\d+\) )?(.*?) -- \((.*)\)$", RegexOptions.Multiline))
                {
                    string gloss = sense.Groups[2].Value;
                    int examples = gloss.IndexOf("; \"");
                    page.Append("<li>S: (").Append(partOfSpeech[2]).Append(") <b>").Append(Html(sense.Groups[1].Value)).Append("</b> (")
                        .Append(Html(examples < 0 ? gloss : gloss.Substring(0, examples))).Append(")");
                    if (examples >= 0)
                    {
                        page.Append(" <i>").Append(Html(gloss.Substring(examples + 2))).Append("</i>");
                    }
                    page.Append("</li>\n");
                }
                page.Append("</ul>\n");
            }
            if (page.Length == "<html><body>\n".Length)
            {
                page.Append("<h3>Your search did not return any results.</h3>\n");
            }
            return page.Append("</body></html>").ToString();
        }

        private static string Wn(string word)
        {
            ProcessStartInfo start = new ProcessStartInfo("wn", "\"" + word + "\" -over")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process wn = Process.Start(start))
            {
                string output = wn.StandardOutput.ReadToEnd();
                wn.WaitForExit();
                return output.Replace("\r", string.Empty);
            }
        }

        private static string Html(string text)
        {
            return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }
    }
}
