/*
 * Machine translation through the Google AJAX language service: one HTTP GET of the text and the
 * language pair to the address CoreConfigurationManager holds, whose JSON answer fills a
 * TranslationResponse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace RenreNor.Core
{
    public static class GoogleTranslator
    {
        /// <summary>
        /// The language codes the service translates between.
        /// </summary>
        private static readonly HashSet<string> Languages = new HashSet<string>
        {
            "af", "ar", "az", "be", "bg", "ca", "cs", "cy", "da", "de", "el", "en", "es", "et", "eu", "fa",
            "fi", "fr", "ga", "gl", "hi", "hr", "ht", "hu", "hy", "id", "is", "it", "iw", "ja", "ka", "ko",
            "lt", "lv", "mk", "ms", "mt", "nl", "no", "pl", "pt", "ro", "ru", "sk", "sl", "sq", "sr", "sv",
            "sw", "th", "tl", "tr", "uk", "ur", "vi", "yi", "zh-CN", "zh-TW"
        };

        /// <summary>
        /// The service's code for a .NET culture name (en-GB gives en, zh-TW gives zh-TW), or an
        /// empty string when the service cannot translate that language.
        /// </summary>
        public static string DotNetCode2GoogleCode(string dotNetCode)
        {
            string language = dotNetCode.Split('-')[0];
            switch (language)
            {
                case "zh":
                    return Array.Exists(new[] { "-TW", "-HK", "-MO", "-Hant", "-CHT" }, dotNetCode.Contains) ? "zh-TW" : "zh-CN";
                case "he":
                    language = "iw";
                    break;
                case "nb":
                case "nn":
                    language = "no";
                    break;
                case "fil":
                    language = "tl";
                    break;
            }
            return Languages.Contains(language) ? language : string.Empty;
        }

        /// <summary>
        /// Translates the text from one service language code to another.
        /// </summary>
        public static TranslationResponse Translate(string text, string from, string to)
        {
            string serviceUrl = CoreConfigurationManager.TranslationServiceUrl + "?v=1.0&q=" + Uri.EscapeDataString(text) + "&langpair=" + Uri.EscapeDataString(from + "|" + to);
            HttpWebRequest request = WebRequest.Create(serviceUrl) as HttpWebRequest;
            request.Method = "GET";

            string result;
            using (WebResponse response = request.GetResponse())
            using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                result = sr.ReadToEnd();
            }

            Dictionary<string, object> answer = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(result);
            Dictionary<string, object> data = answer["responseData"] as Dictionary<string, object>;
            return new TranslationResponse
            {
                Status = Convert.ToInt32(answer["responseStatus"]),
                Details = answer["responseDetails"] as string,
                Data = data == null ? null : new ResponseData { TranslatedText = data["translatedText"] as string }
            };
        }

        /// <summary>
        /// The service's answer: Status 200 on success, 400 for a language pair it cannot translate.
        /// </summary>
        public class TranslationResponse
        {
            public int Status { get; set; }
            public string Details { get; set; }
            public ResponseData Data { get; set; }
        }

        public class ResponseData
        {
            public string TranslatedText { get; set; }
        }
    }
}
