using System;
using System.Collections.Generic;
using System.Text;

namespace RenreNor.DAL.Import {

    /// <summary>
    /// What a gettext (.po) entry holds beside its texts: comments, references, flags, context
    /// and plural forms. ToCommentsField keeps the parts that belong to the element in its
    /// comment, one .po line each ("#." extracted comment, "#:" reference, "#," flag,
    /// msgctxt and msgid_plural), and FromCommentsField reads them back.
    /// </summary>
    public class POMetaData {

        public List<string> ExtractedComments = new List<string>();
        public List<string> References = new List<string>();
        public List<string> Flags = new List<string>();

        /// <summary>
        /// Translator comments by language code.
        /// </summary>
        public Dictionary<string, string> TranslatorsComments = new Dictionary<string, string>();

        public string UntranslatedString = string.Empty;
        public string UntranslatedPlural = string.Empty;
        public string TranslatedString = string.Empty;

        /// <summary>
        /// Null unless the entry has msgstr[n] lines: plural index, then language code, then text.
        /// </summary>
        public Dictionary<int, Dictionary<string, string>> TranslatedPlurals = null;

        /// <summary>
        /// Null unless the entry has a msgctxt line.
        /// </summary>
        public string Context = null;

        public string ToCommentsField(){
            StringBuilder field = new StringBuilder();
            foreach(string comment in ExtractedComments) field.Append("#. ").AppendLine(comment);
            foreach(string reference in References) field.Append("#: ").AppendLine(reference);
            foreach(string flag in Flags) field.Append("#, ").AppendLine(flag);
            if(Context != null) field.Append("msgctxt ").AppendLine(Quote(Context));
            if(UntranslatedPlural.Length > 0) field.Append("msgid_plural ").AppendLine(Quote(UntranslatedPlural));
            return field.ToString().TrimEnd();
        }

        /// <summary>
        /// Reads what ToCommentsField wrote. Any other line of the comment is kept as an
        /// extracted comment, so a plain comment survives a round trip through a .po file.
        /// </summary>
        public static POMetaData FromCommentsField(string comment){
            POMetaData m = new POMetaData();
            foreach(string rawLine in (comment ?? string.Empty).Split('\n')){
                string line = rawLine.Trim();
                if(line.Length == 0) continue;
                if(line.StartsWith("#.")) m.ExtractedComments.Add(line.Substring(2).Trim());
                else if(line.StartsWith("#:")) m.References.Add(line.Substring(2).Trim());
                else if(line.StartsWith("#,")) m.Flags.Add(line.Substring(2).Trim());
                else if(line.StartsWith("msgctxt ")) m.Context = Unquote(line.Substring(8));
                else if(line.StartsWith("msgid_plural ")) m.UntranslatedPlural = Unquote(line.Substring(13));
                else m.ExtractedComments.Add(line);
            }
            return m;
        }

        private static string Quote(string text){
            return "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        private static string Unquote(string text){
            text = text.Trim();
            if(text.Length >= 2 && text.StartsWith("\"") && text.EndsWith("\"")) text = text.Substring(1, text.Length - 2);
            return text.Replace("\\\"", "\"").Replace("\\\\", "\\");
        }
    }
}
