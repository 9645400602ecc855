using System;
using System.Data.Common;
using System.Collections.Generic;
using System.Xml;

using RenreNor.Core;

namespace RenreNor.DAL.Import {
    
    /// <summary>
    /// Restores an XML backup written by ResourceGenerator.GenerateXML. The document's root
    /// "renrenor" holds a "generator" element, then one element per table ("applications"), holding
    /// one element per row ("application"), holding one element per column; a NULL column is left out.
    /// </summary>
    public class XmlBackupResourceImporter{
        
        /// <summary>
        /// The tables of a backup, in the order they are written and restored: the table, the
        /// element of one row, the number of key columns, then the columns, keys first. Identity
        /// columns are left out, so restored elements, templates and users are numbered anew.
        /// </summary>
        internal static readonly string[][] Tables = {
            new string[]{"applications", "application", "1", "id", "displayname", "name", "defaultlanguage", "languages"},
            new string[]{"bundles", "bundle", "1", "id", "name", "application"},
            new string[]{"elements", "element", "3", "applicationid", "bundle", "elementname", "resourceid", "comment"},
            new string[]{"resources", "resource", "2", "resourceid", "language", "datatype", "mimetype", "translation", "translatorcomment"},
            new string[]{"resourcecomments", "resourcecomment", "1", "resourceid", "comment"},
            new string[]{"templates", "template", "1", "name", "filename", "filestart", "line", "fileend"},
            new string[]{"users", "user", "1", "username", "password", "email", "permissions", "allowedprojects"}
        };
        
        /// <summary>
        /// The tables of the chosen components: applications come with their bundles, resources
        /// with their resource comments.
        /// </summary>
        internal static IEnumerable<string[]> ChosenTables(bool apps, bool elements, bool resources, bool users, bool templates){
            bool[] chosen = {apps, apps, elements, resources, resources, templates, users};
            for(int i = 0; i < Tables.Length; i++){
                if(chosen[i]) yield return Tables[i];
            }
        }
        
        /// <summary>
        /// Restores the chosen components in one transaction. A row whose key is already in the
        /// database is updated, any other row inserted. With clearDatabase the chosen tables are
        /// first dropped and created again. Every failure is reported through log.
        /// </summary>
        public static void Import(StatusMessage.StatusChangedEventHandler log, XmlDocument document, bool clearDatabase, bool apps, bool elements, bool resources, bool users, bool templates){
            
            Database db = null;
            try {
                db = new Database();
                db.OpenConnection();
                
                // Table changes end any transaction on MySQL, so they come before it.
                if(clearDatabase){
                    db.DropTables(apps, elements, resources, resources, users, templates);
                    db.CreateTables(apps, elements, resources, resources, users, templates);
                }
                
                using(DbTransaction transaction = db.BeginTransaction()){
                    
                    int restored = 0;
                    foreach(string[] table in ChosenTables(apps, elements, resources, users, templates)){
                        
                        log.Invoke(new StatusMessage(string.Format(I18nUtils.GetString("UIStrings", "RestoringName"), table[0]), StatusMessage.StatusMessageType.Info));
                        int keys = int.Parse(table[2]);
                        
                        using(Command cmdUpdate = db.CreateCommand(transaction))
                        using(Command cmdInsert = db.CreateCommand(transaction)){
                            
                            List<string> set = new List<string>(), where = new List<string>(), columns = new List<string>();
                            for(int i = 3; i < table.Length; i++){
                                (i - 3 < keys ? where : set).Add(table[i] + " = @" + table[i]);
                                columns.Add(table[i]);
                                cmdUpdate.AddParameterWithValue("@" + table[i], "");
                                cmdInsert.AddParameterWithValue("@" + table[i], "");
                            }
                            cmdUpdate.CommandText = "UPDATE " + db.TablePrefix + table[0] + " SET " + string.Join(", ", set) + " WHERE " + string.Join(" AND ", where);
                            cmdInsert.CommandText = "INSERT INTO " + db.TablePrefix + table[0] + " (" + string.Join(", ", columns) + ") VALUES (@" + string.Join(", @", columns) + ")";
                            
                            foreach(XmlElement row in document.SelectNodes("/renrenor/" + table[0] + "/" + table[1])){
                                foreach(string column in columns){
                                    XmlElement value = row[column];
                                    object parameter = value == null ? (object)DBNull.Value : value.InnerText;
                                    cmdUpdate.Parameters["@" + column].Value = parameter;
                                    cmdInsert.Parameters["@" + column].Value = parameter;
                                }
                                // A row that fails is logged and the rest are still restored.
                                try {
                                    if(cmdUpdate.ExecuteNonQuery() == 0) cmdInsert.ExecuteNonQuery();
                                    restored++;
                                } catch(Exception exc){
                                    log.Invoke(new StatusMessage(exc.Message, StatusMessage.StatusMessageType.Error));
                                }
                            }
                        }
                    }
                    
                    log.Invoke(new StatusMessage(string.Format(I18nUtils.GetString("UIStrings", "RestoredSummary"), restored), StatusMessage.StatusMessageType.Ok));
                    transaction.Commit();
                }
                
            } catch(Exception ex){
                log.Invoke(new StatusMessage(ex.Message, StatusMessage.StatusMessageType.Error));
                
            } finally {
                if(db != null && db.Connected) try { db.CloseConnection(); } catch {}
            }
        }
    }
}
