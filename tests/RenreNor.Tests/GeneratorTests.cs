/*
 * Each test starts from the fixture the constructor builds: a fresh SQLite database with one
 * application, two bundles and three elements. The test writes one ResourceGenerator output into
 * its own temp folder and checks the files. For the properties, resx and .po formats it also
 * imports the files into a second fresh database and looks for the same texts. ReadBack and the
 * .po test recreate the database, so the fixture's application exists only until then. French has
 * 2 of 3 elements, which is the 67 that the threshold and summary tests check.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ICSharpCode.SharpZipLib.Zip;
using RenreNor.Core;
using RenreNor.DAL;
using RenreNor.DAL.Import;
using Xunit;

namespace RenreNor.Tests
{
    /// <summary>
    /// ResourceGenerator on an application with the bundles JavaScript (greeting, with .po
    /// comments, and farewell, not in French) and XUL (title, with non-ASCII French), in en-GB
    /// (the default) and fr-FR: French has 2 of 3 elements translated.
    /// </summary>
    public class GeneratorTests
    {
        /// <summary>
        /// The order is default language first. The generators, NewApplication and GetResources all
        /// take this array.
        /// </summary>
        private static readonly string[] Languages = { "en-GB", "fr-FR" };
        /// <summary>
        /// Built once, so the .po test can compare the element comment that comes back with the one
        /// stored.
        /// </summary>
        private static readonly string GreetingComment = Comment();

        private readonly RBApplication app;
        private readonly string[] bundleIds;
        /// <summary>
        /// A new Guid folder for each test, since xUnit builds a new instance per test.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "renrenor-tests", Guid.NewGuid().ToString("N"));

        public GeneratorTests()
        {
            TestDatabase.Create(DatabaseType.SQLite);
            this.app = NewApplication("Coffee Shop, Ltd");
            // AddBundle returns the new bundle's id, which the generators take in bundleIds.
            string js = RenreNorDAL.AddBundle(new RBBundle(this.app.ID, null, "JavaScript"));
            string xul = RenreNorDAL.AddBundle(new RBBundle(this.app.ID, null, "XUL"));
            AddElement(js, "greeting", GreetingComment, "Hello", "Bonjour");
            // A null French text adds no fr-FR translation at all, which leaves the gap the tests
            // look for.
            AddElement(js, "farewell", "", "Goodbye", null);
            AddElement(xul, "title", "", "Coffee & tea", "Café & thé");
            this.bundleIds = new[] { js, xul };
        }

        private static string Comment()
        {
            POMetaData meta = new POMetaData();
            meta.References.Add("main.js:3");
            meta.Flags.Add("javascript-format");
            // Serialises the reference and flag into the text stored as the element comment.
            return meta.ToCommentsField();
        }

        private static RBApplication NewApplication(string name)
        {
            // "shop" is the name passed to the generators and shown in the summary, while the
            // display name, with its comma, is what the CSV must quote.
            RBApplication application = new RBApplication(name) { ApplicationName = "shop", DefaultLanguage = "en-GB" };
            application.Languages.AddRange(Languages);
            RenreNorDAL.AddApplication(application);
            return application;
        }

        private void AddElement(string bundleId, string name, string comment, string english, string french)
        {
            // -1 marks a new element. It is saved under the given bundle and attached to the
            // fixture application.
            RBElement element = new RBElement(-1, name, bundleId, null, comment) { Application = this.app };
            element.Resource.Translations.Add("en-GB", new RBTranslation("en-GB", english, ""));
            if (french != null)
            {
                element.Resource.Translations.Add("fr-FR", new RBTranslation("fr-FR", french, ""));
            }
            RenreNorDAL.SaveElement(element, -1, bundleId);
        }

        private string[] Lines(string path)
        {
            return File.ReadAllLines(Path.Combine(this.folder, path));
        }

        /// <summary>
        /// Imports the files of the output folder into a new database, as WinImport passes them
        /// (file name to text), and gives its rows by bundle and element.
        /// </summary>
        private static Dictionary<string, DataRow> ReadBack(string folder, Action<Dictionary<string, string>, RBApplication> import)
        {
            // The keys are bare file names without folders, so the importer must get the bundle
            // and language from the name alone.
            Dictionary<string, string> files = Directory.GetFiles(folder).ToDictionary(Path.GetFileName, File.ReadAllText);
            // A new database holds only the copy application, so the rows read come from the files
            // alone.
            TestDatabase.Create(DatabaseType.SQLite);
            RBApplication copy = NewApplication("Copy");
            import(files, copy);
            DataTable table = RenreNorDAL.GetResources(copy.ID, RenreNorDAL.GetBundles(copy.ID).Select(b => b.BundleID), Languages);
            // The keys look like "XUL/title". ToDictionary throws if a bundle and element pair
            // comes back twice.
            return table.Rows.Cast<DataRow>().ToDictionary(r => r["bundlename"] + "/" + r["elementname"]);
        }

        [Fact]
        public void JavaPropertiesAreReadBackByThePropertiesImporter()
        {
            // Threshold 0 keeps every language.
            ResourceGenerator.GenerateJava(new FileInfo(this.folder), false, "shop", this.app.ID, 0, this.bundleIds, Languages, "en-GB", false, true, true);

            // Lines are sorted by key, and the missing French farewell was written in English.
            Assert.Equal(new[] { "farewell=Goodbye", "greeting=Bonjour" }, Lines("JavaScript_fr_FR.properties"));
            Assert.Equal(new[] { "title=Caf\\u00e9 & th\\u00e9" }, Lines("XUL_fr_FR.properties"));
            // The file without a culture suffix repeats the default-language file.
            Assert.Equal(Lines("XUL_en_GB.properties"), Lines("XUL.properties"));
            var read = ReadBack(this.folder, (files, copy) => PropertiesResourceImporter.Import(m => { }, files, copy, false, null));
            Assert.Equal("Café & thé", read["XUL/title"]["fr-FR"]);
            Assert.Equal("Bonjour", read["JavaScript/greeting"]["fr-FR"]);
            // The gap was filled from the default language when written.
            Assert.Equal("Goodbye", read["JavaScript/farewell"]["fr-FR"]);
        }

        [Fact]
        public void FirefoxWritesALocaleFolderWithADtdForXulAndPropertiesForJavaScript()
        {
            // Each language gets its own folder. XUL is written as a DTD, where "&" becomes
            // "&amp;" and "é" stays literal, and JavaScript is written as properties.
            ResourceGenerator.GenerateFirefox(new FileInfo(this.folder), false, "shop", this.app.ID, 0, this.bundleIds, Languages, "en-GB", false, false);

            Assert.Equal(new[] { "<!ENTITY title \"Café &amp; thé\">" }, Lines("fr-FR/XUL.dtd"));
            Assert.Equal(new[] { "farewell=Goodbye", "greeting=Bonjour" }, Lines("fr-FR/JavaScript.properties"));
            Assert.True(File.Exists(Path.Combine(this.folder, "en-GB", "XUL.dtd")));
        }

        [Fact]
        public void ResxFilesAreReadBackByTheResxImporter()
        {
            ResourceGenerator.GenerateDotNet(new FileInfo(this.folder), false, "shop", this.app.ID, 0, this.bundleIds, Languages, "en-GB", false, true, false);

            XElement root = XDocument.Load(Path.Combine(this.folder, "JavaScript.fr-FR.resx")).Root;
            // Checks the standard resheader that marks the file as resx.
            Assert.Equal("text/microsoft-resx", root.Elements("resheader").First(h => (string)h.Attribute("name") == "resmimetype").Element("value").Value);
            Assert.True(File.Exists(Path.Combine(this.folder, "XUL.resx")));
            // The files are named like "JavaScript.fr-FR.resx" and "XUL.resx", and the importer
            // must map them to bundles and languages.
            var read = ReadBack(this.folder, (files, copy) => ResxResourceImporter.Import(m => { }, files, copy, false, true, null));
            Assert.Equal("Bonjour", read["JavaScript/greeting"]["fr-FR"]);
            Assert.Equal("Goodbye", read["JavaScript/farewell"]["fr-FR"]);
            Assert.Equal("Café & thé", read["XUL/title"]["fr-FR"]);
            Assert.Equal("Coffee & tea", read["XUL/title"]["en-GB"]);
        }

        [Fact]
        public void DotNetWpfWritesResourceDictionariesOfStrings()
        {
            // Compared with the resx test, only the last two flags differ, and this call writes
            // XAML instead.
            ResourceGenerator.GenerateDotNet(new FileInfo(this.folder), false, "shop", this.app.ID, 0, this.bundleIds, Languages, "en-GB", false, false, true);

            XElement root = XDocument.Load(Path.Combine(this.folder, "XUL.fr-FR.xaml")).Root;
            // Each entry is a String from the mscorlib clr-namespace, keyed by the XAML x:Key
            // attribute.
            XElement title = root.Elements(XName.Get("String", "clr-namespace:System;assembly=mscorlib")).Single();
            Assert.Equal("ResourceDictionary", root.Name.LocalName);
            Assert.Equal("title", (string)title.Attribute(XName.Get("Key", "http://schemas.microsoft.com/winfx/2006/xaml")));
            Assert.Equal("Café & thé", title.Value);
            // Unlike resx, no culture-less file is written.
            Assert.False(File.Exists(Path.Combine(this.folder, "XUL.xaml")));
        }

        [Fact]
        public void PoFilesAreReadBackByThePoImporter()
        {
            // A plural entry: its form 1 is the element named with "_1", as the importer names it.
            POMetaData plural = new POMetaData { UntranslatedPlural = "%d files" };
            AddElement(this.bundleIds[0], "files", plural.ToCommentsField(), "%d file", "%d fichier");
            AddElement(this.bundleIds[0], "files_1", "", "%d files", "%d fichiers");
            string zipPath = Path.Combine(this.folder, "po.zip");
            // The true flag writes a zip at zipPath instead of loose files.
            ResourceGenerator.GeneratePO(new FileInfo(zipPath), true, "shop", this.app.ID, 0, this.bundleIds, Languages, "en-GB", false);
            // Read as WinImport reads a zip: the importer takes the bundle from the entry's folder.
            Dictionary<string, string> files = new Dictionary<string, string>();
            using (ZipInputStream zip = new ZipInputStream(File.OpenRead(zipPath)))
            {
                // Reads entries until GetNextEntry returns null. The reader takes the current
                // entry's bytes only.
                for (ZipEntry entry; (entry = zip.GetNextEntry()) != null; )
                {
                    files.Add(entry.Name, new StreamReader(zip).ReadToEnd());
                }
            }
            // Four entries, one for each pair of the two bundles and two languages.
            Assert.Equal(4, files.Count);

            TestDatabase.Create(DatabaseType.SQLite);
            RBApplication copy = NewApplication("Copy");
            List<StatusMessage> errors = new List<StatusMessage>();
            // Only errors are kept, so Assert.Empty can show their texts if any appear.
            PoResourceImporter.Import(m => { if (m.MessageType == StatusMessage.StatusMessageType.Error) errors.Add(m); }, files, copy, false);
            Assert.Empty(errors.Select(e => e.Message));

            DataTable table = RenreNorDAL.GetResources(copy.ID, RenreNorDAL.GetBundles(copy.ID).Select(b => b.BundleID), Languages);
            // The header entry comes back as the element "Generator".
            var read = table.Rows.Cast<DataRow>().Where(r => (string)r["elementname"] != "Generator")
                .ToDictionary(r => r["bundlename"] + "/" + r["en-GB"], r => r);
            // The keys are built from the English text, because element names given on import
            // differ from the original ones.
            Assert.Equal(new[] { "JavaScript/%d file", "JavaScript/%d files", "JavaScript/Goodbye", "JavaScript/Hello", "XUL/Coffee & tea" },
                read.Keys.OrderBy(k => k, StringComparer.Ordinal));
            // The plural form comes back as an element named after the singular plus "_1".
            Assert.Equal(read["JavaScript/%d file"]["elementname"] + "_1", read["JavaScript/%d files"]["elementname"]);
            Assert.Equal("%d fichiers", read["JavaScript/%d files"]["fr-FR"]);
            Assert.Equal("Bonjour", read["JavaScript/Hello"]["fr-FR"]);
            Assert.Equal(GreetingComment, read["JavaScript/Hello"]["elementcomment"]);
            // The untranslated farewell stays untranslated here, unlike the properties output,
            // which filled it in English.
            Assert.Equal(DBNull.Value, read["JavaScript/Goodbye"]["fr-FR"]);
            Assert.Equal("Café & thé", read["XUL/Coffee & tea"]["fr-FR"]);
        }

        [Fact]
        public void TemplatesAreFilledPerBundleAndLanguage()
        {
            // The arguments give the file name pattern, the header, the footer and one line per
            // element, each with placeholders.
            RBTemplate template = new RBTemplate(-1, "PHP Definitions", "{=LanguageCode}_{=Bundle}.php", "<?php", "?>", "define(\"{=Element}\",\"{=Translation}\");");

            // The bundle data is built once and then written through the template.
            var bundles = ResourceGenerator.GenerateBundles("shop", this.app.ID, 0, this.bundleIds, Languages, "en-GB", false);
            ResourceGenerator.GenerateFromTemplate(new FileInfo(this.folder), false, "shop", bundles, template);

            Assert.Equal(new[] { "<?php", "define(\"farewell\",\"Goodbye\");", "define(\"greeting\",\"Bonjour\");", "?>" }, Lines("fr-FR_JavaScript.php"));
            Assert.Equal(new[] { "<?php", "define(\"title\",\"Café & thé\");", "?>" }, Lines("fr-FR_XUL.php"));
            // Four files, one per bundle and language, and nothing else.
            Assert.Equal(4, Directory.GetFiles(this.folder).Length);
        }

        [Fact]
        public void ALanguageBelowTheThresholdIsLeftOutButTheDefaultStays()
        {
            // Each threshold writes into its own subfolder, so the results don't mix.
            Func<int, string[]> generate = threshold =>
            {
                string output = Path.Combine(this.folder, threshold.ToString());
                ResourceGenerator.GenerateJava(new FileInfo(output), false, "shop", this.app.ID, threshold, this.bundleIds, Languages, "en-GB", false, false, false);
                return Directory.GetFiles(output).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal).ToArray();
            };

            // French stands at 2 of 3, about 66.7%. A threshold of 66 keeps it, while 67 already
            // drops it, even though the summary rounds the value to 67. The default en-GB is
            // written even at 101.
            Assert.Equal(new[] { "JavaScript_en_GB.properties", "JavaScript_fr_FR.properties", "XUL_en_GB.properties", "XUL_fr_FR.properties" }, generate(66));
            Assert.Equal(new[] { "JavaScript_en_GB.properties", "XUL_en_GB.properties" }, generate(67));
            Assert.Equal(new[] { "JavaScript_en_GB.properties", "XUL_en_GB.properties" }, generate(101));
        }

        [Fact]
        public void ZipOutputHoldsTheFilesAndTheSummary()
        {
            string zipPath = Path.Combine(this.folder, "out.zip");
            ResourceGenerator.GenerateJava(new FileInfo(zipPath), true, "shop", this.app.ID, 0, this.bundleIds, Languages, "en-GB", true, false, false);

            using (ZipFile zip = new ZipFile(zipPath))
            {
                Assert.Equal(new[] { "JavaScript_en_GB.properties", "JavaScript_fr_FR.properties", "Summary.csv", "XUL_en_GB.properties", "XUL_fr_FR.properties" },
                    zip.Cast<ZipEntry>().Select(e => e.Name).OrderBy(n => n, StringComparer.Ordinal));
                string summary = new StreamReader(zip.GetInputStream(zip.GetEntry("Summary.csv"))).ReadToEnd();
                // The columns are the application name, the language's display name, its code, the
                // translated and total element counts, and the rounded completion. Rows end with
                // CRLF.
                Assert.Contains("shop,French (France),fr-FR,2,3,67\r\n", summary);
            }
            // Only the zip is left in the folder, so nothing was written outside it.
            Assert.Equal(new[] { "out.zip" }, Directory.GetFileSystemEntries(this.folder).Select(Path.GetFileName));
        }

        [Fact]
        public void SummaryCsvHasARowPerApplicationAndLanguage()
        {
            string path = Path.Combine(Path.GetTempPath(), "renrenor-tests", Guid.NewGuid().ToString("N") + ".csv");
            List<ApplicationSummary> summaries = RenreNorDAL.GetResourceCompletionSummary(new[] { this.app.ID }, false, false);

            ResourceGenerator.ExportToSummaryCSV(path, summaries);

            // The display name with a comma is quoted. en-GB has all 3 elements, giving 100, and
            // fr-FR has 2 of 3, which rounds to 67.
            Assert.Equal(new[]
            {
                "Application,Language,Code,Translations,Elements,Completion %",
                "\"Coffee Shop, Ltd\",English (United Kingdom),en-GB,3,3,100",
                "\"Coffee Shop, Ltd\",French (France),fr-FR,2,3,67",
            }, File.ReadAllLines(path));
        }
    }
}
