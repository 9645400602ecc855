/*
 * Stand-in for the RootLibrary.WPF.Localization library, which no package registry serves. It
 * holds only what RenreNorExpress's I18nUtils uses: LocText looks Key up in the resources
 * "<Assembly>.Properties.<Dict>" of the named assembly for the current UI culture and, when any
 * format segment is set, fills the text's {0}-{4} placeholders with the segments in order.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Resources;

namespace RootLibrary.WPF.Localization
{
    public class LocText
    {
        private static readonly Dictionary<string, ResourceManager> managers = new Dictionary<string, ResourceManager>();

        public string Assembly { get; set; }
        public string Dict { get; set; }
        public string Key { get; set; }
        public string FormatSegment1 { get; set; }
        public string FormatSegment2 { get; set; }
        public string FormatSegment3 { get; set; }
        public string FormatSegment4 { get; set; }
        public string FormatSegment5 { get; set; }

        /// <summary>
        /// Gives the text of Key, or an empty string (and false) when the dictionary has no such key.
        /// </summary>
        public bool ResolveLocalizedValue(out string resolvedValue)
        {
            string baseName = this.Assembly + ".Properties." + this.Dict;
            ResourceManager manager;
            lock (managers)
            {
                if (!managers.TryGetValue(baseName, out manager))
                {
                    manager = new ResourceManager(baseName, System.Reflection.Assembly.Load(this.Assembly));
                    managers.Add(baseName, manager);
                }
            }

            string text = manager.GetString(this.Key, CultureInfo.CurrentUICulture);
            if (text == null)
            {
                resolvedValue = string.Empty;
                return false;
            }

            // Only a text given segments is formatted, so braces in a text without any stay as they are.
            if (this.FormatSegment1 != null || this.FormatSegment2 != null || this.FormatSegment3 != null
                || this.FormatSegment4 != null || this.FormatSegment5 != null)
            {
                text = string.Format(text, this.FormatSegment1, this.FormatSegment2, this.FormatSegment3,
                                     this.FormatSegment4, this.FormatSegment5);
            }
            resolvedValue = text;
            return true;
        }
    }
}
