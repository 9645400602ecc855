/*
 * Each test builds a new database through Sample, runs RenreNorDAL jobs on it, and checks the
 * outcome with the layer's own read methods. The sample data gives one application, "Sample App",
 * with languages en-US, de-DE and zh-TW. It also gives the bundles bundle1 and bundle2 with six
 * elements, and resources whose IDs run to 15004, so the next resource created gets 15005. A
 * theory repeats the same steps for every database type in its InlineData. The helpers Resource
 * and Element only build objects in memory; nothing reaches the database until a RenreNorDAL save
 * call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RenreNor.Core;
using RenreNor.DAL;
using Xunit;

namespace RenreNor.Tests
{
    /// <summary>
    /// The data layer's jobs, called as the program calls them, on SQLite and, where the SQL
    /// differs by dialect, on MariaDB standing in for MySQL.
    /// </summary>
    public class DalTests
    {
        /// <summary>
        /// The two languages used where a test reads or writes more than one language; the sample's
        /// zh-TW is left out.
        /// </summary>
        private static readonly string[] Languages = { "en-US", "de-DE" };

        /// <summary>A fresh database holding the sample application; returns it with its bundles.</summary>
        private static RBApplication Sample(DatabaseType type)
        {
            TestDatabase.Create(type);
            RenreNorDAL.AddDummyData();
            // "HJ1556" is the ID the sample data gives its application. Passing true is what fills
            // Bundles, which Ids and the bundle lookups read.
            return RenreNorDAL.GetApplication("HJ1556", true);
        }

        private static string[] Ids(RBApplication application)
        {
            // Bundles pairs each bundle ID (Key) with its name (Value). The count, grid and copy
            // comparisons all take the IDs.
            return application.Bundles.Select(b => b.Key).ToArray();
        }

        private static RBResource Resource(int id, params string[] languageTextPairs)
        {
            // An ID of -1 stands for a resource not yet stored: SaveElement then creates it and
            // writes the new ID back, as the element test shows with 15005.
            RBResource resource = new RBResource(id, string.Empty);
            // languageTextPairs alternates code and text: ("en-US", "Hi", "de-DE", "Hallo") gives
            // two translations. An odd count makes the last i + 1 run past the array and throw.
            for (int i = 0; i < languageTextPairs.Length; i += 2)
            {
                resource.Translations.Add(languageTextPairs[i], new RBTranslation(languageTextPairs[i], languageTextPairs[i + 1], string.Empty));
            }
            return resource;
        }

        private static RBElement Element(RBApplication application, string name, RBResource resource)
        {
            return new RBElement { Application = application, Name = name, Resource = resource };
        }

        [Theory]
        [InlineData(DatabaseType.SQLite)]
        [InlineData(DatabaseType.MySQL)]
        public void CreatesTheDatabaseAndAddsTheSampleDataOnce(DatabaseType type)
        {
            Sample(type);
            // A second AddDummyData on a database that already has the sample must add nothing,
            // which the single application below confirms.
            RenreNorDAL.AddDummyData();

            RBApplication application = Assert.Single(RenreNorDAL.GetApplications(true));
            Assert.Equal("Sample App", application.DisplayName);
            Assert.Equal(new[] { "en-US", "de-DE", "zh-TW" }, application.Languages);
            Assert.Equal(new[] { "bundle1", "bundle2" }, application.Bundles.Select(b => b.Value).OrderBy(n => n));
            // Six elements across both bundles, three in each, as the summary test lists them.
            Assert.Equal(6, RenreNorDAL.GetBundleElementCount(Ids(application)));
            Assert.Equal("Close", RenreNorDAL.GetResource(15003).Translations["en-US"].Translation);
            Assert.Equal(new[] { "PHP Array", "PHP Definitions" }, RenreNorDAL.GetTemplates().Select(t => t.Name).OrderBy(n => n));
        }

        [Fact]
        public void AddsEditsAndDeletesAnApplication()
        {
            RBApplication sample = Sample(DatabaseType.SQLite);
            // A second application gets its own bundle and element, so its deletion can be checked
            // against the sample's six elements, which must stay.
            RBApplication application = new RBApplication("Mine") { ApplicationName = "mine", DefaultLanguage = "en-US", Languages = { "en-US", "de-DE" } };
            RenreNorDAL.AddApplication(application);
            string bundleId = RenreNorDAL.AddBundle(new RBBundle(application.ID, null, "main"));
            RenreNorDAL.SaveElement(Element(application, "Title", Resource(-1, "en-US", "Mine")), -1, bundleId);
            // A new application with a display name already in use is refused.
            Assert.Throws<RenreNorException>(() => RenreNorDAL.AddApplication(new RBApplication("Mine")));

            application.DisplayName = "Yours";
            application.Languages.Remove("de-DE");
            RenreNorDAL.EditApplication(application);
            // Removing de-DE from the in-memory list and then editing removes it from the stored
            // languages too.
            RBApplication edited = RenreNorDAL.GetApplication(application.ID, true);
            Assert.Equal(new[] { "en-US" }, edited.Languages);
            // With false, bundles are not loaded. The assertion expects exactly this order of the
            // two applications.
            Assert.Equal(new[] { "Sample App", "Yours" }, RenreNorDAL.GetApplications(false).Select(a => a.DisplayName));

            RenreNorDAL.DeleteApplication(application);
            // After deletion, reading the application throws. Its bundle and that bundle's element
            // are gone as well.
            Assert.Throws<ArgumentException>(() => RenreNorDAL.GetApplication(application.ID, false));
            Assert.Empty(RenreNorDAL.GetBundles(application.ID));
            Assert.Equal(0, RenreNorDAL.GetBundleElementCount(new[] { bundleId }));
            Assert.Equal(6, RenreNorDAL.GetBundleElementCount(Ids(sample)));
        }

        [Theory]
        [InlineData(DatabaseType.SQLite)]
        [InlineData(DatabaseType.MySQL)]
        public void DuplicatesAnApplicationWithItsBundlesAndElements(DatabaseType type)
        {
            RBApplication sample = Sample(type);

            // The copy has " (Copy)" appended to both names and the same languages. It has bundles
            // of the same names but new IDs (the empty intersection), and six elements of its own,
            // while the original keeps its six.
            RenreNorDAL.DuplicateApplication(sample);

            RBApplication copy = RenreNorDAL.GetApplications(true).Single(a => a.ID != sample.ID);
            Assert.Equal("Sample App (Copy)", copy.DisplayName);
            Assert.Equal("sampleapp (Copy)", copy.ApplicationName);
            Assert.Equal(sample.Languages, copy.Languages);
            Assert.Equal(new[] { "bundle1", "bundle2" }, copy.Bundles.Select(b => b.Value).OrderBy(n => n));
            Assert.Empty(Ids(copy).Intersect(Ids(sample)));
            Assert.Equal(6, RenreNorDAL.GetBundleElementCount(Ids(copy)));
            Assert.Equal(6, RenreNorDAL.GetBundleElementCount(Ids(sample)));
            DataTable elements = RenreNorDAL.GetResources(copy.ID, Ids(copy), new[] { "en-US" });
            // The grid has one column per requested language code, named by the code, next to
            // elementname and bundlename.
            Assert.Contains(elements.Rows.Cast<DataRow>(), row => row["elementname"].ToString() == "CloseButtonText" && row["bundlename"].ToString() == "bundle2" && row["en-US"].ToString() == "Close");
        }

        [Fact]
        public void AddsRenamesAndDeletesABundleAndRefusesADuplicateName()
        {
            RBApplication sample = Sample(DatabaseType.SQLite);
            string bundleId = RenreNorDAL.AddBundle(new RBBundle(sample.ID, null, "extra"));
            // The extra bundle holds one element, so its deletion can be seen in the element count
            // dropping to zero.
            RenreNorDAL.SaveElement(Element(sample, "Extra", Resource(-1, "en-US", "More")), -1, bundleId);

            Assert.Throws<RenreNorException>(() => RenreNorDAL.AddBundle(new RBBundle(sample.ID, null, "bundle1")));
            // Renaming is refused when the new name is taken by another bundle of the same
            // application, as with adding.
            Assert.Throws<RenreNorException>(() => RenreNorDAL.EditBundle(new RBBundle(sample.ID, bundleId, "bundle2")));
            // A rename to a free name returns 1 here, and the new name is read back from the
            // store.
            Assert.Equal(1, RenreNorDAL.EditBundle(new RBBundle(sample.ID, bundleId, "renamed")));
            Assert.Equal("renamed", RenreNorDAL.GetBundles(sample.ID).Single(b => b.BundleID == bundleId).Name);

            Assert.Equal(1, RenreNorDAL.DeleteBundle(new RBBundle(sample.ID, bundleId, "renamed")));
            // Only the sample's two bundles remain.
            Assert.Equal(2, RenreNorDAL.GetBundles(sample.ID).Count);
            Assert.Equal(0, RenreNorDAL.GetBundleElementCount(new[] { bundleId }));
        }

        [Theory]
        [InlineData(DatabaseType.SQLite)]
        [InlineData(DatabaseType.MySQL)]
        public void SavesAnElementWithANewResourceThenWithAnExistingOneAndReadsThemBack(DatabaseType type)
        {
            RBApplication sample = Sample(type);
            string bundleId = sample.Bundles.Single(b => b.Value == "bundle1").Key;
            RBResource resource = Resource(-1, "en-US", "Hello world", "de-DE", "Hallo Welt");
            resource.Translations["de-DE"].Comment = "informal";
            resource.Comment = "a greeting";
            RBElement element = Element(sample, "Greeting", resource);
            element.Comment = "shown first";

            // SaveElement gets -1 and a resource with ID -1, so it creates the resource and writes
            // its new ID into element.Resource.
            RenreNorDAL.SaveElement(element, -1, bundleId);
            int id = element.Resource.ID;
            Assert.Equal(15005, id);

            RBResource read = RenreNorDAL.GetResource(id);
            Assert.Equal("Hallo Welt", read.Translations["de-DE"].Translation);
            Assert.Equal("informal", read.Translations["de-DE"].Comment);
            Assert.Equal("a greeting", read.Comment);
            // Translator comments come back keyed by language code, here only de-DE's "informal".
            Assert.Equal("informal", RenreNorDAL.GetTranslatorComments(id, Languages)["de-DE"]);
            // Cuts each en-US text to 5 characters, so "Hello world" becomes "Hello". The result
            // also has an entry under -1.
            SortedDictionary<int, string> trimmed = RenreNorDAL.GetResourcesTrimmed("en-US", 5);
            Assert.Equal("Hello", trimmed[id]);
            Assert.True(trimmed.ContainsKey(-1));

            // A second element reuses the resource, and saving it changes the shared text.
            RBResource existing = RenreNorDAL.GetResource(id, Languages);
            existing.Translations["de-DE"].Translation = "Hallo, Welt";
            // Passing the existing ID reuses resource 15005 for the new element, in bundle2. Its
            // edited de-DE text is stored for both elements.
            RenreNorDAL.SaveElement(Element(sample, "Greeting2", existing), id, sample.Bundles.Single(b => b.Value == "bundle2").Key);

            DataTable grid = RenreNorDAL.GetResources(sample.ID, Ids(sample), Languages);
            // DataTable.Select uses * as its LIKE wildcard and sorts by elementname, so rows[0] is
            // "Greeting", the element carrying the comments.
            DataRow[] rows = grid.Select("elementname LIKE 'Greeting*'", "elementname");
            Assert.Equal(new[] { "bundle1", "bundle2" }, rows.Select(r => r["bundlename"].ToString()));
            Assert.All(rows, r => Assert.Equal(id, Convert.ToInt32(r["resourceid"])));
            Assert.All(rows, r => Assert.Equal("Hallo, Welt", r["de-DE"].ToString()));
            Assert.Equal("shown first", rows[0]["elementcomment"].ToString());
            // The element's comment and the resource's comment reach the grid as separate columns.
            Assert.Equal("a greeting", rows[0]["resourcecomment"].ToString());

            // MySQL refuses a language code longer than its column: the save fails and stores nothing.
            if (type == DatabaseType.MySQL)
            {
                Assert.Throws<MultipleException>(() => RenreNorDAL.SaveResource(Resource(id, "en-US", "Hi", "ca-ES-valencia", "Hola")));
                Assert.Equal("Hello world", RenreNorDAL.GetResource(id).Translations["en-US"].Translation);
            }
        }

        [Theory]
        [InlineData(DatabaseType.SQLite)]
        [InlineData(DatabaseType.MySQL)]
        public void BulkAddsElementsReusingAnIdenticalResource(DatabaseType type)
        {
            RBApplication sample = Sample(type);
            string bundleId = sample.Bundles.Single(b => b.Value == "bundle1").Key;
            List<StatusMessage> log = new List<StatusMessage>();

            // log.Add collects every status message the bulk add reports. The four texts are
            // turned into elements of bundle1, in the default language en-US.
            RenreNorDAL.BulkAddElements(sample.ID, bundleId, "en-US", new[] { "Open file", "", "Close", "!!" }, log.Add);

            DataTable grid = RenreNorDAL.GetResources(sample.ID, new[] { bundleId }, new[] { "en-US" });
            // The element name is the text with its space removed; "Open file" gets a new
            // resource, 15005.
            DataRow open = grid.Select("elementname = 'Openfile'").Single();
            Assert.Equal("Open file", open["en-US"]);
            Assert.Equal(15005, Convert.ToInt32(open["resourceid"]));
            // The text "Close" already exists as resource 15003, so the new element reuses it
            // instead of creating another resource.
            Assert.Equal(15003, Convert.ToInt32(grid.Select("elementname = 'Close'").Single()["resourceid"]));
            Assert.Single(grid.Select("elementname = 'Element1'"));
            // bundle1 starts with three elements, so six rows means three elements were added.
            // There is still only one element named Element1.
            Assert.Equal(6, grid.Rows.Count);
            Assert.DoesNotContain(log, m => m.MessageType == StatusMessage.StatusMessageType.Error);
        }

        [Fact]
        public void FindsResourcesByExactTextOrPattern()
        {
            RBApplication sample = Sample(DatabaseType.SQLite);

            // An exact text with no application given finds only 15003.
            DataTable found = RenreNorDAL.FindResources("en-US", "Close", null);
            Assert.Equal(15003, Convert.ToInt32(Assert.Single(found.Rows.Cast<DataRow>())["resourceid"]));
            // Here % is the SQL LIKE wildcard; limited to the sample application, two resources
            // match.
            Assert.Equal(2, RenreNorDAL.FindResources("en-US", "Trans%", sample.ID).Rows.Count);
            // An application ID that does not exist gives an empty result, not an error.
            Assert.Empty(RenreNorDAL.FindResources("en-US", "Close", "nothere").Rows);
            Hashtable page = RenreNorDAL.FindResourcesPaged("en-US", "Trans", 1, 1);
            Assert.Equal("Translate Me!", Assert.Single((List<ResourceSearchResult>)page["resources"]).Text);
            // With 1 and 1 passed, "resources" holds one result while "found" gives the total
            // number of matches, 3.
            Assert.Equal(3, page["found"]);
        }

        [Theory]
        [InlineData(DatabaseType.SQLite)]
        [InlineData(DatabaseType.MySQL)]
        public void CountsShowsMergesWithAPreferredResourceAndDeletesDuplicates(DatabaseType type)
        {
            RBApplication sample = Sample(type);
            string bundleId = Ids(sample)[0];
            // Resources 15001 and 15004 now also read "Close" in en-US, alongside 15003, and 20000
            // is added with no element. That makes four resources with the same text, and two of
            // them give different de-DE texts.
            RenreNorDAL.SaveResource(Resource(15001, "en-US", "Close", "de-DE", "Schließen"));
            RenreNorDAL.SaveResource(Resource(15004, "en-US", "Close", "de-DE", "Zumachen"));
            RenreNorDAL.SaveResource(Resource(20000, "en-US", "Close", "zh-TW", "關閉"));

            DataRow count = Assert.Single(RenreNorDAL.GetDuplicateResourceCount("en-US").Rows.Cast<DataRow>());
            Assert.Equal("Close", count["translation"]);
            // The count is grouped by en-US text: "Close" is the only duplicated text, held by 4
            // resources.
            Assert.Equal(4, Convert.ToInt32(count["number"]));

            DataTable details = RenreNorDAL.GetDuplicateResources(new[] { "en-US", "de-DE", "zh-TW" }, "en-US", "Close");
            Assert.Equal(4, details.Rows.Count);
            // The three sample resources are each used by one element; 20000, saved directly, is
            // used by none.
            Assert.Equal(new[] { 1, 1, 1, 0 }, details.Rows.Cast<DataRow>().OrderBy(r => Convert.ToInt32(r["tid"])).Select(r => Convert.ToInt32(r["numelements"])));
            // With 3 passed, only de-DE is reported, where "Schließen" and "Zumachen" differ.
            // zh-TW exists on 20000 alone, so it cannot conflict.
            Assert.Equal(new[] { "de-DE" }, RenreNorBLL.DoResourcesConflict(details, 3));

            // The user prefers 15004 of the sorted ids, as WinDuplicateDetails asks.
            RenreNorDAL.MergeResources(new List<int> { 15001, 15003, 15004, 20000 }, 15004);
            // MergeResources only folds the others into 15004; removing them is a separate
            // DeleteResources call.
            RenreNorDAL.DeleteResources(new[] { 15001, 15003, 20000 });

            RBResource merged = RenreNorDAL.GetResource(15004, new[] { "en-US", "de-DE", "zh-TW" });
            // 15004 keeps its own de-DE text and gains zh-TW from 20000, which had the only zh-TW
            // text.
            Assert.Equal("Zumachen", merged.Translations["de-DE"].Translation);
            Assert.Equal("關閉", merged.Translations["zh-TW"].Translation);
            // The three elements that used 15001, 15003 and 15004 now all point at 15004.
            Assert.Equal(3, RenreNorDAL.GetAffectedElements(new[] { 15004 }));
            Assert.Empty(RenreNorDAL.GetDuplicateResourceCount("en-US").Rows);
            // Usage is keyed by application display name, with each entry written as "bundle -
            // element".
            Assert.Equal(new[] { "bundle1 - ImAnElement", "bundle2 - AboutRenreNor", "bundle2 - CloseButtonText" }, RenreNorDAL.GetResourceUsage(15004)["Sample App"]);
        }

        [Fact]
        public void ListsAndDeletesUnusedResources()
        {
            Sample(DatabaseType.SQLite);
            // A resource saved with two translations and attached to no element.
            RenreNorDAL.SaveResource(Resource(30000, "en-US", "Orphan", "de-DE", "Waise"));

            DataRow unused = Assert.Single(RenreNorDAL.GetUnusedResources("en-US").Rows.Cast<DataRow>());
            Assert.Equal("Orphan", unused["translation"]);
            Assert.Equal(2, Convert.ToInt32(unused["number"]));
            // Both the unused list and the availability count give 2 for this two-translation
            // resource.
            Assert.Equal(2, RenreNorDAL.GetResourceAvailability(new[] { 30000 }));

            RenreNorDAL.DeleteResources(new[] { 30000 });
            Assert.Empty(RenreNorDAL.GetUnusedResources("en-US").Rows);
        }

        [Theory]
        [InlineData(DatabaseType.SQLite)]
        [InlineData(DatabaseType.MySQL)]
        public void SummarisesCompletionPerLanguage(DatabaseType type)
        {
            RBApplication sample = Sample(type);
            // Only 15003 gets a de-DE text; no resource has zh-TW.
            RenreNorDAL.SaveResource(Resource(15003, "en-US", "Close", "de-DE", "Schließen"));

            ApplicationSummary summary = Assert.Single(RenreNorDAL.GetResourceCompletionSummary(new[] { sample.ID }, false, false));
            Assert.Equal("Sample App", summary.DisplayName);
            Assert.Equal(5, summary.TotalElements);
            Assert.Equal(new[] { "bundle1 (3 elements)", "bundle2 (3 elements)" }, summary.Bundles.OrderBy(b => b));
            // en-US, the default language, counts 5, the same as TotalElements.
            Assert.Equal(new[] { "de-DE:1", "en-US:5", "zh-TW:0" }, summary.CompletionMap.Select(c => c.Culture.Name + ":" + c.NumTranslations).OrderBy(c => c));
        }

        [Fact]
        public void RefusesACombinedSummaryOfDifferentDefaultLanguagesWithoutLockingSQLite()
        {
            RBApplication sample = Sample(DatabaseType.SQLite);
            RBApplication other = new RBApplication("Other App") { ApplicationName = "other", DefaultLanguage = "de-DE" };
            // An application whose default language is de-DE, unlike the sample's en-US.
            RenreNorDAL.AddApplication(other);

            // With true, the summary combines the applications and refuses defaults that differ,
            // throwing MultipleException.
            MultipleException refused = Assert.Throws<MultipleException>(() => RenreNorDAL.GetResourceCompletionSummary(new[] { sample.ID, other.ID }, false, true));
            Assert.Contains("Default language must be the same", refused.Message);
            // This write succeeds only if the refused summary left the SQLite database writable.
            RenreNorDAL.AddApplication(new RBApplication("Third App") { ApplicationName = "third", DefaultLanguage = "en-US" });
            Assert.Equal(3, RenreNorDAL.GetApplications(false).Count);
        }

        [Fact]
        public void SavesListsGetsAndDeletesTemplates()
        {
            Sample(DatabaseType.SQLite);
            // -1 marks a template not yet stored; {=Bundle}, {=Element} and {=Translation} are
            // tags that stay in the stored text.
            RBTemplate template = new RBTemplate(-1, "INI", "{=Bundle}.ini", "[strings]", "", "{=Element}={=Translation}");

            RenreNorDAL.SaveTemplate(template);
            RBTemplate saved = RenreNorDAL.GetTemplates().Single(t => t.Name == "INI");
            Assert.Equal("{=Element}={=Translation}", RenreNorDAL.GetTemplate(saved.ID.ToString()).FileLine);
            saved.FileStart = "[texts]";
            // Saving a template that already has an ID updates it in place; the changed FileStart
            // is read back.
            RenreNorDAL.SaveTemplate(saved);
            Assert.Equal("[texts]", RenreNorDAL.GetTemplate(saved.ID.ToString()).FileStart);
            // A second template named "INI" is refused.
            Assert.ThrowsAny<Exception>(() => RenreNorDAL.SaveTemplate(new RBTemplate(-1, "INI", "x", "", "", "")));

            SortedDictionary<string, string> types = RenreNorDAL.GetResourceGenerationTypes();
            Assert.Equal(saved.ID.ToString(), types["INI"]);
            Assert.Contains("PHP Array", types.Keys);
            // More entries than the three stored templates, so the map also holds names that are
            // not stored templates; "INI" maps to its ID as a string.
            Assert.True(types.Count > 3);

            RenreNorDAL.DeleteTemplate(saved.ID);
            Assert.DoesNotContain(RenreNorDAL.GetTemplates(), t => t.Name == "INI");
            // After deletion, fetching the template by its ID throws RenreNorException.
            Assert.Throws<RenreNorException>(() => RenreNorDAL.GetTemplate(saved.ID.ToString()));
        }

        [Theory]
        [InlineData(DatabaseType.SQLite, false)]
        [InlineData(DatabaseType.SQLite, true)]
        [InlineData(DatabaseType.MySQL, true)]
        public void CreatesALanguageVariant(DatabaseType type, bool overwrite)
        {
            Sample(type);
            // Before the variant is created, 15003 already has an en-GB text, "Shut", that differs
            // from its en-US "Close".
            RenreNorDAL.SaveResource(Resource(15003, "en-US", "Close", "en-GB", "Shut"));

            // Copies en-US texts into en-GB. The last two arguments are null here.
            RenreNorDAL.CreateVariant("en-US", "en-GB", overwrite, null, null);

            // 15000 had no en-GB text, so it gets the en-US one whether or not overwrite is set.
            Assert.Equal("Translate Me!", RenreNorDAL.GetResource(15000, new[] { "en-GB" }).Translations["en-GB"].Translation);
            // An existing en-GB text is replaced only when overwrite is true.
            Assert.Equal(overwrite ? "Close" : "Shut", RenreNorDAL.GetResource(15003, new[] { "en-GB" }).Translations["en-GB"].Translation);
        }
    }
}
