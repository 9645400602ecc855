/*
 * Maps a bundle name to one of two static resource managers and returns the key's text for the
 * current UI culture, optionally filling format placeholders.
 */
using System.Resources;

namespace RenreNor.Core
{
    public class I18nUtils
    {
        private static ResourceManager resUI = Properties.UIStrings.ResourceManager;

        private static ResourceManager resErrors = Properties.Errors.ResourceManager;

        public static string GetString(string bundle, string key)
        {
            string str = string.Empty;

            // Bundle names match exactly and case-sensitively; any other name leaves the empty
            // string.
            switch (bundle)
            {
                case "UIStrings":
                    str = resUI.GetString(key);
                    break;
                case "Errors":
                    str = resErrors.GetString(key);
                    break;
            }

            return str;
        }

        public static string GetString(string bundle, string key, params string[] formatArguments)
        {
            string str = string.Empty;

            switch (bundle)
            {
                case "UIStrings":
                    str = resUI.GetString(key);
                    break;
                case "Errors":
                    str = resErrors.GetString(key);
                    break;
            }

            // Placeholders are filled in order, so text "{0} of {1}" with "3", "7" becomes "3 of
            // 7".
            return string.Format(str, formatArguments);
        }
    }
}
