/*
 * Tests the properties, resx and XML backup importers against a fresh SQLite database, checking
 * each outcome by querying the rn_ tables directly through Sql. Every test starts with
 * SampleDatabase, which configures the data layer for a new database file, so the importers and
 * Sql work on that same file. Importers report through log.Add into the shared log, and
 * AssertNoErrors fails the test on any Error message. The backup test dumps every table, writes a
 * backup, recreates an empty database, imports the backup and expects an identical dump.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using RenreNor.Core;
using RenreNor.DAL;
using RenreNor.DAL.Import;
using Xunit;

namespace RenreNor.Tests
{
    public class ImporterTests
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so every test starts with an empty log.
        /// </summary>
        private readonly List<StatusMessage> log = new List<StatusMessage>();

        /// <summary>
        /// Runs SQL on the configured database (tables prefixed "rn_") and returns its rows as
        /// "a|b|c", NULL as "NULL".
        /// </summary>
        internal static List<string> Sql(string sql)
        {
            Database db = new Database();
            // The connection is opened before the try, and the finally closes it even when the
            // query or reader throws.
            db.OpenConnection();
            try
            {
                using (Command cmd = db.CreateCommand())
                {
                    cmd.CommandText = sql;
                    List<string> rows = new List<string>();
                    using (var reader = cmd.ExecuteReader())
                        while (reader.Read())
                            rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => reader.IsDBNull(i) ? "NULL" : reader[i].ToString())));
                    return rows;
                }
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// A fresh SQLite database holding the program's sample application HJ1556 (en-US,
        /// de-DE, zh-TW; bundles L49181 "bundle1" and L49271 "bundle2").
        /// </summary>
        internal static RBApplication SampleDatabase()
        {
            // This must run first, because AddDummyData and GetApplication act on whatever
            // database the data layer is configured for.
            TestDatabase.Create(DatabaseType.SQLite);
            RenreNorDAL.AddDummyData();
            return RenreNorDAL.GetApplication("HJ1556", false);
        }

        internal static void AssertNoErrors(List<StatusMessage> log)
        {
            // Only Error messages fail the test, and their texts are what the failure shows; other
            // message types are allowed.
            Assert.Empty(log.Where(m => m.MessageType == StatusMessage.StatusMessageType.Error).Select(m => m.Message));
        }

        [Fact]
        public void PropertiesImportReadsCommentsEscapesAndContinuationsByLocale()
        {
            RBApplication app = SampleDatabase();
            var files = new Dictionary<string, string>
            {
                { "bundle1.properties", "#Header\n\n# Shown on the button\nTranslateMe = Translate \\\n    me!\nother.key=Skipped\n" },
                { "lang/bundle1_fr_FR.properties", "! Pour le bouton\nTranslateMe: Traduis-moi \\u00e0 l'instant\\\\\n" },
            };

            // "Translate" is the key filter, so other.key is not imported; true lets fr-FR be
            // added to the application's languages.
            PropertiesResourceImporter.Import(log.Add, files, app, true, "Translate");

            AssertNoErrors(log);
            // The existing element of bundle "bundle1" keeps its resource.
            Assert.Equal(new[] { "en-US|Translate me!|Shown on the button", "fr-FR|Traduis-moi à l'instant\\|Pour le bouton" },
                Sql("SELECT language, translation, translatorcomment FROM rn_resources WHERE resourceid = 15000 ORDER BY language"));
            Assert.Empty(Sql("SELECT id FROM rn_elements WHERE elementname = 'other.key'"));
            // The new locale is appended after the existing three.
            Assert.Equal("en-US,de-DE,zh-TW,fr-FR", Sql("SELECT languages FROM rn_applications")[0]);
        }

        [Fact]
        public void ResxImportKeepsTypesAndCommentsAndSkipsNamesOutsideTheFilter()
        {
            RBApplication app = SampleDatabase();
            // "Strings.de-DE.resx" supplies de-DE and the plain file supplies en-US, both in
            // bundle "Strings". "$this.Icon" lacks ".Text" and the resheader is not a data entry,
            // so neither is imported; "&amp;" is decoded to "&".
            var files = new Dictionary<string, string>
            {
                { "Strings.resx", "<root><resheader name=\"resmimetype\"><value>text/microsoft-resx</value></resheader>" +
                    "<data name=\"Save.Text\" xml:space=\"preserve\"><value>Save &amp; close</value><comment>Button</comment></data>" +
                    "<data name=\"Width.Text\" type=\"System.Int32, mscorlib\"><value>80</value></data>" +
                    "<data name=\"$this.Icon\" mimetype=\"application/x-microsoft.net.object.bytearray.base64\"><value>AAAB</value></data></root>" },
                { "Strings.de-DE.resx", "<root><data name=\"Save.Text\"><value>Speichern &amp; schließen</value></data></root>" },
            };

            ResxResourceImporter.Import(log.Add, files, app, false, true, ".Text");

            AssertNoErrors(log);
            // NULL shows where an entry gave no type or comment; Width.Text keeps its declared
            // type.
            Assert.Equal(new[] { "Save.Text|de-DE|NULL|Speichern & schließen|NULL", "Save.Text|en-US|NULL|Save & close|Button", "Width.Text|en-US|System.Int32, mscorlib|80|NULL" },
                Sql("SELECT e.elementname, r.language, r.datatype, r.translation, r.translatorcomment FROM rn_elements e JOIN rn_bundles b ON b.id = e.bundle " +
                    "JOIN rn_resources r ON r.resourceid = e.resourceid WHERE b.name = 'Strings' AND b.application = 'HJ1556' ORDER BY e.elementname, r.language"));
            // Without appendLanguages the application's languages stay as they were.
            Assert.Equal("en-US,de-DE,zh-TW", Sql("SELECT languages FROM rn_applications")[0]);
        }

        [Fact]
        public void XmlBackupRestoresEveryTableIntoAnEmptyDatabase()
        {
            SampleDatabase();
            // These rows add a CRLF, XML special characters and non-ASCII text, and put a row in
            // each otherwise empty table, so the round trip covers escaping and every table.
            Sql("UPDATE rn_resources SET translatorcomment = 'Line one\r\nline two' WHERE resourceid = 15000;" +
                "INSERT INTO rn_resources (resourceid, language, translation) VALUES (15000, 'de-DE', 'Übersetze <mich> & mehr');" +
                "INSERT INTO rn_resourcecomments (resourceid, comment) VALUES (15000, 'Keep it short');" +
                "INSERT INTO rn_templates (name, filename, filestart, line, fileend) VALUES ('INI', '{=Bundle}.ini', '[strings]', '{=Element}={=Translation}', '');" +
                "INSERT INTO rn_users (username, password, permissions) VALUES ('ann', 'x', 3)");
            string[] tables = { "applications", "bundles", "elements", "resources", "resourcecomments", "templates", "users" };
            // Ordering by the first two columns makes the dump independent of insertion order, so
            // the before and after lists compare row for row.
            Func<List<string>> dump = () => tables.SelectMany(t => Sql("SELECT * FROM rn_" + t + " ORDER BY 1, 2")).ToList();
            List<string> before = dump();
            var file = new FileInfo(Path.Combine(Path.GetTempPath(), "renrenor-tests", Guid.NewGuid().ToString("N") + ".xml"));

            ResourceGenerator.GenerateXML(log.Add, file, false, true, true, true, true, true);
            XmlDocument doc = new XmlDocument();
            doc.Load(file.FullName);
            // WinImport recognises a backup by this element.
            Assert.Contains("renrenor", doc.GetElementsByTagName("generator")[0].InnerText.ToLower());
            // The backup is read into memory before a new empty database replaces the configured
            // one.
            TestDatabase.Create(DatabaseType.SQLite);
            XmlBackupResourceImporter.Import(log.Add, doc, true, true, true, true, true, true);

            AssertNoErrors(log);
            // The full dumps, ids included, must match exactly.
            Assert.Equal(before, dump());
        }
    }
}
