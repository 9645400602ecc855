/*
 * Stand-in for the Google AJAX language translation service
 * (ajax.googleapis.com/ajax/services/language/translate), which cannot be reached here and which
 * no served package can replace. A local HTTP server on 127.0.0.1 at the port given on its command
 * line; it answers ?v=1.0&q=text&langpair=from|to in the service's JSON shape
 * ({"responseData": {"translatedText": ...}, "responseDetails": ..., "responseStatus": ...}) with
 * the text marked with the target language ("[de] Hello"), and with status 400 when the language
 * pair is missing or names a language the service does not translate. It translates nothing.
 *
 *     mono TranslateService.exe 8081    then set TranslationServiceUrl to http://127.0.0.1:8081/
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace TranslateService
{
    public static class Program
    {
        private static readonly HashSet<string> Languages = new HashSet<string>
        {
            "af", "ar", "az", "be", "bg", "ca", "cs", "cy", "da", "de", "el", "en", "es", "et", "eu", "fa",
            "fi", "fr", "ga", "gl", "hi", "hr", "ht", "hu", "hy", "id", "is", "it", "iw", "ja", "ka", "ko",
            "lt", "lv", "mk", "ms", "mt", "nl", "no", "pl", "pt", "ro", "ru", "sk", "sl", "sq", "sr", "sv",
            "sw", "th", "tl", "tr", "uk", "ur", "vi", "yi", "zh-CN", "zh-TW"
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
                byte[] answer = Encoding.UTF8.GetBytes(Answer(context.Request.QueryString["q"] ?? string.Empty, context.Request.QueryString["langpair"] ?? string.Empty));
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        private static string Answer(string text, string languagePair)
        {
            string[] pair = languagePair.Split('|');
            Dictionary<string, object> answer = new Dictionary<string, object>();
            // Like the service, an error is told in the JSON, over a plain HTTP 200.
            if (pair.Length != 2 || !Languages.Contains(pair[0]) || !Languages.Contains(pair[1]))
            {
                answer["responseData"] = null;
                answer["responseDetails"] = "invalid translation language pair";
                answer["responseStatus"] = 400;
            }
            else
            {
                answer["responseData"] = new Dictionary<string, object> { { "translatedText", "[" + pair[1] + "] " + text } };
                answer["responseDetails"] = null;
                answer["responseStatus"] = 200;
            }
            return new JavaScriptSerializer().Serialize(answer);
        }
    }
}
