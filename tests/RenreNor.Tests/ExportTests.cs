/*
 * Round-trip tests for the XML backup, Excel and .rbt exports. Each test adds a German translation
 * with markup and a translator comment, plus a resource comment, to the sample database and dumps
 * the rows as strings. It then exports, changes or deletes rows, imports the export back and
 * compares a new dump with the old one. Sql, SampleDatabase and AssertNoErrors come from
 * ImporterTests through the static using.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using RenreNor.Core;
using RenreNor.DAL;
using RenreNor.DAL.Import;
using Xunit;
using static RenreNor.Tests.ImporterTests;

namespace RenreNor.Tests
{
    public class ExportTests
    {
        private readonly List<StatusMessage> log = new List<StatusMessage>();
        /// <summary>
        /// The exports cover this one application in these two languages.
        /// </summary>
        private static readonly string[] Apps = { "HJ1556" };
        private static readonly string[] Languages = { "en-US", "de-DE" };
        // Empty and NULL comments count the same: the importers store an empty one as NULL.
        private const string ResourceRows = "SELECT resourceid, language, translation, NULLIF(translatorcomment, '') FROM rn_resources ORDER BY 1, 2";

        private static FileInfo TempFile(string extension)
        {
            // The Guid name gives each test its own file in the shared temp folder.
            return new FileInfo(Path.Combine(Path.GetTempPath(), "renrenor-tests", Guid.NewGuid().ToString("N") + extension));
        }

        /// <summary>
        /// The sample database with a German translation holding markup and a translator comment,
        /// and a resource comment.
        /// </summary>
        private static void TranslatedSample()
        {
            SampleDatabase();
            Sql("INSERT INTO rn_resources (resourceid, language, translation, translatorcomment) VALUES (15000, 'de-DE', 'Übersetze <b>mich</b> & mehr', 'Imperativ');" +
                "INSERT INTO rn_resourcecomments (resourceid, comment) VALUES (15000, 'Button text')");
        }

        [Fact]
        public void ZippedXmlBackupPutsChangedAndDeletedRowsBack()
        {
            TranslatedSample();
            // The dump covers resources, elements and applications, so the restore is checked on
            // all three tables.
            Func<List<string>> dump = () => Sql(ResourceRows).Concat(Sql("SELECT applicationid, bundle, elementname, resourceid FROM rn_elements ORDER BY 3"))
                .Concat(Sql("SELECT * FROM rn_applications")).ToList();
            List<string> before = dump();
            FileInfo file = TempFile(".zip");

            ResourceGenerator.GenerateXML(log.Add, file, true, true, true, true, true, false);
            // After the backup, every translation is changed, the WinTitle element is deleted and
            // the application is renamed. The import must undo all three.
            Sql("UPDATE rn_resources SET translation = 'changed'; DELETE FROM rn_elements WHERE elementname = 'WinTitle'; UPDATE rn_applications SET displayname = 'Renamed'");
            XmlDocument doc = new XmlDocument();
            using (var zip = new ZipInputStream(file.OpenRead()))
            {
                // The zip holds one entry, named like the zip but with .xml.
                Assert.Equal(Path.ChangeExtension(file.Name, ".xml"), zip.GetNextEntry().Name);
                doc.Load(zip);
            }
            XmlBackupResourceImporter.Import(log.Add, doc, false, true, true, true, false, true);

            AssertNoErrors(log);
            Assert.Equal(before, dump());
        }

        [Fact]
        public void ExcelExportIsReadBackWithCommentsAndMarkup()
        {
            TranslatedSample();
            Func<List<string>> dump = () => Sql(ResourceRows).Concat(Sql("SELECT * FROM rn_resourcecomments")).ToList();
            List<string> before = dump();
            FileInfo file = TempFile(".xml");

            // Every bundle id in rn_bundles is passed, so the whole application is exported.
            ResourceGenerator.ExportToExcel(log.Add, Apps, Languages, Sql("SELECT id FROM rn_bundles").ToArray(), false, file);
            // All translations and comments are removed, so the dump can only match if the
            // spreadsheet carries every one of them back.
            Sql("DELETE FROM rn_resources; DELETE FROM rn_resourcecomments");
            XmlSpreadsheetResourceImporter.Import(log.Add, File.ReadAllText(file.FullName));

            AssertNoErrors(log);
            Assert.Equal(before, dump());
        }

        [Fact]
        public void RbtExportCarriesOfflineTranslationsBack()
        {
            TranslatedSample();
            List<string> before = Sql(ResourceRows);
            FileInfo file = TempFile(".rbt");

            ResourceGenerator.ExportToRBT(log.Add, Apps, Languages, Sql("SELECT id FROM rn_bundles").ToArray(), file);
            // Every resource has a row per language, an untranslated one with an empty text.
            using (var conn = new SQLiteConnection(Database.GetSQLiteConnectionString(file.FullName)))
            using (var cmd = conn.CreateCommand())
            {
                conn.Open();
                // Exactly one row must match: the empty German row written for 15003, which stands
                // for a translation made offline.
                cmd.CommandText = "UPDATE resources SET translation = 'Schließen', translatorcomment = 'offline' WHERE resourceid = 15003 AND language = 'de-DE' AND translation = ''";
                Assert.Equal(1, cmd.ExecuteNonQuery());
            }
            // Changing every database text means the import must also restore the texts that were
            // exported unchanged.
            Sql("UPDATE rn_resources SET translation = 'changed'");
            RbtResourceImporter.Import(log.Add, file.FullName, Languages.ToDictionary(l => l, l => CultureInfo.GetCultureInfo(l)));

            AssertNoErrors(log);
            // The expected rows are the old ones plus the offline translation. Both sides are
            // sorted ordinally because the appended row would otherwise sit out of place.
            Assert.Equal(before.Append("15003|de-DE|Schließen|offline").OrderBy(row => row, StringComparer.Ordinal), Sql(ResourceRows).OrderBy(row => row, StringComparer.Ordinal));
        }
    }
}
