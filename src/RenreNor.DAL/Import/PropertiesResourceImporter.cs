using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;

using RenreNor.Core;

namespace RenreNor.DAL.Import {
    
    /// <summary>
    /// Imports Java .properties files into the elements and resources tables of one application.
    /// The bundle is the file name before the locale suffix, so "messages_de_DE.properties" is
    /// bundle "messages" in de-DE, and a file with no suffix is in the default language.
    /// </summary>
    public class PropertiesResourceImporter{
        
        /// <summary>
        /// files maps a file name (or zip entry name) to the file's text. With a filter, only keys
        /// that contain it are imported. The comment lines just above a key become the translator
        /// comment of that key's translation.
        /// </summary>
        public static void Import(StatusMessage.StatusChangedEventHandler log, Dictionary<string, string> files, RBApplication application, bool appendLanguages, string filter){
            
            // Bundle name, then key, then language code.
            Dictionary<string, Dictionary<string, Dictionary<string, ResxResource>>> parsed = new Dictionary<string, Dictionary<string, Dictionary<string, ResxResource>>>();
            List<string> newLanguages = new List<string>();
            
            // The shortest bundle name wins, so "my_messages_de_DE" is bundle "my_messages" with
            // the locale "de_DE".
            Regex reLocale = new Regex("^(.+?)_([a-z]{2,3}(_[A-Z]{2})?)$");
            
            log.Invoke(new StatusMessage(I18nUtils.GetString("UIStrings", "ParsingBundles"), StatusMessage.StatusMessageType.Info));
            
            foreach(KeyValuePair<string, string> kvp in files){
                
                string bundle = Path.GetFileNameWithoutExtension(kvp.Key);
                string langCode = application.DefaultLanguage;
                Match m = reLocale.Match(bundle);
                if(m.Success && ResxResourceImporter.IsCulture(Utils.JavaCulture2DotNetCulture(m.Groups[2].Value))){
                    bundle = m.Groups[1].Value;
                    langCode = Utils.JavaCulture2DotNetCulture(m.Groups[2].Value);
                }
                
                if(appendLanguages && !application.Languages.Contains(langCode) && !newLanguages.Contains(langCode)){
                    newLanguages.Add(langCode);
                }
                
                if(!parsed.ContainsKey(bundle)){
                    parsed.Add(bundle, new Dictionary<string, Dictionary<string, ResxResource>>());
                }
                
                string[] lines = kvp.Value.Replace("\r\n", "\n").Split(new char[]{'\n', '\r'});
                StringBuilder comment = null;
                for(int i = 0; i < lines.Length; i++){
                    
                    string line = lines[i].TrimStart(' ', '\t', '\f');
                    // A blank line ends a comment, so a file header is not taken for a key's comment.
                    if(line.Length == 0){
                        comment = null;
                        continue;
                    }
                    if(line[0] == '#' || line[0] == '!'){
                        if(comment == null) comment = new StringBuilder();
                        else comment.Append('\n');
                        comment.Append(line.Substring(1).Trim());
                        continue;
                    }
                    
                    // A line ending in an odd number of backslashes continues on the next line,
                    // whose leading white space is dropped.
                    while(i + 1 < lines.Length && (line.Length - line.TrimEnd('\\').Length) % 2 == 1){
                        line = line.Substring(0, line.Length - 1) + lines[++i].TrimStart(' ', '\t', '\f');
                    }
                    
                    // A line that fails to parse (a bad \u escape) is logged and skipped.
                    try {
                        // The key ends at the first unescaped '=', ':' or white space; the
                        // separator may be surrounded by white space.
                        int j = 0;
                        for(; j < line.Length && "=: \t\f".IndexOf(line[j]) < 0; j++){
                            if(line[j] == '\\') j++;
                        }
                        string key = Unescape(line.Substring(0, Math.Min(j, line.Length)));
                        string value = line.Substring(Math.Min(j, line.Length)).TrimStart(' ', '\t', '\f');
                        if(value.Length > 0 && (value[0] == '=' || value[0] == ':')){
                            value = value.Substring(1).TrimStart(' ', '\t', '\f');
                        }
                        value = Unescape(value);
                        
                        if(filter == null || key.Contains(filter)){
                            if(!parsed[bundle].ContainsKey(key)){
                                parsed[bundle].Add(key, new Dictionary<string, ResxResource>());
                            }
                            // A key repeated in one file keeps its last value, as in Java.
                            parsed[bundle][key][langCode] = new ResxResource(key, value, comment == null ? null : comment.ToString());
                        }
                    } catch(Exception ex){
                        log.Invoke(new StatusMessage(string.Format(I18nUtils.GetString("Errors", "ErrorParsingDesc"), line, ex.Message), StatusMessage.StatusMessageType.Error));
                    }
                    comment = null;
                }
            }
            
            ResxResourceImporter.Store(log, parsed, application, newLanguages);
        }
        
        /// <summary>
        /// Reads the escapes of the format: \t, \n, \r, \f, \uXXXX, and a backslash before any other
        /// character stands for that character.
        /// </summary>
        private static string Unescape(string text){
            StringBuilder sb = new StringBuilder(text.Length);
            for(int i = 0; i < text.Length; i++){
                char c = text[i];
                if(c != '\\' || i + 1 == text.Length){
                    sb.Append(c);
                    continue;
                }
                c = text[++i];
                switch(c){
                    case 't': sb.Append('\t'); break;
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u':
                        sb.Append((char)Convert.ToInt32(text.Substring(i + 1, 4), 16));
                        i += 4;
                        break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }
    }
}
