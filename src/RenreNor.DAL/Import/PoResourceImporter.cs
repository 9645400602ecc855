/*
 * Imports gettext PO texts into the database in two phases. The first parses every text into two
 * dictionaries with the same keys: parsed holds the translations by language and meta holds the
 * metadata of the first entry seen. Both are keyed by bundle, taken from the first directory of
 * the path, and then by a hash of context and msgid. The second phase walks parsed inside one
 * transaction and looks up meta for each entry. It creates missing bundles, finds or inserts
 * elements, picks a resource id for each element and upserts one resource row per language and
 * plural form. Progress and errors are reported only through the log callback.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Data;
using System.Data.Common;
using System.Collections;
using System.Collections.Generic;

using RenreNor.Core;

namespace RenreNor.DAL.Import {
    
    /// <summary>
    /// Has no fields; each Import call builds its own dictionaries and opens its own database
    /// connection, so calls share no state.
    /// </summary>
    public class PoResourceImporter{
        
        /// <summary>
        /// The keys of files are paths such as "core/de.po": the first segment names the bundle and
        /// the file name without extension is taken as the language code. The values are the file
        /// texts. appendLanguages decides whether valid culture codes not yet in
        /// application.Languages are added to the application at the end.
        /// </summary>
        public static void Import(StatusMessage.StatusChangedEventHandler log, Dictionary<string, string> files, RBApplication application, bool appendLanguages){
            
            // Bundle identifier, then MD5 of the context and untranslated string, then language
            // code, then translated text.
            Dictionary<string, Dictionary<string, Dictionary<string, string>>> parsed = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();
            // Bundle identifier, then MD5 of the context and untranslated string, then the metadata
            // from the first entry seen with that hash.
            Dictionary<string, Dictionary<string, POMetaData>> meta = new Dictionary<string, Dictionary<string, POMetaData>>();
            
            // log is called directly through Invoke, so a null delegate throws here before any
            // parsing starts.
            log.Invoke(new StatusMessage(I18nUtils.GetString("UIStrings", "ParsingBundles"), StatusMessage.StatusMessageType.Info));
            // identifier is reassigned for every file in the parse loop and again for every bundle
            // in the import loop.
            string identifier;
            int separatorIndex;
                            
            // The (.*) groups are greedy, so each one captures everything from the first quote
            // after the keyword to the last quote on the line. Escapes such as \" are kept exactly
            // as written, with no unescaping.
            Regex reMsgId = new Regex("msgid \"(.*)\"");
            Regex reMsgStr = new Regex("msgstr \"(.*)\"");
            // "msgid_plural" lines never match reMsgId, because that pattern needs a space right
            // after "msgid". They therefore reach the plural branch below.
            Regex reMsgIdPlural = new Regex("msgid_plural \"(.*)\"");
            // Only a single digit is accepted as the form index, so forms 0 to 9 are read. A line
            // such as "msgstr[10]" matches neither msgstr pattern.
            Regex reMsgPluralStr = new Regex("msgstr\\[(\\d)\\] \"(.*)\"");
            Regex reContext = new Regex("msgctxt \"(.*)\"");
            
            // Collects codes found in this call that are not yet in the application, without
            // duplicates, so several files for the same new language add it only once.
            List<string> newLanguages = new List<string>();
            
            foreach(KeyValuePair<string, string> kvp in files){
                
                // An empty text is skipped completely: it creates no bundle and registers no
                // language.
                if(kvp.Value.Length == 0) continue;
                
                string file_name = Path.GetFileNameWithoutExtension(kvp.Key);
                // A position of 0 (a leading separator) is treated the same as no directory,
                // because the segment before it would be empty. Zip entry names use '/'.
                separatorIndex = kvp.Key.IndexOfAny(new char[]{'\\', '/'});
                // For "de.po" the index is -1 and for "/de.po" it is 0. Both give a generated name
                // built from the current hour and minute plus a random number from 0 to 99, for
                // example "14:05-37". Root-level files from different calls therefore usually land
                // in different bundles.
                if(separatorIndex <= 0){
                    // no directories
                    identifier = DateTime.Now.ToString("HH:mm") + "-" + new Random().Next(100);
                } else {
                    // Only the first segment is kept, so "core/sub/de.po" and "core/de.po" both
                    // belong to bundle "core".
                    identifier = kvp.Key.Substring(0, separatorIndex);
                }
                
                // The whole file name is the language code, so "de_DE.po" gives "de_DE" and
                // "messages.po" gives "messages".
                string langCode = file_name;
                // check if culture is our application's cultures
                if(appendLanguages && !application.Languages.Contains(langCode)){
                    // The constructor throws for a name it does not recognise, and the empty catch
                    // then leaves the code out of newLanguages. Entries from that file are still
                    // parsed and stored under the code.
                    if(!newLanguages.Contains(langCode)){
                        try {
                            new System.Globalization.CultureInfo(langCode);
                            newLanguages.Add(langCode);
                        } catch {
                        }
                    }
                }
                
                // parsed and meta always get a bundle key together, so meta[identifier] exists
                // whenever parsed[identifier] does. Both import loops rely on this.
                if(!parsed.ContainsKey(identifier)){
                    parsed.Add(identifier, new Dictionary<string, Dictionary<string, string>>());
                    meta.Add(identifier, new Dictionary<string, POMetaData>());
                }
                
                // Entries are separated by blank lines; the caller strips "\r" from the text.
                string[] chunks = kvp.Value.Split(new string[]{"\n\n"}, StringSplitOptions.RemoveEmptyEntries);
                // Each chunk becomes one entry. The header entry, with its empty msgid, is parsed
                // the same way as the others.
                foreach(string chunk in chunks){
                    
                    string[] chunk_lines = chunk.Split(new char[]{'\n'});
                    
                    // An exception while parsing or merging one chunk is logged with the chunk
                    // text and the error message, and the loop moves on. Changes already made to
                    // parsed or meta for that chunk are not undone.
                    try {
                        // A fresh metadata object per chunk. The code calls Add on its lists and
                        // dictionaries right away, so it relies on them being created by the
                        // constructor.
                        POMetaData m = new POMetaData();
                        
                        // Created only on the first "# " line, so a chunk without translator
                        // comments leaves TranslatorsComments empty.
                        StringBuilder translatorCommentBuilder = null;
                        
                        for(int i = 0; i < chunk_lines.Length; i++){
                            
                            string line = chunk_lines[i].Trim();
                            // Lines of four characters or fewer, such as "#" or "#, c", carry
                            // nothing the parser reads and are skipped.
                            if(line.Length <= 4) continue;

                            // The first two characters pick the comment kind. Lines such as "#|"
                            // or "#~" fall through and match none of the keyword tests below, so
                            // they are ignored.
                            switch(line.Substring(0,2)){
                                
                                case "# ":
                                    if(translatorCommentBuilder == null) translatorCommentBuilder = new StringBuilder();
                                    // AppendLine ends every line with a newline, so the stored
                                    // comment for a language ends with one as well.
                                    translatorCommentBuilder.AppendLine(line.Substring(2).Trim());
                                    continue;
                                    
                                case "#.":
                                    m.ExtractedComments.Add(line.Substring(2).Trim());
                                    continue;
                                
                                case "#:":
                                    m.References.Add(line.Substring(2).Trim());
                                    continue;
                                
                                case "#,":
                                    m.Flags.Add(line.Substring(2).Trim());
                                    continue;
                                
                            }
                            
                            // Non-comment lines of seven characters or fewer are skipped. A line
                            // like 'msgid ""', which has eight characters, still passes.
                            if(line.Length <= 7) continue;
                            
                            // msgid
                            if(line.StartsWith("msgid") && line.Length >= 8){
                                // An empty capture means the value continues on the following
                                // lines that start with a quote.
                                Match msgIdMatch = reMsgId.Match(line);
                                if(msgIdMatch.Success && msgIdMatch.Groups[1].Value.Length == 0){
                                    // multiline string
                                    StringBuilder msgIdStrBuilder = new StringBuilder();
                                    // Collects consecutive lines that start with a quote and drops
                                    // their first and last character. For example, "Hello " and
                                    // "world" in quotes become Hello world. The first line that is
                                    // not in quotes ends the run.
                                    int j = i+1;
                                    for(; j < chunk_lines.Length; j++){
                                        string nextLine = chunk_lines[j].Trim();
                                        if(nextLine.Length < 2 || nextLine[0] != '"'){
                                            break;
                                        }
                                        // line is longer than seven characters at this point, so
                                        // this test is always true.
                                        if(line.Length > 3){
                                            msgIdStrBuilder.Append(nextLine.Substring(1, nextLine.Length - 2));
                                        }
                                    }
                                    
                                    // If no continuation lines follow, UntranslatedString keeps
                                    // whatever POMetaData starts with.
                                    if(msgIdStrBuilder.Length > 0){
                                        m.UntranslatedString = msgIdStrBuilder.ToString();
                                        // Setting i to j-1 lets the loop's i++ resume at the first
                                        // line after the continuation run, so that line is still
                                        // parsed as a keyword.
                                        i = j-1;
                                    }
                                    
                                } else if (line.Length >= 9) {
                                    // msg id plural??
                                    Match mPlural = reMsgIdPlural.Match(line);
                                    // Reached by 'msgid_plural "..."' lines, since reMsgId fails
                                    // for them. It is also reached by a msgid line without quotes,
                                    // which then takes the empty Groups[1] value of the failed
                                    // match.
                                    if(mPlural.Success){
                                        m.UntranslatedPlural = mPlural.Groups[1].Value;
                                    } else {
                                        // simple msg id
                                        m.UntranslatedString = msgIdMatch.Groups[1].Value;
                                    }
                                    continue;
                                }
                                
                            // msgstr
                            } else if(line.StartsWith("msgstr") && line.Length >= 9){
                                
                                // This mirrors the msgid branch. "msgstr[0] ..." lines do not
                                // match reMsgStr, because "[" follows the keyword, so they go to
                                // the plural branch.
                                Match msgStrMatch = reMsgStr.Match(line);
                                if(msgStrMatch.Success && msgStrMatch.Groups[1].Length == 0){
                                    // multiline string
                                    StringBuilder msgStrBuilder = new StringBuilder();
                                    int j = i+1;
                                    for(; j < chunk_lines.Length; j++){
                                        string nextLine = chunk_lines[j].Trim();
                                        if(nextLine.Length < 2 || nextLine[0] != '"'){
                                            break;
                                        }
                                        if(line.Length > 3){
                                            msgStrBuilder.Append(nextLine.Substring(1, nextLine.Length - 2));
                                        }
                                    }
                                    
                                    if(msgStrBuilder.Length > 0){
                                        m.TranslatedString = msgStrBuilder.ToString();
                                        i = j-1;
                                    }
                                    
                                } else if (line.Length >= 10) {
                                    // plural msgstr
                                    Match pMatch = reMsgPluralStr.Match(line);
                                    // For example, 'msgstr[1] "Dateien"' in de.po gives
                                    // TranslatedPlurals[1] = {de: Dateien}. A repeated index in
                                    // one chunk makes Add throw, and the chunk-level catch then
                                    // logs and drops the chunk.
                                    if(pMatch.Success){
                                        if(m.TranslatedPlurals == null) m.TranslatedPlurals = new Dictionary<int, Dictionary<string,string>>();
                                        m.TranslatedPlurals.Add(int.Parse(pMatch.Groups[1].Value), new Dictionary<string, string>(){{langCode, pMatch.Groups[2].Value}});
                                    } else {
                                        // simple msgstr
                                        m.TranslatedString = msgStrMatch.Groups[1].Value;
                                    }
                                    continue;
                                }
                                
                            } else if(line.StartsWith("msgctxt") && line.Length >= 10) {
                                // If the regex fails, Groups[1].Value is empty, so Context becomes
                                // "" rather than staying null. That changes the hash below.
                                Match contextMatch = reContext.Match(line);
                                m.Context = contextMatch.Groups[1].Value;
                                
                                continue;
                            }
                        }
                        
                        // The comment is keyed by this file's language code, so each language's
                        // translator notes are kept apart.
                        if(translatorCommentBuilder != null){
                            m.TranslatorsComments.Add(langCode, translatorCommentBuilder.ToString());
                        }
                        
                        // group entries by the hash of the context and the untranslated string
                        string md5Hash = Utils.MD5(m.Context == null ? m.UntranslatedString : m.Context + "\u0004" + m.UntranslatedString);
                        
                        if(m.TranslatedPlurals != null){
                            m.TranslatedString = m.TranslatedPlurals[0][langCode];
                        }
                        // The first file that brings a hash stores its metadata object. Later
                        // files only merge plural forms and translator comments into it, so their
                        // references, flags and extracted comments are not kept.
                        if(!parsed[identifier].ContainsKey(md5Hash)){
                            
                            parsed[identifier].Add(md5Hash, new Dictionary<string,string>());
                            meta[identifier].Add(md5Hash, m);
                            
                        } else {
                            // multiple ids, possibly some plurals
                            if(m.TranslatedPlurals != null) foreach(KeyValuePair<int, Dictionary<string, string>> plurals in m.TranslatedPlurals){
                                
                                // Forms from later languages are added under the same index of the
                                // first metadata. For example, a de entry stored {1:{de:...}} and
                                // a later fr.po adds fr to index 1.
                                if(!meta[identifier][md5Hash].TranslatedPlurals.ContainsKey(plurals.Key)){
                                    meta[identifier][md5Hash].TranslatedPlurals.Add(plurals.Key, new Dictionary<string,string>());
                                }
                                meta[identifier][md5Hash].TranslatedPlurals[plurals.Key].Add(langCode, plurals.Value[langCode]);
                            }
                            
                            // A later comment for the same language replaces the earlier one, so
                            // the last file read wins for comments.
                            if(m.TranslatorsComments.Count > 0){
                                foreach(KeyValuePair<string, string> translatorComment in m.TranslatorsComments){
                                    if(!meta[identifier][md5Hash].TranslatorsComments.ContainsKey(translatorComment.Key)){
                                        meta[identifier][md5Hash].TranslatorsComments.Add(translatorComment.Key, translatorComment.Value);
                                    } else {
                                        meta[identifier][md5Hash].TranslatorsComments[translatorComment.Key] = translatorComment.Value;
                                    }
                                }
                            }
                        }
                        
                        // Only non-empty translations are stored, and the first one seen for a
                        // language in a bundle is kept. Untranslated entries therefore write no
                        // row for that language.
                        if(m.TranslatedString.Length > 0 && !parsed[identifier][md5Hash].ContainsKey(langCode)){
                            parsed[identifier][md5Hash].Add(langCode, m.TranslatedString);
                        }
                            
                    } catch (Exception ex){
                        log.Invoke(new StatusMessage(string.Format(I18nUtils.GetString("Errors", "ErrorParsingDesc"), chunk, ex.Message), StatusMessage.StatusMessageType.Error));                        
                    }
                    
                }
            }
            
            log.Invoke(new StatusMessage(I18nUtils.GetString("UIStrings", "ParseDoneStartingImport"), StatusMessage.StatusMessageType.Ok));
            // db starts as null, so the condition holds and every call opens its own connection.
            Database db = null;
            try {
                if(db == null || !db.Connected){
                    db = new Database();
                    db.OpenConnection();
                }
                
                // Every write below shares this transaction. Commit runs only after all bundles
                // and the language update are done, so an exception that escapes earlier leaves
                // the writes uncommitted.
                using(DbTransaction transaction = db.BeginTransaction()){
                
                    // importedBundles counts bundles, inserted counts every parsed entry whether
                    // its element is new or not, and updated counts resource upserts that did not
                    // throw.
                    int importedBundles = 0;
                    int inserted = 0;
                    int updated = 0;
                
                    // Each command is prepared once with placeholder values, and only the changing
                    // parameters are reset before each execution.
                    using(Command cmdIdToName = db.CreateCommand(transaction))
                    using(Command cmdInsertBundle = db.CreateCommand(transaction))
                    using(Command cmdSelectElement = db.CreateCommand(transaction))
                    using(Command cmdInsertElement = db.CreateCommand(transaction))
                    using(Command cmdUpdateElement = db.CreateCommand(transaction))
                    using(Command cmdFindTranslation = db.CreateCommand(transaction))
                    using(Command cmdUpsertResource = db.CreateCommand(transaction))
                    using(Command cmdMaxResourceId = db.CreateCommand(transaction)){
                    
                        // Maps bundle name to bundle id for this application. It is filled from
                        // the database and extended as new bundles are created, so later lookups
                        // find them.
                        Hashtable bundles = new Hashtable();
                        
                        cmdIdToName.CommandText = "SELECT name, id FROM " + db.TablePrefix + "bundles WHERE application = @id";
                        cmdIdToName.AddParameterWithValue("@id", application.ID);
                        DbDataReader rdr = cmdIdToName.ExecuteReader();
                        
                        while(rdr.Read()){
                            // Hashtable.Add throws on a duplicate name, and the outer catch then
                            // ends the whole import.
                            bundles.Add(rdr[0], rdr[1]);
                        }rdr.Close();
                        
                        cmdInsertBundle.CommandText = "INSERT INTO " + db.TablePrefix + "bundles (id, name, application) VALUES (@id, @name, @application)";
                        cmdInsertBundle.AddParameterWithValue("@id", "");
                        cmdInsertBundle.AddParameterWithValue("@name", "");
                        cmdInsertBundle.AddParameterWithValue("@application", application.ID);
                        
                        cmdSelectElement.CommandText = "SELECT resourceid FROM " + db.TablePrefix + "elements WHERE applicationid = @appId AND bundle = @bundle AND elementname = @element";
                        cmdSelectElement.AddParameterWithValue("@appId", application.ID);
                        cmdSelectElement.AddParameterWithValue("@bundle", "");
                        cmdSelectElement.AddParameterWithValue("@element", "");

                        cmdInsertElement.CommandText = "INSERT INTO " + db.TablePrefix + "elements (applicationid, bundle, elementname, resourceid, comment) VALUES (@appId, @bundle, @element, @tId, @metaData)";
                        cmdInsertElement.AddParameterWithValue("@appId", application.ID);
                        cmdInsertElement.AddParameterWithValue("@bundle", "");
                        cmdInsertElement.AddParameterWithValue("@element", "");
                        cmdInsertElement.AddParameterWithValue("@tId", "");
                        cmdInsertElement.AddParameterWithValue("@metaData", "");

                        cmdUpdateElement.CommandText = "UPDATE " + db.TablePrefix + "elements SET comment = @metaData WHERE applicationid = @appId AND bundle = @bundle AND elementname = @element";
                        cmdUpdateElement.AddParameterWithValue("@appId", application.ID);
                        cmdUpdateElement.AddParameterWithValue("@bundle", "");
                        cmdUpdateElement.AddParameterWithValue("@element", "");
                        cmdUpdateElement.AddParameterWithValue("@metaData", "");
                        
                        // Looks up an existing resource whose default-language text equals a new
                        // entry's text, so a new element can share that resource id instead of
                        // getting a new one.
                        cmdFindTranslation.CommandText = "SELECT resourceid FROM " + db.TablePrefix + "resources WHERE language = @language AND translation = @translation";
                        cmdFindTranslation.AddParameterWithValue("@language", application.DefaultLanguage);
                        cmdFindTranslation.AddParameterWithValue("@translation", "");
                        
                        // The resource row is identified by resourceid and language, as the SQL
                        // Server form's WHERE shows. The MySQL and SQLite forms replace a row only
                        // when a unique key on the table conflicts.
                        switch(db.InstanceType){
                            
                            case DatabaseType.MySQL:
                                cmdUpsertResource.CommandText = "INSERT INTO " + db.TablePrefix + "resources (resourceid, language, translation, translatorcomment) " +
                                        "VALUES (@tId, @language, @translation, @comment) " +
                                                "ON DUPLICATE KEY UPDATE translation = @translation, translatorcomment = @comment";
                                break;
                            
                            // SQL Server form: update first, and insert only when @@ROWCOUNT shows
                            // that no row was updated.
                            case DatabaseType.SQLServer:
                                cmdUpsertResource.CommandText = "UPDATE " + db.TablePrefix + "resources SET translation = @translation, translatorcomment = @comment " +
                                        "WHERE resourceid = @tId AND language = @language; "+
                                        "IF @@ROWCOUNT = 0 " + 
                                        "INSERT INTO " + db.TablePrefix + "resources (resourceid, language, translation, translatorcomment) " +
                                        "VALUES (@tId, @language, @translation, @comment)";
                                break;
                            
                            // INSERT OR REPLACE in SQLite deletes the conflicting row and inserts
                            // a new one in its place.
                            case DatabaseType.SQLite:
                                cmdUpsertResource.CommandText = "INSERT OR REPLACE INTO " + db.TablePrefix + "resources (resourceid, language, translation, translatorcomment) " +
                                        "VALUES (@tId, @language, @translation, @comment)";
                                break;
                        }
                        cmdUpsertResource.AddParameterWithValue("@tId", "");
                        cmdUpsertResource.AddParameterWithValue("@language", "");
                        cmdUpsertResource.AddParameterWithValue("@translation", "");
                        cmdUpsertResource.AddParameterWithValue("@comment", "");
                        // New ids are MAX plus one. On an empty table MAX is NULL, its ToString is
                        // empty, TryParse yields 0, and the first id is 1.
                        cmdMaxResourceId.CommandText = "SELECT MAX(resourceid) FROM " + db.TablePrefix + "resources";
                        
                        // Holds the id of the resource the current element points to. The singular
                        // and plural steps of each entry both set and read it.
                        int resourceId = 0;
                        foreach(KeyValuePair<string, Dictionary<string, Dictionary<string, string>>> kvp in parsed){
                            
                            log.Invoke(new StatusMessage(string.Format(I18nUtils.GetString("UIStrings", "ImportingBundleName"), kvp.Key), StatusMessage.StatusMessageType.Info));
                            DbDataReader dr = null;
                            string bundleId;
                            
                            // identifier is reused as the bundle name so that meta can be indexed
                            // with the same key as parsed.
                            identifier = kvp.Key;
                            if(bundles.ContainsKey(identifier)){
                                // bundle present!
                                bundleId = bundles[identifier].ToString();
                            
                            } else {
                                // create bundle
                                bundleId = Utils.GenID(true);
                                // A new bundle gets an id from Utils.GenID and is added to the
                                // cache, so a later lookup of the same name reuses it.
                                cmdInsertBundle.Parameters["@id"].Value = bundleId;
                                cmdInsertBundle.Parameters["@name"].Value = kvp.Key;
                                cmdInsertBundle.ExecuteNonQuery();
                                
                                bundles.Add(identifier, bundleId);
                            }
                            
                            // The bundle parameter changes only per bundle, so it is set once here
                            // for all three element commands.
                            cmdSelectElement.Parameters["@bundle"].Value = bundleId;
                            cmdInsertElement.Parameters["@bundle"].Value = bundleId;
                            cmdUpdateElement.Parameters["@bundle"].Value = bundleId;
                                                
                            foreach(KeyValuePair<string, Dictionary<string, string>> md5Translation in kvp.Value){
                                inserted++;
                                // meta was filled with the same bundle and hash keys as parsed, so
                                // this lookup finds the metadata of the first file that had the
                                // entry.
                                POMetaData m = meta[identifier][md5Translation.Key];
                                
                                string id;
                                // An untranslated string equal to "" gets the fixed element name
                                // Generator instead of a built name.
                                if(m.UntranslatedString == ""){
                                    id = "Generator";
                                } else {
                                    
                                    string idSnippet;
                                    
                                    if(m.UntranslatedString.Length > 0){
                                        // The snippet is the first ten characters of the msgid at
                                        // most. For example, "Open file in new window" gives "Open
                                        // file ", and the later Replace turns it into "Openfile".
                                        idSnippet = m.UntranslatedString.Substring(0, m.UntranslatedString.Length > 10 ? 10 : m.UntranslatedString.Length);
                                    } else if (m.TranslatedString.Length > 0){
                                        idSnippet = m.TranslatedString.Substring(0, m.TranslatedString.Length > 10 ? 10 : m.TranslatedString.Length);
                                    } else {
                                        idSnippet = I18nUtils.GetString("UIStrings", "Unnamed") + md5Translation.Key.Substring(0, 10);
                                    }
                                    
                                    // The element name is the file part of the first reference,
                                    // then the context, the snippet and the first four hash
                                    // characters, with all spaces removed. For example,
                                    // "src/ui/main.c:42" with a null context gives
                                    // main.c-Openfile- followed by the four hash characters.
                                    if(m.References.Count > 0){
                                        string first = m.References[0];
                                        int lastSlash = first.LastIndexOf('/'), lastColon = first.LastIndexOf(':');
                                    
                                        if(lastSlash >= 0){
                                            // A ':' before the last '/' belongs to an earlier
                                            // reference, so the file part then runs to the end.
                                            if(lastColon > lastSlash){
                                                id = (first.Substring(lastSlash + 1, lastColon - lastSlash - 1) + m.Context + "-" + idSnippet + "-" + md5Translation.Key.Substring(0, 4)).Replace(" ", "");
                                            } else {
                                                id = (first.Substring(lastSlash + 1) + m.Context + "-" + idSnippet + "-" + md5Translation.Key.Substring(0, 4)).Replace(" ", "");
                                            }
                                        } else if(lastColon > 1){
                                            // With no '/' but a ':' beyond index 1, only the part
                                            // before the colon is kept, so "main.c:42" gives
                                            // "main.c". A colon at index 0 or 1 is not treated as
                                            // a separator.
                                            id = (first.Substring(0, lastColon) + m.Context + "-" + idSnippet + "-" + md5Translation.Key.Substring(0, 4)).Replace(" ", "");
                                        } else {
                                            // With neither separator, the whole reference text is
                                            // used as the file part.
                                            id = (first + m.Context + "-" + idSnippet + "-" + md5Translation.Key.Substring(0, 4)).Replace(" ", "");
                                        }
                                    } else if (m.Context != null){
                                        // Without references the context leads the name, for
                                        // example menu-Openfile- plus the four hash characters.
                                        id = (m.Context + "-" + idSnippet + "-" + md5Translation.Key.Substring(0, 4)).Replace(" ", "");
                                    } else {
                                        // Without references or context the name is just the
                                        // snippet and the four hash characters.
                                        id = (idSnippet + "-" + md5Translation.Key.Substring(0, 4)).Replace(" ", "");
                                    }
                                }
                                
                                // An existing element keeps the resource id stored with it, and
                                // only its comment field is refreshed from the current metadata.
                                cmdSelectElement.Parameters["@element"].Value = id;
                                dr = cmdSelectElement.ExecuteReader();
                                if(dr.HasRows){
                                    dr.Read();
                                    // If the id does not parse, TryParse sets resourceId to 0.
                                    int.TryParse(dr[0].ToString(), out resourceId);
                                    dr.Close();

                                    //update comments if any
                                    cmdUpdateElement.Parameters["@metaData"].Value = meta[identifier][md5Translation.Key].ToCommentsField();
                                    cmdUpdateElement.Parameters["@element"].Value = id;
                                    cmdUpdateElement.ExecuteNonQuery();
                                } else { 
                                    // new stuff
                                    dr.Close();
                                    cmdInsertElement.Parameters["@element"].Value = id;
                                    // A new element stores the metadata of the first file that had
                                    // this entry, as a comment field.
                                    cmdInsertElement.Parameters["@metaData"].Value = meta[identifier][md5Translation.Key].ToCommentsField();
                                    
                                    bool foundPreviousMatch = false;
                                    // This applies only when some file supplied a default-language
                                    // translation. If a resource already has exactly that text,
                                    // the new element points to it, and the upserts below write
                                    // this entry's other languages into that shared resource.
                                    if(md5Translation.Value.ContainsKey(application.DefaultLanguage)){
                                        cmdFindTranslation.Parameters["@translation"].Value = md5Translation.Value[application.DefaultLanguage];
                                        dr = cmdFindTranslation.ExecuteReader();
                                        if(dr.HasRows){
                                            dr.Read();
                                            resourceId = dr.GetInt32(0);
                                            foundPreviousMatch = true;
                                        }
                                        dr.Close();
                                    }
                                    
                                    if(!foundPreviousMatch){
                                        // No shared resource was found, so a new id is taken as
                                        // MAX plus one. For example, MAX 57 gives 58.
                                        using(DbDataReader dr2 = cmdMaxResourceId.ExecuteReader(CommandBehavior.SingleRow)){
                                            if(dr2.HasRows){
                                                dr2.Read();
                                                int.TryParse(dr2[0].ToString(), out resourceId);
                                                resourceId++;
                                            }
                                            dr2.Close();
                                        }
                                    }
                                    cmdInsertElement.Parameters["@tId"].Value = resourceId;
                                    cmdInsertElement.ExecuteNonQuery();
                                }
                                
                                // One row per language in this entry, all under the same resource
                                // id. Each row gets that language's translator comment or NULL. A
                                // failing row is logged and the others go on.
                                cmdUpsertResource.Parameters["@tId"].Value = resourceId;
                                foreach(KeyValuePair<string, string> langTr in md5Translation.Value){
                                    cmdUpsertResource.Parameters["@language"].Value = langTr.Key;
                                    cmdUpsertResource.Parameters["@translation"].Value = langTr.Value;
                                    cmdUpsertResource.Parameters["@comment"].Value = TranslatorComment(m, langTr.Key);
                                    try {
                                        cmdUpsertResource.ExecuteNonQuery();
                                        updated++;
                                    }
                                    catch(Exception exc){
                                        log.Invoke(new StatusMessage(exc.Message, StatusMessage.StatusMessageType.Error));
                                    }
                                }
                                
                                // add default language if not present
                                if(!md5Translation.Value.ContainsKey(application.DefaultLanguage) && m.UntranslatedString.Length > 0){
                                    // When no file supplied a default-language translation, the
                                    // msgid text itself becomes the default-language row. For
                                    // example, with default "en" and only de.po and fr.po, the en
                                    // row holds the msgid.
                                    cmdUpsertResource.Parameters["@language"].Value = application.DefaultLanguage;
                                    cmdUpsertResource.Parameters["@translation"].Value = m.UntranslatedString;
                                    cmdUpsertResource.Parameters["@comment"].Value = TranslatorComment(m, application.DefaultLanguage);
                                    try {
                                        cmdUpsertResource.ExecuteNonQuery();
                                        updated++;
                                    }
                                    catch(Exception exc){
                                        log.Invoke(new StatusMessage(exc.Message, StatusMessage.StatusMessageType.Error));
                                    }
                                }
                                
                                // add plurals if present
                                
                                if(m.TranslatedPlurals != null){
                                    // Form 0 is skipped because it was already written as the
                                    // singular translation through TranslatedString.
                                    foreach(KeyValuePair<int, Dictionary<string, string>> pluralKVP in m.TranslatedPlurals){
                                        // do not create the new element and work with it otherwise, since we've already 
                                        // written it up there!
                                        if(pluralKVP.Key == 0) continue;
                                            
                                        // Each further form gets its own element named after the
                                        // singular one, for example the singular name with "_1"
                                        // added.
                                        string pluralID = id + "_" + pluralKVP.Key;
                                        
                                        cmdSelectElement.Parameters["@element"].Value = pluralID;
                                        cmdInsertElement.Parameters["@element"].Value = pluralID;
                                        dr = cmdSelectElement.ExecuteReader();
                                        // An existing plural element keeps its resource id; a new
                                        // one gets MAX+1.
                                        bool pluralExists = dr.HasRows;
                                        if(pluralExists){
                                            dr.Read();
                                            int.TryParse(dr[0].ToString(), out resourceId);
                                        }
                                        dr.Close();
                                        // Only a plural element that does not exist yet needs a
                                        // new id; an existing one keeps the id read above.
                                        if(!pluralExists) using(DbDataReader dr2 = cmdMaxResourceId.ExecuteReader(CommandBehavior.SingleRow)){
                                            if(dr2.HasRows){
                                                dr2.Read();
                                                int.TryParse(dr2[0].ToString(), out resourceId);
                                                resourceId++;
                                            }
                                            dr2.Close();
                                        }
                                        cmdUpsertResource.Parameters["@tId"].Value = resourceId;
                                        cmdInsertElement.Parameters["@tId"].Value = resourceId;
                                        try {
                                            // The insert runs only for a new plural element. A
                                            // failure is logged, and the upserts below still run
                                            // with the chosen id.
                                            if(!pluralExists) cmdInsertElement.ExecuteNonQuery();
                                        } catch(Exception exc) {
                                            log.Invoke(new StatusMessage(exc.Message, StatusMessage.StatusMessageType.Error));
                                        }
                                        
                                        // The default language gets the msgid_plural text when no
                                        // file supplied that form for it, or left it empty.
                                        if(!pluralKVP.Value.ContainsKey(application.DefaultLanguage) || pluralKVP.Value[application.DefaultLanguage].Length == 0){
                                            // default language missing
                                            cmdUpsertResource.Parameters["@language"].Value = application.DefaultLanguage;
                                            // The msgid_plural text is written as the
                                            // default-language form, the same way the msgid fills
                                            // the singular.
                                            cmdUpsertResource.Parameters["@translation"].Value = m.UntranslatedPlural;
                                            cmdUpsertResource.Parameters["@comment"].Value = TranslatorComment(m, application.DefaultLanguage);
                                            try {
                                                cmdUpsertResource.ExecuteNonQuery();
                                                updated++;
                                            }
                                            catch(Exception exc) {
                                                log.Invoke(new StatusMessage(exc.Message, StatusMessage.StatusMessageType.Error));
                                            }
                                        }
                                        // Each form gets its language's translator comment; an
                                        // untranslated form is not stored, as for the singular.
                                        foreach(KeyValuePair<string, string> langTr in pluralKVP.Value){
                                            if(langTr.Value.Length == 0) continue;
                                            cmdUpsertResource.Parameters["@language"].Value = langTr.Key;
                                            cmdUpsertResource.Parameters["@translation"].Value = langTr.Value;
                                            cmdUpsertResource.Parameters["@comment"].Value = TranslatorComment(m, langTr.Key);
                                            try {
                                                cmdUpsertResource.ExecuteNonQuery();
                                                updated++;
                                            }
                                            catch(Exception exc) {
                                                log.Invoke(new StatusMessage(exc.Message, StatusMessage.StatusMessageType.Error));
                                            }
                                        }
                                    }
                                }
                            }
                            // Counted once per bundle in parsed, including bundles that already
                            // existed.
                            importedBundles++;
                        }
                        
                        // add new languages
                        if(newLanguages.Count > 0){
                            // The new codes are appended to the application object in memory and
                            // then saved as one comma-joined list through the reused cmdIdToName
                            // command.
                            application.Languages.AddRange(newLanguages);
                            cmdIdToName.CommandText = string.Format("UPDATE {0}applications SET languages = @langs WHERE id = @applicationId", db.TablePrefix);
                            cmdIdToName.AddParameterWithValue("@langs", Utils.Implode(application.Languages, ",", true));
                            cmdIdToName.AddParameterWithValue("@applicationId", application.ID);
                            cmdIdToName.ExecuteNonQuery();
                            
                            log.Invoke(new StatusMessage(string.Format(I18nUtils.GetString("UIStrings", "AddedNumNewLanguages"), newLanguages.Count),
                                StatusMessage.StatusMessageType.Ok));
                        }
                    }
                    
                    // The summary reports successful upserts, bundles and parsed entries, in that
                    // order.
                    log.Invoke(new StatusMessage(string.Format(I18nUtils.GetString("UIStrings", "ImportSummaryDesc"), updated, importedBundles, inserted),
                        StatusMessage.StatusMessageType.Ok));
                    
                    // Reached only when nothing threw outside the per-row and per-chunk catches.
                    transaction.Commit();
                }
                
            } catch(Exception ex){
                // Any escaping exception, from opening the connection to committing, is only
                // logged; Import never rethrows, so callers learn of failures through log alone.
                log.Invoke(new StatusMessage(ex.Message, StatusMessage.StatusMessageType.Error));
                
            } finally {
                
                // Errors while closing are ignored so that a failed close does not replace the
                // message already logged.
                if(db != null && db.Connected) try { db.CloseConnection(); } catch {}
            }
        }
        
        /// <summary>
        /// Returns the comment stored for this language, or DBNull.Value so that the parameter
        /// writes SQL NULL. Comments are keyed by the language of the file they came from.
        /// </summary>
        private static object TranslatorComment(POMetaData m, string language){
            return m.TranslatorsComments.ContainsKey(language) ? (object)m.TranslatorsComments[language] : DBNull.Value;
        }
    }
}
