/*
 * Each test builds the sample database for one database type, hands an importer text or a file it
 * has just written, then reads the result back through RenreNorDAL and compares it with fixed
 * values. Every importer reports through log.Add, and AssertNoErrors checks the log only after the
 * import has run. The theories run once on SQLite and once on MySQL, so the same importer code
 * must give the same rows on both back ends.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using RenreNor.Core;
using RenreNor.DAL;
using RenreNor.DAL.Import;
using Xunit;

namespace RenreNor.Tests
{
    /// <summary>
    /// The .po, .rbt and Excel XML importers, fed files the tests write, into the sample database.
    /// </summary>
    public class ExistingImporterTests
    {
        /// <summary>
        /// Collects every StatusMessage the importers send. xUnit builds a new instance for each
        /// test, so the log starts empty every time.
        /// </summary>
        private readonly List<StatusMessage> log = new List<StatusMessage>();

        /// <summary>
        /// Recreates the database, adds the dummy data and loads application HJ1556. The tests
        /// below rely on its resources 15002, 15003 and 15005 and on its languages en-US, de-DE and
        /// zh-TW.
        /// </summary>
        private RBApplication Sample(DatabaseType type)
        {
            TestDatabase.Create(type);
            RenreNorDAL.AddDummyData();
            return RenreNorDAL.GetApplication("HJ1556", true);
        }

        private void AssertNoErrors()
        {
            // Only Error messages fail the test; warnings and other message types are let through.
            Assert.DoesNotContain(log, m => m.MessageType == StatusMessage.StatusMessageType.Error);
        }

        private static string Text(RBResource resource, string language)
        {
            // The resource must already hold a translation for the language, because the indexer
            // is used without a check.
            return resource.Translations[language].Translation;
        }

        [Theory]
        [InlineData(DatabaseType.SQLite)]
        [InlineData(DatabaseType.MySQL)]
        public void ImportsAPoFileAndAddsItsLanguageToTheApplication(DatabaseType type)
        {
            RBApplication sample = Sample(type);
            // The file is named by its culture, and that name decides the language that is added.
            // The file holds a header entry, an entry with an extracted comment, a reference and a
            // flag, a translated "Close" with a translator comment and two references, and a
            // second "Close" set apart by msgctxt.
            Dictionary<string, string> files = new Dictionary<string, string>
            {
                { "fr-FR.po", "msgid \"\"\nmsgstr \"\"\n\"Language: fr\\n\"\n\n"
                    + "#. shown on the button\n#: src/main.c:42\n#, c-format\nmsgid \"Open %s\"\nmsgstr \"Ouvrir %s\"\n\n"
                    + "# a translator note\n#: src/main.c:7 lib/close.c\nmsgid \"Close\"\nmsgstr \"Fermer\"\n\n"
                    + "msgctxt \"menu\"\nmsgid \"Close\"\nmsgstr \"Quitter\"\n" }
            };

            PoResourceImporter.Import(log.Add, files, sample, true);

            AssertNoErrors();
            RBApplication application = RenreNorDAL.GetApplication(sample.ID, true);
            Assert.Equal(new[] { "en-US", "de-DE", "zh-TW", "fr-FR" }, application.Languages);
            // The sample's own bundles have names that start with "bundle", so the one other
            // bundle is the one the importer created.
            string bundle = application.Bundles.Single(b => !b.Value.StartsWith("bundle")).Key;
            DataTable grid = RenreNorDAL.GetResources(sample.ID, new[] { bundle }, new[] { "en-US", "fr-FR" });
            // Four rows: the three messages plus the header entry, which is also stored as an
            // element.
            Assert.Equal(4, grid.Rows.Count);
            DataRow open = grid.Select("[en-US] = 'Open %s'").Single();
            Assert.Equal("Ouvrir %s", open["fr-FR"]);
            // The element name is built from the file of the last reference ("src/main.c:42" gives
            // "main.c"), then the msgid with its spaces removed, then a suffix after the dash.
            Assert.StartsWith("main.c-Open%s-", open["elementname"].ToString());
            // References and flags come back from the element comment when it is parsed as
            // POMetaData.
            POMetaData meta = POMetaData.FromCommentsField(open["elementcomment"].ToString());
            Assert.Equal(new[] { "src/main.c:42" }, meta.References);
            Assert.Equal(new[] { "c-format" }, meta.Flags);
            DataRow close = grid.Select("[en-US] = 'Close' AND [fr-FR] = 'Fermer'").Single();
            // With two references, "lib/close.c" is the last one, so it names the element.
            Assert.StartsWith("close.c-Close-", close["elementname"].ToString());
            // A msgctxt takes the place of the reference file in the name, which keeps the two
            // "Close" entries apart.
            Assert.StartsWith("menu-Close-", grid.Select("[fr-FR] = 'Quitter'").Single()["elementname"].ToString());
            // The "#" translator comment is stored on the fr-FR translation rather than on the
            // element. Trim allows for surrounding whitespace.
            Assert.Equal("a translator note", RenreNorDAL.GetTranslatorComments(Convert.ToInt32(close["resourceid"]), new[] { "fr-FR" })["fr-FR"].Trim());
        }

        [Theory]
        [InlineData(DatabaseType.SQLite)]
        [InlineData(DatabaseType.MySQL)]
        public void KeepsEachPoCommentOnItsLanguageAndSkipsUntranslatedPlurals(DatabaseType type)
        {
            RBApplication sample = Sample(type);
            // Both files sit in the folder "beans". The German file leaves plural form 1 empty and
            // is the only file with a translator comment.
            Dictionary<string, string> files = new Dictionary<string, string>
            {
                { "beans/fr-FR.po", "msgid \"Bean\"\nmsgid_plural \"Beans\"\nmsgstr[0] \"Grain\"\nmsgstr[1] \"Grains\"\n" },
                { "beans/de-DE.po", "# Checked by the translator\nmsgid \"Bean\"\nmsgid_plural \"Beans\"\nmsgstr[0] \"Bohne\"\nmsgstr[1] \"\"\n" }
            };

            PoResourceImporter.Import(log.Add, files, sample, false);

            AssertNoErrors();
            // The singular and plural elements both match 'Bean-%'. The rows are ordered by
            // element name and then by language, so the singular element's rows come first.
            string beans = "SELECT r.language, r.translation, r.translatorcomment FROM rn_elements e JOIN rn_resources r ON e.resourceid = r.resourceid"
                + " WHERE e.elementname LIKE 'Bean-%' ORDER BY e.elementname, r.language";
            // The msgids become the en-US texts. The empty German plural produces no de-DE row,
            // and the translator comment appears only on the German rows.
            Assert.Equal(new[] { "de-DE|Bohne|Checked by the translator", "en-US|Bean|NULL", "fr-FR|Grain|NULL", "en-US|Beans|NULL", "fr-FR|Grains|NULL" }, ImporterTests.Sql(beans).Select(r => r.Trim()));

            // Importing again keeps the plural element on its resource and updates its texts.
            files["beans/de-DE.po"] = files["beans/de-DE.po"].Replace("msgstr[1] \"\"", "msgstr[1] \"Bohnen\"");
            // Nothing else in the files changes, so a second import must update the existing
            // elements rather than add new ones.
            PoResourceImporter.Import(log.Add, files, sample, false);

            AssertNoErrors();
            // One new row appears: the German plural on the existing plural element, carrying the
            // German file's comment.
            Assert.Equal(new[] { "de-DE|Bohne|Checked by the translator", "en-US|Bean|NULL", "fr-FR|Grain|NULL", "de-DE|Bohnen|Checked by the translator", "en-US|Beans|NULL", "fr-FR|Grains|NULL" },
                ImporterTests.Sql(beans).Select(r => r.Trim()));
        }

        [Theory]
        [InlineData(DatabaseType.SQLite)]
        [InlineData(DatabaseType.MySQL)]
        public void ImportsTheSelectedLanguagesOfATranslationDatabase(DatabaseType type)
        {
            Sample(type);
            // Gives 15002 a German text so the test can see it being overwritten by the empty row
            // in the file.
            RenreNorDAL.SaveResource(new RBResource(15002, string.Empty) { Translations = { { "de-DE", new RBTranslation("de-DE", "Beispiel", string.Empty) } } });
            // The Guid name keeps test runs from writing to the same file.
            string file = Path.Combine(Path.GetTempPath(), "renrenor-tests", Guid.NewGuid().ToString("N") + ".rbt");
            SQLiteConnection.CreateFile(file);
            using (SQLiteConnection connection = new SQLiteConnection(Database.GetSQLiteConnectionString(file)))
            {
                connection.Open();
                SQLiteCommand command = connection.CreateCommand();
                // The fr-FR row is for a language the import does not select, and the 15002 row
                // has an empty translation.
                command.CommandText = "CREATE TABLE resources (resourceid int, language text, translation text, translatorcomment text);"
                    + "INSERT INTO resources VALUES (15003, 'de-DE', 'Schließen', 'formal'), (15002, 'de-DE', '', ''), (15003, 'fr-FR', 'Fermer', '')";
                command.ExecuteNonQuery();
            }

            // Only de-DE is passed, so the French "Fermer" must not be stored.
            RbtResourceImporter.Import(log.Add, file, new Dictionary<string, CultureInfo> { { "de-DE", new CultureInfo("de-DE") } });

            AssertNoErrors();
            RBResource close = RenreNorDAL.GetResource(15003, new[] { "de-DE", "fr-FR" });
            Assert.Equal("Schließen", Text(close, "de-DE"));
            Assert.Equal("formal", close.Translations["de-DE"].Comment);
            Assert.Equal(string.Empty, Text(close, "fr-FR"));
            // The empty German text in the file replaced "Beispiel", so an empty translation still
            // overwrites an existing one.
            Assert.Equal(string.Empty, Text(RenreNorDAL.GetResource(15002, new[] { "de-DE" }), "de-DE"));
        }

        [Theory]
        [InlineData(DatabaseType.SQLite)]
        [InlineData(DatabaseType.MySQL)]
        public void ImportsAnExcelXmlSpreadsheet(DatabaseType type)
        {
            Sample(type);
            // The first row maps each column to Element, ID or a language code. Row two picks
            // 15003 by its ID, and its ss:Index skips the en-US column. Row three has neither an
            // element nor an ID and starts at the en-US column.
            string workbook = @"<?xml version=""1.0""?>
<Workbook xmlns=""urn:schemas-microsoft-com:office:spreadsheet"" xmlns:ss=""urn:schemas-microsoft-com:office:spreadsheet"">
 <Worksheet ss:Name=""bundle1""><Table>
  <Row><Cell><Data ss:Type=""String"">Element</Data></Cell><Cell><Data ss:Type=""String"">ID</Data></Cell>
   <Cell><Data ss:Type=""String"">en-US</Data></Cell><Cell><Data ss:Type=""String"">de-DE</Data></Cell></Row>
  <Row><Cell><Data ss:Type=""String"">CloseButtonText</Data></Cell>
   <Cell><Data ss:Type=""Number"">15003</Data><Comment><ss:Data>the close button</ss:Data></Comment></Cell>
   <Cell ss:Index=""4""><Data ss:Type=""String"">&lt;b&gt;Schließen&lt;/b&gt;</Data><Comment><ss:Data>imperative</ss:Data></Comment></Cell></Row>
  <Row><Cell ss:Index=""3""><Data ss:Type=""String"">New text</Data></Cell><Cell><Data ss:Type=""String"">Neuer Text</Data></Cell></Row>
 </Table></Worksheet>
</Workbook>";

            XmlSpreadsheetResourceImporter.Import(log.Add, workbook);

            AssertNoErrors();
            RBResource close = RenreNorDAL.GetResource(15003, new[] { "en-US", "de-DE" });
            // The en-US cell was skipped, so the sample's English text stays as it was.
            Assert.Equal("Close", Text(close, "en-US"));
            Assert.Equal("Schließen", Text(close, "de-DE"));
            Assert.Equal("imperative", close.Translations["de-DE"].Comment);
            // A comment on the ID cell becomes the resource comment, while one on a language cell
            // goes to that translation.
            Assert.Equal("the close button", close.Comment);
            // The row without an ID is expected to land on resource 15005.
            Assert.Equal("Neuer Text", Text(RenreNorDAL.GetResource(15005, new[] { "de-DE" }), "de-DE"));
        }
    }
}
