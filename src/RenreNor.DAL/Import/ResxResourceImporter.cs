/*
 * Reads .resx files into a map of bundle name, element name and language code to ResxResource,
 * then writes that map to the database in one transaction. Import takes the bundle and language
 * from each file name, reads every /root/data entry, and collects the file languages the
 * application lacks when appendLanguages is set. Store, which PropertiesResourceImporter also
 * calls with a map of the same shape, finds or creates each bundle and element, gives each new
 * element a resource id, and upserts one resources row per non-empty translation. Failures go to
 * the log callback rather than to the caller.
 */
using System;
using System.IO;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

using RenreNor.Core;

namespace RenreNor.DAL.Import {
    
    /// <summary>
    /// Imports .NET resource (.resx) files into the elements and resources tables of one
    /// application. The bundle is the file name before the culture, so "Strings.de-DE.resx" is
    /// bundle "Strings" in de-DE.
    /// </summary>
    public class ResxResourceImporter{
        
        /// <summary>
        /// files maps a file name (or zip entry name) to the file's text. A file with no culture in
        /// its name is read as the application's default language when treatNoExtAsDefault is set,
        /// else skipped. With a filter such as ".Text", only names that end with it are imported.
        /// </summary>
        public static void Import(StatusMessage.StatusChangedEventHandler log, Dictionary<string, string> files, RBApplication application, bool appendLanguages, bool treatNoExtAsDefault, string filter){
            
            // Bundle name, then element name, then language code.
            Dictionary<string, Dictionary<string, Dictionary<string, ResxResource>>> parsed = new Dictionary<string, Dictionary<string, Dictionary<string, ResxResource>>>();
            // Languages met in file names that the application does not have yet, each listed
            // once; Store adds them to the application after the rows are written.
            List<string> newLanguages = new List<string>();
            
            log.Invoke(new StatusMessage(I18nUtils.GetString("UIStrings", "ParsingBundles"), StatusMessage.StatusMessageType.Info));
            
            foreach(KeyValuePair<string, string> kvp in files){
                
                string bundle = Path.GetFileNameWithoutExtension(kvp.Key);
                // For "Strings.de-DE.resx" the name without extension is "Strings.de-DE", whose
                // extension ".de-DE" names a culture, so langCode becomes "de-DE" and bundle
                // becomes "Strings". For "Strings.resx" the extension is empty, and for
                // "Form1.Designer.resx" it is ".Designer", which names no culture; both fall to
                // the default-language or skip branches.
                string langCode = Path.GetExtension(bundle);
                // The length test keeps out both an empty extension and a lone dot, so IsCulture
                // never sees an empty string here.
                if(langCode.Length > 1 && IsCulture(langCode.Substring(1))){
                    langCode = langCode.Substring(1);
                    bundle = Path.GetFileNameWithoutExtension(bundle);
                } else if(treatNoExtAsDefault){
                    langCode = application.DefaultLanguage;
                } else {
                    // A file without a culture is dropped silently, with nothing logged.
                    continue;
                }
                
                if(appendLanguages && !application.Languages.Contains(langCode) && !newLanguages.Contains(langCode)){
                    newLanguages.Add(langCode);
                }
                
                // A file that is not well-formed XML is logged and skipped.
                try {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, external resources the document refers to, such as a DTD,
                    // are not fetched while it loads.
                    doc.XmlResolver = null;
                    doc.LoadXml(kvp.Value);
                    
                    // The bundle entry is made only after the XML has loaded, so a malformed file
                    // adds no empty bundle.
                    if(!parsed.ContainsKey(bundle)){
                        parsed.Add(bundle, new Dictionary<string, Dictionary<string, ResxResource>>());
                    }
                    
                    // Only data elements that are direct children of the root element are read. A
                    // missing value element imports as an empty string, which Store then skips.
                    foreach(XmlElement data in doc.SelectNodes("/root/data")){
                        string name = data.GetAttribute("name");
                        // A null filter imports every entry.
                        if(filter != null && !name.EndsWith(filter)) continue;
                        
                        XmlNode value = data.SelectSingleNode("value");
                        XmlNode comment = data.SelectSingleNode("comment");
                        // The same name in Strings.resx and Strings.de-DE.resx shares one inner
                        // map with one entry per language. A second file of the same bundle and
                        // language overwrites the earlier value.
                        if(!parsed[bundle].ContainsKey(name)){
                            parsed[bundle].Add(name, new Dictionary<string, ResxResource>());
                        }
                        // type and mimetype are empty strings when the entry has none.
                        parsed[bundle][name][langCode] = new ResxResource(name, value == null ? string.Empty : value.InnerText, comment == null ? null : comment.InnerText,
                                data.GetAttribute("type"), data.GetAttribute("mimetype"));
                    }
                } catch(Exception ex){
                    // The error names the file; entries of that file read before the failure stay
                    // in the map.
                    log.Invoke(new StatusMessage(string.Format(I18nUtils.GetString("Errors", "ErrorParsingDesc"), kvp.Key, ex.Message), StatusMessage.StatusMessageType.Error));
                }
            }
            
            // Store runs even when no file was read, so it still opens the database and logs a
            // summary of zeros.
            Store(log, parsed, application, newLanguages);
        }
        
        /// <summary>
        /// True when code names a culture the framework knows, e.g. "de-DE" but not "Designer".
        /// </summary>
        internal static bool IsCulture(string code){
            // CultureInfo.GetCultureInfo throws for a name it does not know, and any exception
            // here counts as false. The empty string names the invariant culture and would pass,
            // so callers must not send it.
            try {
                CultureInfo.GetCultureInfo(code);
                return true;
            } catch {
                return false;
            }
        }
        
        /// <summary>
        /// Writes parsed resources (bundle name, then element name, then language code) in one
        /// transaction, finding or creating bundles, elements and resources as PoResourceImporter
        /// does, and adds newLanguages to the application. Failures are logged, not thrown.
        /// </summary>
        internal static void Store(StatusMessage.StatusChangedEventHandler log, Dictionary<string, Dictionary<string, Dictionary<string, ResxResource>>> parsed, RBApplication application, List<string> newLanguages){
            
            log.Invoke(new StatusMessage(I18nUtils.GetString("UIStrings", "ParseDoneStartingImport"), StatusMessage.StatusMessageType.Ok));
            // Kept null until constructed so the finally block can tell whether there is a
            // connection to close.
            Database db = null;
            try {
                db = new Database();
                db.OpenConnection();
                
                // Nothing is committed before the summary at the end. An exception before Commit
                // leaves the transaction to be rolled back when it is disposed, so a failed import
                // keeps nothing it wrote.
                using(DbTransaction transaction = db.BeginTransaction()){
                    
                    int importedBundles = 0;
                    int inserted = 0;
                    int updated = 0;
                    
                    // Each command is built once with placeholder parameters and reused for every
                    // bundle and element by setting parameter values before each execution.
                    using(Command cmdIdToName = db.CreateCommand(transaction))
                    using(Command cmdInsertBundle = db.CreateCommand(transaction))
                    using(Command cmdSelectElement = db.CreateCommand(transaction))
                    using(Command cmdInsertElement = db.CreateCommand(transaction))
                    using(Command cmdFindTranslation = db.CreateCommand(transaction))
                    using(Command cmdUpsertResource = db.CreateCommand(transaction))
                    using(Command cmdMaxResourceId = db.CreateCommand(transaction)){
                        
                        // Maps bundle name to bundle id for this application.
                        Hashtable bundles = new Hashtable();
                        
                        cmdIdToName.CommandText = "SELECT name, id FROM " + db.TablePrefix + "bundles WHERE application = @id";
                        cmdIdToName.AddParameterWithValue("@id", application.ID);
                        using(DbDataReader rdr = cmdIdToName.ExecuteReader()){
                            while(rdr.Read()){
                                // Maps bundle name to id for the rows already stored. A second row
                                // with the same name makes Hashtable.Add throw, which ends the
                                // whole import through the outer catch.
                                bundles.Add(rdr[0], rdr[1]);
                            }
                        }
                        
                        cmdInsertBundle.CommandText = "INSERT INTO " + db.TablePrefix + "bundles (id, name, application) VALUES (@id, @name, @application)";
                        cmdInsertBundle.AddParameterWithValue("@id", "");
                        cmdInsertBundle.AddParameterWithValue("@name", "");
                        cmdInsertBundle.AddParameterWithValue("@application", application.ID);
                        
                        cmdSelectElement.CommandText = "SELECT resourceid FROM " + db.TablePrefix + "elements WHERE applicationid = @appId AND bundle = @bundle AND elementname = @element";
                        cmdSelectElement.AddParameterWithValue("@appId", application.ID);
                        cmdSelectElement.AddParameterWithValue("@bundle", "");
                        cmdSelectElement.AddParameterWithValue("@element", "");
                        
                        cmdInsertElement.CommandText = "INSERT INTO " + db.TablePrefix + "elements (applicationid, bundle, elementname, resourceid) VALUES (@appId, @bundle, @element, @tId)";
                        cmdInsertElement.AddParameterWithValue("@appId", application.ID);
                        cmdInsertElement.AddParameterWithValue("@bundle", "");
                        cmdInsertElement.AddParameterWithValue("@element", "");
                        cmdInsertElement.AddParameterWithValue("@tId", "");
                        
                        // Identical default-language text reuses the same resource id.
                        cmdFindTranslation.CommandText = "SELECT resourceid FROM " + db.TablePrefix + "resources WHERE language = @language AND translation = @translation";
                        // The language is fixed to the application's default, so only
                        // default-language text can match an existing resource.
                        cmdFindTranslation.AddParameterWithValue("@language", application.DefaultLanguage);
                        cmdFindTranslation.AddParameterWithValue("@translation", "");
                        
                        // Each statement writes the row for one resource id and language, updating
                        // it when it is already there, in the dialect of the database in use.
                        switch(db.InstanceType){
                            
                            case DatabaseType.MySQL:
                                cmdUpsertResource.CommandText = "INSERT INTO " + db.TablePrefix + "resources (resourceid, language, datatype, mimetype, translation, translatorcomment) " +
                                        "VALUES (@tId, @language, @datatype, @mimetype, @translation, @comment) " +
                                                "ON DUPLICATE KEY UPDATE datatype = @datatype, mimetype = @mimetype, translation = @translation, translatorcomment = @comment";
                                break;
                            
                            // The UPDATE runs first, and the INSERT runs only when the UPDATE
                            // changed no row.
                            case DatabaseType.SQLServer:
                                cmdUpsertResource.CommandText = "UPDATE " + db.TablePrefix + "resources SET datatype = @datatype, mimetype = @mimetype, translation = @translation, translatorcomment = @comment " +
                                        "WHERE resourceid = @tId AND language = @language; " +
                                        "IF @@ROWCOUNT = 0 " +
                                        "INSERT INTO " + db.TablePrefix + "resources (resourceid, language, datatype, mimetype, translation, translatorcomment) " +
                                        "VALUES (@tId, @language, @datatype, @mimetype, @translation, @comment)";
                                break;
                            
                            case DatabaseType.SQLite:
                                cmdUpsertResource.CommandText = "INSERT OR REPLACE INTO " + db.TablePrefix + "resources (resourceid, language, datatype, mimetype, translation, translatorcomment) " +
                                        "VALUES (@tId, @language, @datatype, @mimetype, @translation, @comment)";
                                break;
                        }
                        cmdUpsertResource.AddParameterWithValue("@tId", "");
                        cmdUpsertResource.AddParameterWithValue("@language", "");
                        cmdUpsertResource.AddParameterWithValue("@datatype", "");
                        cmdUpsertResource.AddParameterWithValue("@mimetype", "");
                        cmdUpsertResource.AddParameterWithValue("@translation", "");
                        cmdUpsertResource.AddParameterWithValue("@comment", "");
                        cmdMaxResourceId.CommandText = "SELECT MAX(resourceid) FROM " + db.TablePrefix + "resources";
                        
                        foreach(KeyValuePair<string, Dictionary<string, Dictionary<string, ResxResource>>> kvp in parsed){
                            
                            log.Invoke(new StatusMessage(string.Format(I18nUtils.GetString("UIStrings", "ImportingBundleName"), kvp.Key), StatusMessage.StatusMessageType.Info));
                            string bundleId;
                            
                            // An existing bundle keeps its id. A new one gets an id from
                            // Utils.GenID, is inserted, and is added to the map.
                            if(bundles.ContainsKey(kvp.Key)){
                                bundleId = bundles[kvp.Key].ToString();
                            } else {
                                bundleId = Utils.GenID(true);
                                cmdInsertBundle.Parameters["@id"].Value = bundleId;
                                cmdInsertBundle.Parameters["@name"].Value = kvp.Key;
                                cmdInsertBundle.ExecuteNonQuery();
                                bundles.Add(kvp.Key, bundleId);
                            }
                            
                            // The bundle id is set once per bundle for both element commands; only
                            // the element name changes inside the loop.
                            cmdSelectElement.Parameters["@bundle"].Value = bundleId;
                            cmdInsertElement.Parameters["@bundle"].Value = bundleId;
                            
                            foreach(KeyValuePair<string, Dictionary<string, ResxResource>> element in kvp.Value){
                                
                                int resourceId = 0;
                                cmdSelectElement.Parameters["@element"].Value = element.Key;
                                // ExecuteScalar gives null when the element has no row.
                                object existing = cmdSelectElement.ExecuteScalar();
                                if(existing != null){
                                    // The element exists: its resource id is reused.
                                    int.TryParse(existing.ToString(), out resourceId);
                                } else {
                                    object match = null;
                                    // A new element whose default-language text equals a stored
                                    // one reuses that resource. If "OK" already has resource 7, an
                                    // element "AcceptButton" with text "OK" also points at 7, and
                                    // the upsert below writes its other languages onto resource 7
                                    // as well.
                                    if(element.Value.ContainsKey(application.DefaultLanguage)){
                                        cmdFindTranslation.Parameters["@translation"].Value = element.Value[application.DefaultLanguage].Translation;
                                        match = cmdFindTranslation.ExecuteScalar();
                                    }
                                    if(match != null){
                                        resourceId = Convert.ToInt32(match);
                                    } else {
                                        // MAX+1; on an empty table MAX is NULL and the id becomes 1.
                                        int.TryParse(cmdMaxResourceId.ExecuteScalar().ToString(), out resourceId);
                                        resourceId++;
                                    }
                                    cmdInsertElement.Parameters["@element"].Value = element.Key;
                                    cmdInsertElement.Parameters["@tId"].Value = resourceId;
                                    cmdInsertElement.ExecuteNonQuery();
                                    // inserted counts new elements; updated counts resource rows
                                    // written.
                                    inserted++;
                                }
                                
                                cmdUpsertResource.Parameters["@tId"].Value = resourceId;
                                foreach(KeyValuePair<string, ResxResource> langTr in element.Value){
                                    // Empty values are never stored, as in the .po import.
                                    if(langTr.Value.Translation.Length == 0) continue;
                                    cmdUpsertResource.Parameters["@language"].Value = langTr.Key;
                                    // OrNull turns a null or empty type, mimetype or comment into
                                    // a database NULL.
                                    cmdUpsertResource.Parameters["@datatype"].Value = OrNull(langTr.Value.Type);
                                    cmdUpsertResource.Parameters["@mimetype"].Value = OrNull(langTr.Value.MimeType);
                                    cmdUpsertResource.Parameters["@translation"].Value = langTr.Value.Translation;
                                    cmdUpsertResource.Parameters["@comment"].Value = OrNull(langTr.Value.Comment);
                                    // A failing row is logged and the import goes on with the next
                                    // language.
                                    try {
                                        cmdUpsertResource.ExecuteNonQuery();
                                        updated++;
                                    }
                                    catch(Exception exc){
                                        log.Invoke(new StatusMessage(exc.Message, StatusMessage.StatusMessageType.Error));
                                    }
                                }
                            }
                            // Counts every bundle in the map, including one whose entries wrote
                            // nothing.
                            importedBundles++;
                        }
                        
                        if(newLanguages.Count > 0){
                            // The in-memory list grows before the database update, so it keeps the
                            // new languages even if the transaction is never committed.
                            // cmdIdToName is reused: its @id parameter still holds the application
                            // id, so only @langs is added.
                            application.Languages.AddRange(newLanguages);
                            cmdIdToName.CommandText = "UPDATE " + db.TablePrefix + "applications SET languages = @langs WHERE id = @id";
                            cmdIdToName.AddParameterWithValue("@langs", Utils.Implode(application.Languages, ",", true));
                            cmdIdToName.ExecuteNonQuery();
                            
                            log.Invoke(new StatusMessage(string.Format(I18nUtils.GetString("UIStrings", "AddedNumNewLanguages"), newLanguages.Count),
                                StatusMessage.StatusMessageType.Ok));
                        }
                    }
                    
                    // The arguments go in the order rows written, bundles, new elements, which the
                    // format string must follow.
                    log.Invoke(new StatusMessage(string.Format(I18nUtils.GetString("UIStrings", "ImportSummaryDesc"), updated, importedBundles, inserted),
                        StatusMessage.StatusMessageType.Ok));
                    
                    transaction.Commit();
                }
                
            } catch(Exception ex){
                // Errors such as a failed connection or bundle insert are logged, not rethrown, so
                // the call itself returns normally after a failed import.
                log.Invoke(new StatusMessage(ex.Message, StatusMessage.StatusMessageType.Error));
                
            } finally {
                // Closes only an open connection, and an error while closing is ignored.
                if(db != null && db.Connected) try { db.CloseConnection(); } catch {}
            }
        }
        
        private static object OrNull(string value){
            // Returning DBNull.Value stores NULL in the column instead of an empty string.
            return string.IsNullOrEmpty(value) ? (object)DBNull.Value : value;
        }
    }
}
