using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;

using RenreNor.Core;
using RenreNor.DAL.Import;

namespace RenreNor.DAL
{
    /// <summary>
    /// Writes what the database holds to files: resource files for the programs being translated,
    /// the exports and the completion summaries. Reads through RenreNorDAL.
    /// </summary>
    public static class ResourceGenerator
    {
        #region Exports

        private const string SpreadsheetNamespace = "urn:schemas-microsoft-com:office:spreadsheet";

        /// <summary>
        /// Writes the chosen components as an XML backup that XmlBackupResourceImporter restores
        /// (its summary describes the format), optionally as the only entry of a .zip file.
        /// </summary>
        public static void GenerateXML(StatusMessage.StatusChangedEventHandler log, FileInfo file, bool zip, bool apps, bool elements, bool resources, bool templates, bool users)
        {
            Database db = new Database();
            int rows = 0;
            try
            {
                db.OpenConnection();
                using (Command cmd = db.CreateCommand())
                using (Stream output = CreateExportStream(file, zip, ".xml"))
                using (XmlWriter writer = CreateExportWriter(output))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("renrenor");
                    writer.WriteElementString("generator", "RenreNor " + Constants.GetVersion());
                    foreach (string[] table in XmlBackupResourceImporter.ChosenTables(apps, elements, resources, users, templates))
                    {
                        log(new StatusMessage(string.Format(I18nUtils.GetString("UIStrings", "ExportingName"), table[0]), StatusMessage.StatusMessageType.Info));
                        writer.WriteStartElement(table[0]);
                        cmd.CommandText = "SELECT " + string.Join(", ", table, 3, table.Length - 3) + " FROM " + db.TablePrefix + table[0];
                        using (DbDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                writer.WriteStartElement(table[1]);
                                for (int i = 3; i < table.Length; i++)
                                {
                                    if (!reader.IsDBNull(i - 3))
                                        writer.WriteElementString(table[i], reader[i - 3].ToString());
                                }
                                writer.WriteEndElement();
                                rows++;
                            }
                        }
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
            }
            finally
            {
                if (db.Connected)
                    db.CloseConnection();
            }
            log(new StatusMessage(string.Format(I18nUtils.GetString("UIStrings", "ExportedNumRows"), rows, file.FullName), StatusMessage.StatusMessageType.Success));
        }

        /// <summary>
        /// Writes an Excel XML (SpreadsheetML 2003) workbook of one worksheet, as
        /// XmlSpreadsheetResourceImporter reads it: a header row with the language codes from
        /// column 2, then one row per resource of the chosen applications and bundles with the
        /// names of its elements in column 0, its ID in column 1 (its comment as that cell's
        /// comment) and its translations (translator comments as cell comments).
        /// </summary>
        public static void ExportToExcel(StatusMessage.StatusChangedEventHandler log, string[] appIds, string[] languages, string[] bundleIds, bool zip, FileInfo file)
        {
            log(new StatusMessage(string.Format(I18nUtils.GetString("UIStrings", "ExportingName"), file.Name), StatusMessage.StatusMessageType.Info));
            SortedDictionary<int, ExportedResource> resources = ReadExportedResources(appIds, languages, bundleIds);
            using (Stream output = CreateExportStream(file, zip, ".xml"))
            using (XmlWriter writer = CreateExportWriter(output))
            {
                writer.WriteStartDocument();
                writer.WriteProcessingInstruction("mso-application", "progid=\"Excel.Sheet\"");
                writer.WriteStartElement(string.Empty, "Workbook", SpreadsheetNamespace);
                writer.WriteAttributeString("xmlns", "ss", null, SpreadsheetNamespace);
                writer.WriteStartElement(string.Empty, "Worksheet", SpreadsheetNamespace);
                writer.WriteAttributeString("ss", "Name", SpreadsheetNamespace, "Resources");
                writer.WriteStartElement(string.Empty, "Table", SpreadsheetNamespace);

                writer.WriteStartElement(string.Empty, "Row", SpreadsheetNamespace);
                WriteExcelCell(writer, "String", I18nUtils.GetString("UIStrings", "Elements"), null);
                WriteExcelCell(writer, "String", I18nUtils.GetString("UIStrings", "ResourceID"), null);
                foreach (string language in languages)
                    WriteExcelCell(writer, "String", language, null);
                writer.WriteEndElement();

                foreach (KeyValuePair<int, ExportedResource> resource in resources)
                {
                    writer.WriteStartElement(string.Empty, "Row", SpreadsheetNamespace);
                    WriteExcelCell(writer, "String", string.Join(", ", resource.Value.Elements), null);
                    WriteExcelCell(writer, "Number", resource.Key.ToString(), resource.Value.Comment);
                    foreach (string language in languages)
                    {
                        string[] translation;
                        resource.Value.Translations.TryGetValue(language, out translation);
                        WriteExcelCell(writer, "String", translation == null ? null : translation[0], translation == null ? null : translation[1]);
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            log(new StatusMessage(string.Format(I18nUtils.GetString("UIStrings", "ExportedNumRows"), resources.Count, file.FullName), StatusMessage.StatusMessageType.Success));
        }

        /// <summary>
        /// Writes a translation database for offline editing: a new SQLite file with an unprefixed
        /// resources table, read back by RbtResourceImporter. Every resource of the chosen
        /// applications and bundles has a row per chosen language; a missing translation is an
        /// empty text, which the importer leaves alone unless it was translated in between.
        /// </summary>
        public static void ExportToRBT(StatusMessage.StatusChangedEventHandler log, string[] appIds, string[] languages, string[] bundleIds, FileInfo file)
        {
            log(new StatusMessage(string.Format(I18nUtils.GetString("UIStrings", "ExportingName"), file.Name), StatusMessage.StatusMessageType.Info));
            SortedDictionary<int, ExportedResource> resources = ReadExportedResources(appIds, languages, bundleIds);
            if (file.Exists)
                file.Delete();
            SQLiteConnection.CreateFile(file.FullName);
            using (SQLiteConnection conn = new SQLiteConnection(Database.GetSQLiteConnectionString(file.FullName)))
            {
                conn.Open();
                using (SQLiteTransaction trans = conn.BeginTransaction())
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    cmd.Transaction = trans;
                    cmd.CommandText = "CREATE TABLE resources (resourceid int NOT NULL, language text NOT NULL, translation text NOT NULL, translatorcomment text, PRIMARY KEY (resourceid, language))";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "INSERT INTO resources (resourceid, language, translation, translatorcomment) VALUES (@rID, @lang, @trans, @comment)";
                    cmd.Parameters.AddWithValue("@rID", 0);
                    cmd.Parameters.AddWithValue("@lang", "");
                    cmd.Parameters.AddWithValue("@trans", "");
                    cmd.Parameters.AddWithValue("@comment", "");
                    foreach (KeyValuePair<int, ExportedResource> resource in resources)
                    {
                        foreach (string language in languages)
                        {
                            string[] translation;
                            resource.Value.Translations.TryGetValue(language, out translation);
                            cmd.Parameters["@rID"].Value = resource.Key;
                            cmd.Parameters["@lang"].Value = language;
                            cmd.Parameters["@trans"].Value = translation == null ? string.Empty : translation[0];
                            cmd.Parameters["@comment"].Value = translation == null || translation[1] == null ? (object)DBNull.Value : translation[1];
                            cmd.ExecuteNonQuery();
                        }
                    }
                    trans.Commit();
                }
            }
            log(new StatusMessage(string.Format(I18nUtils.GetString("UIStrings", "ExportedNumRows"), resources.Count * languages.Length, file.FullName), StatusMessage.StatusMessageType.Success));
        }

        /// <summary>
        /// One resource as the Excel and .rbt exports write it.
        /// </summary>
        private class ExportedResource
        {
            public List<string> Elements = new List<string>();
            public string Comment;
            /// <summary>Language code, then the translation and the translator comment.</summary>
            public Dictionary<string, string[]> Translations = new Dictionary<string, string[]>();
        }

        /// <summary>
        /// Reads the resources used by the elements of the chosen applications and bundles, with
        /// their translations into the chosen languages, by resource ID.
        /// </summary>
        private static SortedDictionary<int, ExportedResource> ReadExportedResources(string[] appIds, string[] languages, string[] bundleIds)
        {
            SortedDictionary<int, ExportedResource> resources = new SortedDictionary<int, ExportedResource>();
            Database db = new Database();
            try
            {
                db.OpenConnection();
                using (Command cmd = db.CreateCommand())
                {
                    string elementsSql = string.Format("FROM {0}elements WHERE resourceid IS NOT NULL AND applicationid IN ({1}) AND bundle IN ({2})",
                        db.TablePrefix, AddExportParameters(cmd, "@app", appIds), AddExportParameters(cmd, "@bundle", bundleIds));

                    cmd.CommandText = "SELECT resourceid, elementname " + elementsSql + " ORDER BY elementname";
                    using (DbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int id = Convert.ToInt32(reader[0]);
                            if (!resources.ContainsKey(id))
                                resources.Add(id, new ExportedResource());
                            resources[id].Elements.Add(reader[1].ToString());
                        }
                    }

                    cmd.CommandText = string.Format("SELECT r.resourceid, r.language, r.translation, r.translatorcomment, c.comment FROM {0}resources AS r LEFT JOIN {0}resourcecomments AS c ON c.resourceid = r.resourceid WHERE r.resourceid IN (SELECT resourceid {1}) AND r.language IN ({2})",
                        db.TablePrefix, elementsSql, AddExportParameters(cmd, "@lang", languages));
                    using (DbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            ExportedResource resource = resources[Convert.ToInt32(reader[0])];
                            resource.Translations[reader[1].ToString()] = new string[] { reader[2].ToString(), reader.IsDBNull(3) ? null : reader[3].ToString() };
                            resource.Comment = reader.IsDBNull(4) ? null : reader[4].ToString();
                        }
                    }
                }
            }
            finally
            {
                if (db.Connected)
                    db.CloseConnection();
            }
            return resources;
        }

        /// <summary>
        /// Adds one parameter per value and returns their names for an IN list, e.g. "@app0, @app1".
        /// </summary>
        private static string AddExportParameters(Command cmd, string prefix, string[] values)
        {
            List<string> names = new List<string>();
            for (int i = 0; i < values.Length; i++)
            {
                names.Add(prefix + i);
                cmd.AddParameterWithValue(prefix + i, values[i]);
            }
            return string.Join(", ", names);
        }

        /// <summary>
        /// Creates the export file, or a .zip file holding one entry named after it with the given
        /// extension; disposing the stream finishes the .zip file.
        /// </summary>
        private static Stream CreateExportStream(FileInfo file, bool zip, string extension)
        {
            Stream output = file.Create();
            if (!zip)
                return output;
            ZipOutputStream zipStream = new ZipOutputStream(output);
            zipStream.PutNextEntry(new ZipEntry(Path.ChangeExtension(file.Name, extension)));
            return zipStream;
        }

        /// <summary>
        /// An indented UTF-8 writer that writes carriage returns as character references, so
        /// texts keep their line ends when read back.
        /// </summary>
        private static XmlWriter CreateExportWriter(Stream output)
        {
            return XmlWriter.Create(output, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false), NewLineHandling = NewLineHandling.Entitize });
        }

        /// <summary>
        /// Writes one cell; a null value gives an empty cell. '<' and '>' are written as the
        /// entities XmlSpreadsheetResourceImporter decodes after it strips formatting tags, so
        /// markup in a translation survives the round trip.
        /// </summary>
        private static void WriteExcelCell(XmlWriter writer, string type, string value, string comment)
        {
            writer.WriteStartElement(string.Empty, "Cell", SpreadsheetNamespace);
            if (value != null)
            {
                writer.WriteStartElement(string.Empty, "Data", SpreadsheetNamespace);
                writer.WriteAttributeString("ss", "Type", SpreadsheetNamespace, type);
                writer.WriteString(value.Replace("<", "&lt;").Replace(">", "&gt;"));
                writer.WriteEndElement();
            }
            if (!string.IsNullOrEmpty(comment))
            {
                writer.WriteStartElement(string.Empty, "Comment", SpreadsheetNamespace);
                writer.WriteStartElement(string.Empty, "Data", SpreadsheetNamespace);
                writer.WriteString(comment.Replace("<", "&lt;").Replace(">", "&gt;"));
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        #endregion
    }
}
