using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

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
        /// <summary>
        /// Writes the chosen bundles as Firefox locale files: a folder per language holding
        /// &lt;bundle&gt;.dtd for the bundle named XUL and &lt;bundle&gt;.properties for the others
        /// (WinGenerate asks for one named JavaScript).
        /// </summary>
        public static void GenerateFirefox(FileInfo outputFile, bool zipOutput, string applicationName, string applicationId,
            int threshold, string[] bundleIds, string[] languages, string defaultLanguage, bool includeSummary, bool escapeUnicode)
        {
            Generate(outputFile, zipOutput, applicationName, applicationId, threshold, bundleIds, languages, defaultLanguage, includeSummary, false,
                (bundle, language) => language + "/" + bundle + (IsXul(bundle) ? ".dtd" : ".properties"),
                (bundle, language) => IsXul(bundle.Key) ? DtdText(bundle, language) : PropertiesText(bundle, language, escapeUnicode));
        }

        /// <summary>
        /// Writes the chosen bundles as Java &lt;bundle&gt;_&lt;javaCulture&gt;.properties files,
        /// and &lt;bundle&gt;.properties in the default language when generateNeutral is set.
        /// </summary>
        public static void GenerateJava(FileInfo outputFile, bool zipOutput, string applicationName, string applicationId,
            int threshold, string[] bundleIds, string[] languages, string defaultLanguage, bool includeSummary, bool generateNeutral, bool escapeUnicode)
        {
            Generate(outputFile, zipOutput, applicationName, applicationId, threshold, bundleIds, languages, defaultLanguage, includeSummary, generateNeutral,
                (bundle, language) => bundle + (language == null ? "" : "_" + Utils.DotNetCulture2JavaCulture(language)) + ".properties",
                (bundle, language) => PropertiesText(bundle, language, escapeUnicode));
        }

        /// <summary>
        /// Writes the chosen bundles as .NET &lt;bundle&gt;.&lt;culture&gt;.resx files, or for WPF as
        /// &lt;bundle&gt;.&lt;culture&gt;.xaml ResourceDictionaries of strings; the culture-neutral
        /// file (&lt;bundle&gt;.resx or .xaml) holds the default language when generateNeutral is set.
        /// </summary>
        public static void GenerateDotNet(FileInfo outputFile, bool zipOutput, string applicationName, string applicationId,
            int threshold, string[] bundleIds, string[] languages, string defaultLanguage, bool includeSummary, bool generateNeutral, bool wpf)
        {
            Generate(outputFile, zipOutput, applicationName, applicationId, threshold, bundleIds, languages, defaultLanguage, includeSummary, generateNeutral,
                (bundle, language) => bundle + (language == null ? "" : "." + language) + (wpf ? ".xaml" : ".resx"),
                (bundle, language) => wpf ? XamlText(bundle, language) : ResxText(bundle, language));
        }

        /// <summary>
        /// Writes the chosen bundles as gettext files, &lt;bundle&gt;/&lt;language&gt;.po, as
        /// PoResourceImporter reads them back. An untranslated element has an empty msgstr, which
        /// gettext itself fills from the msgid.
        /// </summary>
        public static void GeneratePO(FileInfo outputFile, bool zipOutput, string applicationName, string applicationId,
            int threshold, string[] bundleIds, string[] languages, string defaultLanguage, bool includeSummary)
        {
            Generate(outputFile, zipOutput, applicationName, applicationId, threshold, bundleIds, languages, defaultLanguage, includeSummary, false,
                (bundle, language) => bundle + "/" + language + ".po",
                (bundle, language) => PoText(applicationName, bundle, language));
        }

        /// <summary>
        /// Reads the translations that GenerateFromTemplate writes: bundle name, then language,
        /// then element name and text, the missing texts filled from the default language.
        /// </summary>
        public static BundleTranslations GenerateBundles(string applicationName, string applicationId, int threshold,
            string[] bundleIds, string[] languages, string defaultLanguage, bool includeSummary)
        {
            List<string> kept;
            ApplicationSummary summary;
            List<Element> elements = ReadElements(applicationName, applicationId, threshold, bundleIds, languages, defaultLanguage, includeSummary, out kept, out summary);
            BundleTranslations bundles = new BundleTranslations { Summary = summary };
            foreach (IGrouping<string, Element> bundle in elements.GroupBy(e => e.Bundle))
            {
                bundles.Add(bundle.Key, kept.ToDictionary(language => language,
                    language => new SortedDictionary<string, string>(bundle.ToDictionary(e => e.Name, e => e.Text(language)), StringComparer.Ordinal)));
            }
            return bundles;
        }

        /// <summary>
        /// Writes one file per bundle and language named by the template's FileName: its FileStart,
        /// its FileLine once per element and its FileEnd, each on its own line.
        /// </summary>
        public static void GenerateFromTemplate(FileInfo outputFile, bool zipOutput, string applicationName, BundleTranslations bundles, RBTemplate template)
        {
            string[] fileTags = { "{=LanguageCode}", "{=Bundle}" };
            string[] lineTags = { "{=LanguageCode}", "{=Bundle}", "{=Element}", "{=Translation}" };
            using (Output output = new Output(outputFile, zipOutput))
            {
                foreach (KeyValuePair<string, Dictionary<string, SortedDictionary<string, string>>> bundle in bundles)
                {
                    foreach (KeyValuePair<string, SortedDictionary<string, string>> language in bundle.Value)
                    {
                        string[] fileValues = { language.Key, bundle.Key };
                        StringBuilder text = new StringBuilder();
                        text.AppendLine(Utils.FormatTemplateTags(template.FileStart, fileTags, fileValues));
                        foreach (KeyValuePair<string, string> element in language.Value)
                        {
                            text.AppendLine(Utils.FormatTemplateTags(template.FileLine, lineTags, new[] { language.Key, bundle.Key, element.Key, element.Value }));
                        }
                        text.Append(Utils.FormatTemplateTags(template.FileEnd, fileTags, fileValues));
                        output.Write(Utils.FormatTemplateTags(template.FileName, fileTags, fileValues), text.ToString());
                    }
                }
                if (bundles.Summary != null)
                {
                    output.Write(SummaryFileName, SummaryCSV(new List<ApplicationSummary> { bundles.Summary }));
                }
            }
        }

        /// <summary>
        /// Writes the completion summaries as CSV, one row per application and language, with the
        /// figures that HtmlResourceGenerator.ExportToSummaryHTML shows.
        /// </summary>
        public static void ExportToSummaryCSV(string fileName, List<ApplicationSummary> summaries)
        {
            // With a byte order mark, so that spreadsheets read the names as UTF-8.
            File.WriteAllText(fileName, SummaryCSV(summaries), Encoding.UTF8);
        }

        /// <summary>
        /// What GenerateBundles reads: bundle name, then language, then element name and text.
        /// Summary is null unless a summary was asked for.
        /// </summary>
        public class BundleTranslations : Dictionary<string, Dictionary<string, SortedDictionary<string, string>>>
        {
            public ApplicationSummary Summary { get; set; }
        }

        /// <summary>
        /// The completion summary written beside the generated files when asked for.
        /// </summary>
        private const string SummaryFileName = "Summary.csv";

        private static readonly Encoding Utf8 = new UTF8Encoding(false);

        /// <summary>
        /// One element of a chosen bundle with its non-empty texts by language.
        /// </summary>
        private class Element
        {
            public string Bundle;
            public string Name;
            public string Comment;
            public string DefaultLanguage;
            public Dictionary<string, string> Texts = new Dictionary<string, string>();

            /// <summary>
            /// The text in the language, or in the default language when it has none.
            /// </summary>
            public string Text(string language)
            {
                string text;
                return this.Texts.TryGetValue(language, out text) || this.Texts.TryGetValue(this.DefaultLanguage, out text) ? text : string.Empty;
            }
        }

        /// <summary>
        /// Writes the generated files into a folder, or as the entries of one .zip file.
        /// </summary>
        private sealed class Output : IDisposable
        {
            private readonly string folder;
            private readonly ZipOutputStream zip;

            public Output(FileInfo outputFile, bool zipOutput)
            {
                if (zipOutput)
                {
                    outputFile.Directory.Create();
                    this.zip = new ZipOutputStream(File.Create(outputFile.FullName));
                }
                else
                {
                    this.folder = outputFile.FullName;
                }
            }

            public void Write(string path, string text)
            {
                byte[] bytes = Utf8.GetBytes(text);
                path = path.Replace('\\', '/');
                if (this.zip != null)
                {
                    this.zip.PutNextEntry(new ZipEntry(path));
                    this.zip.Write(bytes, 0, bytes.Length);
                    this.zip.CloseEntry();
                }
                else
                {
                    string file = Path.Combine(this.folder, path.Replace('/', Path.DirectorySeparatorChar));
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.WriteAllBytes(file, bytes);
                }
            }

            public void Dispose()
            {
                if (this.zip != null)
                {
                    this.zip.Close();
                }
            }
        }

        /// <summary>
        /// Reads the elements of the chosen bundles and writes one file per bundle and language
        /// kept, the culture-neutral file (language null) in the default language when
        /// generateNeutral is set, and the summary when includeSummary is set.
        /// </summary>
        private static void Generate(FileInfo outputFile, bool zipOutput, string applicationName, string applicationId, int threshold,
            string[] bundleIds, string[] languages, string defaultLanguage, bool includeSummary, bool generateNeutral,
            Func<string, string, string> fileName, Func<IGrouping<string, Element>, string, string> content)
        {
            List<string> kept;
            ApplicationSummary summary;
            List<Element> elements = ReadElements(applicationName, applicationId, threshold, bundleIds, languages, defaultLanguage, includeSummary, out kept, out summary);
            using (Output output = new Output(outputFile, zipOutput))
            {
                foreach (IGrouping<string, Element> bundle in elements.GroupBy(e => e.Bundle))
                {
                    foreach (string language in kept)
                    {
                        output.Write(fileName(bundle.Key, language), content(bundle, language));
                    }
                    if (generateNeutral)
                    {
                        output.Write(fileName(bundle.Key, null), content(bundle, defaultLanguage));
                    }
                }
                if (summary != null)
                {
                    output.Write(SummaryFileName, SummaryCSV(new List<ApplicationSummary> { summary }));
                }
            }
        }

        /// <summary>
        /// Reads the elements of the chosen bundles in the chosen languages and the default one.
        /// The languages kept are the chosen ones whose share of translated elements reaches the
        /// threshold percent, and the default language whatever its share. With includeSummary, the
        /// summary counts them; otherwise it is null.
        /// </summary>
        private static List<Element> ReadElements(string applicationName, string applicationId, int threshold, string[] bundleIds,
            string[] languages, string defaultLanguage, bool includeSummary, out List<string> kept, out ApplicationSummary summary)
        {
            List<string> read = languages.Union(new[] { defaultLanguage }).ToList();
            List<Element> elements = new List<Element>();
            foreach (DataRow row in RenreNorDAL.GetResources(applicationId, bundleIds, read).Rows)
            {
                Element element = new Element { Bundle = row["bundlename"].ToString(), Name = row["elementname"].ToString(),
                    Comment = row["elementcomment"].ToString(), DefaultLanguage = defaultLanguage };
                foreach (string language in read)
                {
                    string text = row[language].ToString();
                    if (text.Length > 0)
                    {
                        element.Texts.Add(language, text);
                    }
                }
                elements.Add(element);
            }

            summary = includeSummary ? new ApplicationSummary(applicationName) { TotalElements = elements.Count } : null;
            kept = new List<string>();
            foreach (string language in languages)
            {
                int translated = elements.Count(e => e.Texts.ContainsKey(language));
                if (language == defaultLanguage || translated * 100 >= threshold * elements.Count)
                {
                    kept.Add(language);
                    if (summary != null)
                    {
                        CultureInfo culture = Utils.GetCultureInfo(language);
                        summary.CompletionMap.Add(new ApplicationSummary.LanguageCompletion(culture, Utils.GetISO3166(culture), translated));
                    }
                }
            }
            return elements;
        }

        private static bool IsXul(string bundle)
        {
            return bundle.ToLowerInvariant() == "xul";
        }

        /// <summary>
        /// key=value lines, escaped as java.util.Properties reads them; with escapeUnicode, every
        /// character outside printable ASCII as \uXXXX.
        /// </summary>
        private static string PropertiesText(IEnumerable<Element> elements, string language, bool escapeUnicode)
        {
            StringBuilder text = new StringBuilder();
            foreach (Element element in elements)
            {
                string line = EscapeProperty(element.Name, true) + "=" + EscapeProperty(element.Text(language), false);
                text.Append(escapeUnicode ? Utils.UnicodeEscape(line) : line).Append('\n');
            }
            return text.ToString();
        }

        /// <summary>
        /// Escapes backslashes and line breaks; in a key also spaces, '=', ':' and a leading '#'
        /// or '!', in a value a leading space.
        /// </summary>
        private static string EscapeProperty(string text, bool key)
        {
            StringBuilder escaped = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                switch (c)
                {
                    case '\\': escaped.Append("\\\\"); break;
                    case '\n': escaped.Append("\\n"); break;
                    case '\r': escaped.Append("\\r"); break;
                    case '\t': escaped.Append("\\t"); break;
                    case '\f': escaped.Append("\\f"); break;
                    default:
                        if ((c == ' ' && (key || i == 0)) || (key && (c == '=' || c == ':' || ((c == '#' || c == '!') && i == 0))))
                        {
                            escaped.Append('\\');
                        }
                        escaped.Append(c);
                        break;
                }
            }
            return escaped.ToString();
        }

        /// <summary>
        /// &lt;!ENTITY name "value"&gt; lines, with the characters a DTD entity value gives a
        /// meaning to written as references.
        /// </summary>
        private static string DtdText(IEnumerable<Element> elements, string language)
        {
            StringBuilder text = new StringBuilder();
            foreach (Element element in elements)
            {
                string value = element.Text(language).Replace("&", "&amp;").Replace("<", "&lt;").Replace("\"", "&quot;").Replace("%", "&#037;");
                text.Append("<!ENTITY ").Append(element.Name).Append(" \"").Append(value).Append("\">\n");
            }
            return text.ToString();
        }

        private static string ResxText(IEnumerable<Element> elements, string language)
        {
            const string formsAssembly = ", System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";
            XElement root = new XElement("root",
                ResxHeader("resmimetype", "text/microsoft-resx"),
                ResxHeader("version", "2.0"),
                ResxHeader("reader", "System.Resources.ResXResourceReader" + formsAssembly),
                ResxHeader("writer", "System.Resources.ResXResourceWriter" + formsAssembly),
                elements.Select(e => new XElement("data", new XAttribute("name", e.Name), new XAttribute(XNamespace.Xml + "space", "preserve"),
                    new XElement("value", e.Text(language)), e.Comment.Length > 0 ? new XElement("comment", e.Comment) : null)));
            return XmlText(root);
        }

        private static XElement ResxHeader(string name, string value)
        {
            return new XElement("resheader", new XAttribute("name", name), new XElement("value", value));
        }

        private static string XamlText(IEnumerable<Element> elements, string language)
        {
            XNamespace presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
            XNamespace xaml = "http://schemas.microsoft.com/winfx/2006/xaml";
            XNamespace system = "clr-namespace:System;assembly=mscorlib";
            XElement root = new XElement(presentation + "ResourceDictionary",
                new XAttribute("xmlns", presentation.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "x", xaml.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "sys", system.NamespaceName),
                elements.Select(e => new XElement(system + "String", new XAttribute(xaml + "Key", e.Name),
                    new XAttribute(XNamespace.Xml + "space", "preserve"), e.Text(language))));
            return XmlText(root);
        }

        private static string XmlText(XElement root)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" + root.ToString() + "\n";
        }

        /// <summary>
        /// A header entry, then an entry per element with the comments, references, flags,
        /// context and plural id that POMetaData.ToCommentsField keeps in its comment. The plural
        /// forms 1 and up are the elements that PoResourceImporter names &lt;element&gt;_&lt;n&gt;,
        /// and "Generator", where it keeps an imported header, is left out. Lines end with \n
        /// alone, as the importer splits entries on blank lines.
        /// </summary>
        private static string PoText(string applicationName, IGrouping<string, Element> bundle, string language)
        {
            Dictionary<string, Element> byName = bundle.ToDictionary(e => e.Name);
            Dictionary<Element, POMetaData> meta = bundle.ToDictionary(e => e, e => POMetaData.FromCommentsField(e.Comment));
            HashSet<string> pluralForms = new HashSet<string>();
            foreach (Element element in bundle.Where(e => meta[e].UntranslatedPlural.Length > 0))
            {
                for (int n = 1; byName.ContainsKey(element.Name + "_" + n); n++)
                {
                    pluralForms.Add(element.Name + "_" + n);
                }
            }

            StringBuilder po = new StringBuilder();
            po.Append("msgid \"\"\nmsgstr \"\"\n")
                .Append("\"Project-Id-Version: ").Append(PoEscape(applicationName)).Append("\\n\"\n")
                .Append("\"Language: ").Append(language).Append("\\n\"\n")
                .Append("\"MIME-Version: 1.0\\n\"\n")
                .Append("\"Content-Type: text/plain; charset=UTF-8\\n\"\n")
                .Append("\"Content-Transfer-Encoding: 8bit\\n\"\n");
            foreach (Element element in bundle)
            {
                string msgid;
                element.Texts.TryGetValue(element.DefaultLanguage, out msgid);
                if (String.IsNullOrEmpty(msgid) || element.Name == "Generator" || pluralForms.Contains(element.Name))
                {
                    continue;
                }
                POMetaData m = meta[element];
                po.Append('\n');
                m.ExtractedComments.ForEach(comment => po.Append("#. ").Append(comment).Append('\n'));
                m.References.ForEach(reference => po.Append("#: ").Append(reference).Append('\n'));
                m.Flags.ForEach(flag => po.Append("#, ").Append(flag).Append('\n'));
                if (m.Context != null)
                {
                    po.Append("msgctxt \"").Append(PoEscape(m.Context)).Append("\"\n");
                }
                po.Append("msgid \"").Append(PoEscape(msgid)).Append("\"\n");
                if (m.UntranslatedPlural.Length == 0)
                {
                    po.Append("msgstr \"").Append(PoEscape(Translation(element, language))).Append("\"\n");
                    continue;
                }
                po.Append("msgid_plural \"").Append(PoEscape(m.UntranslatedPlural)).Append("\"\n");
                Element form = element;
                for (int n = 0; form != null; n++)
                {
                    po.Append("msgstr[").Append(n).Append("] \"").Append(PoEscape(Translation(form, language))).Append("\"\n");
                    byName.TryGetValue(element.Name + "_" + (n + 1), out form);
                }
            }
            return po.ToString();
        }

        private static string Translation(Element element, string language)
        {
            string text;
            return element.Texts.TryGetValue(language, out text) ? text : string.Empty;
        }

        private static string PoEscape(string text)
        {
            return text.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t");
        }

        private static string SummaryCSV(List<ApplicationSummary> summaries)
        {
            StringBuilder csv = new StringBuilder("Application,Language,Code,Translations,Elements,Completion %\r\n");
            foreach (ApplicationSummary summary in summaries)
            {
                foreach (ApplicationSummary.LanguageCompletion lang in summary.CompletionMap)
                {
                    // As on the HTML page: rounded and kept within 0 to 100.
                    int percentage = summary.TotalElements == 0 ? 0 : Math.Min(100, (int)Math.Round((double)lang.NumTranslations / summary.TotalElements * 100, 0));
                    csv.Append(CsvField(summary.DisplayName)).Append(',').Append(CsvField(lang.Culture.EnglishName)).Append(',')
                        .Append(lang.Culture.Name).Append(',').Append(lang.NumTranslations).Append(',')
                        .Append(summary.TotalElements).Append(',').Append(percentage).Append("\r\n");
                }
            }
            return csv.ToString();
        }

        private static string CsvField(string text)
        {
            return text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? text : "\"" + text.Replace("\"", "\"\"") + "\"";
        }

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
