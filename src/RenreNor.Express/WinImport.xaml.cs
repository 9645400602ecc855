/*
 * Runs a WPF wizard that imports resources from backups, spreadsheets, properties, resx, gettext
 * files, zip archives of these, or translation databases. On the start page the user picks one or
 * more files and a type, or leaves the type to be detected. PromptSelectComponents reads every
 * chosen file into memory, works out the data type and selects the options page for it. DoImport
 * then reads the options on the UI thread and hands the stored markup, or the database path, to
 * the matching importer on a background worker, which streams status messages back into the
 * progress log. A single worker field serves the application load, the language load and the
 * import in turn; page and abort commands are enabled only while it is idle or running,
 * respectively.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Media;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml;
using Microsoft.Win32;
using ICSharpCode.SharpZipLib.Zip;
using RenreNor.Core;
using RenreNor.Core.Comparers;
using static RenreNor.Core.Constants;
using RenreNor.DAL;
using RenreNor.DAL.Import;

namespace RenreNor.Express {
    /// <summary>
    /// Window for importing existing resources
    /// </summary>
    public partial class WinImport : Window {

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="type">The type of data to import, or null to have it detected</param>
        public WinImport(DataType? type) {
            // The three styles are looked up once here and reused by LogText for every log line; a
            // resource that is present but not a Style leaves its field null.
            InitializeComponent();
            this.type = type;
            styError = FindResource("ErrorStyle") as Style;
            stySuccess = FindResource("SuccessStyle") as Style;
            styStatus = FindResource("StatusStyle") as Style;
        }

        private Style styError;
        private Style stySuccess;
        private Style styStatus;
        /// <summary>
        /// Reused for each background task (loading applications, loading database languages,
        /// importing); each new task replaces the reference, and CanMovePage and CanExecuteAbort
        /// both query whichever worker is current.
        /// </summary>
        private BackgroundWorker worker;
        /// <summary>
        /// Null until detection when the window is opened with no type. PromptSelectComponents
        /// overwrites it with the detected type, and DoImport and MovePreviousPage branch on it.
        /// </summary>
        private DataType? type;
        /// <summary>
        /// Kept after browsing because a multi-file selection is only recorded here; the text box
        /// just shows "Multiple".
        /// </summary>
        private OpenFileDialog openDlg;
        /// <summary>
        /// Maps a file or zip entry name to its whole text with carriage returns removed; rebuilt
        /// on each pass through PromptSelectComponents.
        /// </summary>
        private Dictionary<string, string> files = new Dictionary<string, string>();

        /// <summary>
        /// Executed when the window is loaded
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {

            // A null type's ToString gives an empty string; otherwise the lowercased enum name,
            // e.g. Properties gives "properties", is tried directly as the list's selected value,
            // and the switch below handles names with no matching item.
            lstType.SelectedValue = type.ToString().ToLower();

            // if user pressed import translations wizard, it wont be selected, so do this
            if (lstType.SelectedValue == null) {
                // TranslationDb, XMLSpreadsheet and GnuPo have Tags that differ from their enum
                // names.
                switch (type.ToString().ToLower()) {

                    case "translationdb":
                        lstType.SelectedValue = "rbt";
                        break;
                    case "xmlspreadsheet":
                        lstType.SelectedValue = "xmlxls";
                        break;
                    case "gnupo":
                        lstType.SelectedValue = "po";
                        break;
                    // A null type's name is empty: the type is detected.
                    case "":
                        lstType.SelectedValue = "auto";
                        break;
                }
            }

            // load applications to be ready if needed
            worker = new BackgroundWorker();
            // Runs off the UI thread; a failure is returned as its message string instead of being
            // thrown, so the completion handler can tell the two outcomes apart by the result's
            // type.
            worker.DoWork += (s, dwe) => {
                try {
                    dwe.Result = RenreNorDAL.GetApplications(false);
                } catch (Exception ex) {
                    dwe.Result = ex.Message;
                }
            };
            // Raised back on the UI thread, so the list and the status bar can be updated here.
            worker.RunWorkerCompleted += (s, rwe) => {
                SetStatus(null);
                if (rwe.Result != null &&
                    rwe.Result is IEnumerable<RBApplication>) {
                    lstApplications.ItemsSource = rwe.Result as IEnumerable<RBApplication>;
                } else {
                    DialogBox.ShowAlert(this, "Error loading applications: " + rwe.Result.ToString(), "Error");
                }
                // Makes WPF ask CanMovePage again now that the worker is no longer busy, so the
                // navigation buttons re-enable without waiting for user input.
                CommandManager.InvalidateRequerySuggested();
            };
            // Shown before starting so the status bar is visible for the whole load; the
            // completion handler hides it again with SetStatus(null).
            SetStatus("Loading applications...");
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Clicked to browse for input filename to import
        /// </summary>
        private void BrowseInputFile(object sender, ExecutedRoutedEventArgs e) {
            openDlg = new OpenFileDialog();
            openDlg.CheckPathExists = true;
            openDlg.Multiselect = true;
            openDlg.Filter = "All files|*.*|Zip Files (.zip)|*.zip|RenreNor XML Backups (.xml)|*.xml|Translation databases (.rbt)|*.rbt|Java Properties files (.properties)|*.properties|.NET Resources (.resx)|*.resx|GNU gettext files(.po)|*.po";
            openDlg.Title = "Choose file";
            try {
                var fileInfo = new FileInfo(txtFilename.Text);
                // Opens the dialog in the folder of the path already typed; an empty or malformed
                // path throws and is ignored, leaving the dialog's default folder.
                openDlg.FileName = fileInfo.DirectoryName;
            } catch { } // not important
            // ShowDialog returns a nullable bool; only an explicit OK proceeds.
            if ((bool)openDlg.ShowDialog()) {
                int selectedFiles = openDlg.FileNames.Length;
                if (selectedFiles > 1) {
                    // Disabling the box is what marks a multi-file selection: ValidateFilename,
                    // PromptSelectComponents and DoImport test IsEnabled, not this text.
                    txtFilename.Text = "Multiple";
                    txtFilename.IsEnabled = false;
                } else if (selectedFiles == 1) {
                    txtFilename.Text = openDlg.FileNames[0];
                    txtFilename.IsEnabled = true;
                } else {
                    txtFilename.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Validates the filename being imported, shows an error and returns false if it's invalid
        /// </summary>
        private bool ValidateFilename() {
            bool ok = true;
            if (string.IsNullOrEmpty(txtFilename.Text)) {
                DialogBox.ShowAlert(this, "Filename to import must be specified", "Error");
                ok = false;
            } else {
                try {
                    // With several files chosen the box is disabled and holds no real path, so the
                    // existence check is skipped here and each file is checked in
                    // PromptSelectComponents.
                    if (txtFilename.Text.Length > 0 && txtFilename.IsEnabled) {
                        var f = new FileInfo(txtFilename.Text);
                        if (!f.Exists) {
                            DialogBox.ShowAlert(this, "File does not exist", "Error");
                            ok = false;
                        }
                    }
                } catch (Exception e) {
                    // FileInfo throws for paths with invalid characters or unsupported formats;
                    // that message is shown and the start page stays selected.
                    DialogBox.ShowAlert(this, e.Message, "Error");
                    ok = false;
                }
            }
            return ok;
        }

        /// <summary>
        /// Loads the files so they can be fetched into the list of files on the select components page
        /// </summary>
        private void PromptSelectComponents() {
            try {
                string fileType = string.Empty;
                // Cleared each time so returning to the start page and choosing new files does not
                // mix in entries from the previous pass.
                files = new Dictionary<string, string>();
                StringBuilder sb = new StringBuilder();

                string[] paths = null;
                // Uses every file from the dialog only while the box is disabled; typing a path
                // re-enables it, in which case the single typed path is read instead.
                if (txtFilename.Text.Length > 0 && !txtFilename.IsEnabled && openDlg != null) {
                    paths = openDlg.FileNames;
                } else {
                    paths = new string[] { txtFilename.Text };
                }

                foreach (string filename in paths) {

                    // Errors for one file are alerted and the loop carries on with the next file,
                    // so a bad file among several does not stop the others from loading.
                    try {
                        // iterate the input file(s)

                        var f = new FileInfo(filename);
                        if (!f.Exists) {
                            throw new Exception(String.Format("{0} does not exist", filename));
                        }

                        string ext = f.Extension.ToLowerInvariant();

                        using (MemoryStream s = new MemoryStream()) {

                            string selectedType = (lstType.SelectedItem as ListBoxItem).Tag.ToString();

                            // A zip is identified only by its own extension; its entries are then
                            // treated one by one like loose files.
                            if (ext == ".zip") {
                                // open zip
                                using (ZipInputStream zipStream = new ZipInputStream(f.OpenRead())) {
                                    ZipEntry entry = null;

                                    // Each GetNextEntry positions the stream at the next entry's
                                    // data, so reading to the end of the stream below yields just
                                    // that entry's content.
                                    while ((entry = zipStream.GetNextEntry()) != null) {

                                        // get markup
                                        sb.Remove(0, sb.Length);

                                        StreamReader r = new StreamReader(zipStream);
                                        string markup = r.ReadToEnd().Replace("\r", ""); // as for single files
                                        // Add throws on a repeated name, which ends reading of
                                        // this zip at that entry and shows the error; entries
                                        // already added stay in the dictionary.
                                        files.Add(entry.Name, markup);

                                        // Inside a zip only the first entry that yields a type
                                        // decides it; later entries are stored without changing
                                        // the type.
                                        if (fileType == string.Empty) {
                                            // detect file type
                                            if (selectedType == "auto") {
                                                string fullExt = Path.GetExtension(entry.Name);
                                                // Needs more than the dot itself; an entry with no
                                                // extension leaves the type empty so the next entry
                                                // is tried. For "app.de.properties" the extension is
                                                // ".properties" and the type becomes "properties".
                                                if (fullExt.Length > 1) {
                                                    if (fullExt.ToLowerInvariant() == ".xml") {
                                                        fileType = DetectXMLType(new KeyValuePair<string, string>(entry.Name, markup));
                                                    } else {
                                                        fileType = fullExt.ToLowerInvariant().Substring(1);
                                                    }
                                                }
                                            } else {
                                                fileType = selectedType;
                                            }
                                        }
                                    }
                                }
                            } else {

                                // store it for later
                                using (StreamReader r = new StreamReader(f.OpenRead())) {
                                    // Loose files are keyed by name only, so two chosen files with
                                    // the same name in different folders make Add throw, and the
                                    // second is reported as an error.
                                    files.Add(f.Name, r.ReadToEnd().Replace("\r", "")); // strip CR of markup as it uses a lot of memory (for large .po files)
                                }

                                // For loose files the type is set on every pass, so with several
                                // files the last file read decides it.
                                if (selectedType == "auto") {

                                    // detect type from extension
                                    if (ext == ".xml") {
                                        // The type is detected from this file, just stored.
                                        fileType = DetectXMLType(new KeyValuePair<string, string>(f.Name, files[f.Name]));
                                    } else {
                                        // ".resx" becomes "resx". A file with no extension gives
                                        // an empty string here, Substring throws, and that file is
                                        // reported through the catch below.
                                        fileType = ext.ToLowerInvariant().Substring(1);
                                    }

                                } else {
                                    fileType = selectedType;
                                }

                            }
                        }

                    } catch (Exception e) {
                        DialogBox.ShowAlert(this, e.Message, "Error");
                    }

                }

                // Reached after all files were tried; an undetected type ends the step through the
                // outer catch, leaving the wizard on the start page.
                if (fileType.Length == 0) {
                    throw new Exception("Could not detect file type");
                }

                if (files.Count == 0) {
                    throw new Exception("No files found");
                }

                // default visibility of specific controls
                chkTreatNoExtAsDefault.Visibility = Visibility.Collapsed;
                chkFilter.Visibility = Visibility.Collapsed;
                txtFilter.Visibility = Visibility.Collapsed;

                // select type from file type
                switch (fileType) {
                    // Each case stores the detected type in the field and selects the matching
                    // tab, which moves the wizard to that options page.
                    case "xml":

                        // this is a native xml file
                        tbXML.IsSelected = true;
                        type = DataType.XML;

                        break;
                    case "xmlxls":

                        tbXMLXLS.IsSelected = true;
                        type = DataType.XMLSpreadsheet;

                        break;
                    case "properties":

                        // this is a java properties file
                        type = DataType.Properties;

                        tbResources.IsSelected = true;
                        // With one file this reads "Uploaded 1 file. ... add this file"; with
                        // three, "Uploaded 3 files. ... add these files".
                        this.txtBundleSummary.Text = String.Format("Uploaded {0} {1}. Choose an application to which to add {2}, then click 'Import' to start.",
                                                                    files.Count,
                                                                    (files.Count == 1 ? "file" : "files"),
                                                                    (files.Count == 1 ? "this file" : "these files"));
                        chkFilter.Visibility = Visibility.Visible;
                        chkFilter.ToolTip = null;
                        txtFilter.Visibility = Visibility.Visible;
                        // Properties files start with an empty filter, so DoImport passes no
                        // filter unless the user enters one.
                        txtFilter.Text = "";

                        break;
                    case "resx":

                        // this is a .net resx file

                        type = DataType.Resx;

                        tbResources.IsSelected = true;
                        this.txtBundleSummary.Text = String.Format("Uploaded {0} {1}. Choose an application to which to add {2}, then click 'Import' to start.",
                                                                    files.Count,
                                                                    (files.Count == 1 ? "file" : "files"),
                                                                    (files.Count == 1 ? "this file" : "these files"));
                        chkTreatNoExtAsDefault.Visibility = Visibility.Visible;
                        chkFilter.Visibility = Visibility.Visible;
                        chkFilter.ToolTip = ".resx files can also contain meta-data, a filter can be used to specify only text elements";
                        txtFilter.Visibility = Visibility.Visible;
                        // Resx files start with ".Text" as the filter; DoImport only applies it if
                        // the filter box is also checked.
                        txtFilter.Text = ".Text";

                        break;
                    case "po":

                        // this is a gnu gettext file

                        type = DataType.GnuPo;

                        tbResources.IsSelected = true;
                        this.txtBundleSummary.Text = String.Format("Uploaded {0} {1}. Choose an application to which to add {2}, then click 'Import' to start.",
                                                                    files.Count,
                                                                    (files.Count == 1 ? "file" : "files"),
                                                                    (files.Count == 1 ? "this file" : "these files"));
                        break;
                    case "rbt":

                        // this is a translation database

                        type = DataType.TranslationDb;

                        // The database is opened on a new worker; while it runs CanMovePage keeps
                        // the page buttons disabled.
                        worker = new BackgroundWorker();
                        // Copied into a local so the background lambda captures it; only the first
                        // chosen path is read for languages.
                        var rbtPath = paths[0];
                        worker.DoWork += (s, dwe) => {
                            // read rbt database for available languages
                            using (var rbt = new SQLiteConnection(Database.GetSQLiteConnectionString(rbtPath))) {
                                rbt.Open();
                                using (var cmd = rbt.CreateCommand()) {
                                    cmd.CommandText = "SELECT DISTINCT language FROM resources";
                                    using (var languagesReader = cmd.ExecuteReader()) {
                                        // Keyed by the language string from the database, with the
                                        // culture for each as its value; the dictionary becomes
                                        // the language list's items source.
                                        var languages = new ObservableSortedDictionary<string, CultureInfo>(new CultureInfoEnglshNameComparer(), new StringEqualityComparer());
                                        while (languagesReader.Read()) {
                                            string language = languagesReader[0].ToString();
                                            // Rows with an empty language value are skipped and
                                            // never offered for selection.
                                            if (language.Length > 0) {
                                                languages.Add(language, Utils.GetCultureInfo(language));
                                            }
                                        }
                                        languagesReader.Close();
                                        rbt.Close();
                                        dwe.Result = languages;
                                    }
                                }
                            }
                        };
                        // This DoWork has no try block, so a file that cannot be opened or queried
                        // as a database reaches here as rwe.Error.
                        worker.RunWorkerCompleted += (s, rwe) => {
                            SetStatus(null);
                            if (rwe.Error == null) {
                                var availableLanguages = rwe.Result as ObservableSortedDictionary<string, CultureInfo>;
                                // A database with no non-empty languages leaves the wizard on the
                                // start page.
                                if (availableLanguages.Count == 0) {
                                    DialogBox.ShowAlert(this, "That file does not contain any translations", "Error");
                                    // stay on this page
                                } else {
                                    lstLanguages.ItemsSource = availableLanguages;
                                    // The page changes only here, after the languages have loaded,
                                    // which is after PromptSelectComponents has already returned
                                    // to MoveNextPage.
                                    tbRBT.IsSelected = true;
                                }
                            } else {
                                DialogBox.ShowAlert(this, rwe.Error.Message, "Error");
                            }
                        };
                        SetStatus("Loading languages...");
                        worker.RunWorkerAsync();

                        break;
                    default:
                        throw new Exception("Unsupported file type - " + fileType);
                }

                // Clears log lines from an earlier import so the progress page starts empty.
                txtProgress.Inlines.Clear();

            } catch (Exception e) {
                // Any failure of this step, including an undetected or unsupported type, is shown
                // here, and no options tab is selected.
                DialogBox.ShowAlert(this, "Error #456: " + e.Message, "Error");
                return;
            }
        }

        /// <summary>
        /// Detects if a resource file is RenreNor generated xml or an xml spreadsheet
        /// </summary>
        private string DetectXMLType(KeyValuePair<string, string> file) {
            string fileType = string.Empty;
            try {
                XmlDocument doc = new XmlDocument();
                // Without a resolver, external DTDs and entities referenced by the markup are not
                // fetched.
                doc.XmlResolver = null;
                doc.LoadXml(file.Value);
                // Finds "generator" elements at any depth; only the first one found is inspected.
                var generator = doc.GetElementsByTagName("generator");
                // Only a "generator" element whose text contains "renrenor" (any case)
                // marks a native backup. Any other well-formed XML is treated as a spreadsheet.
                if (generator.Count > 0 && generator.Item(0).InnerText.ToLower().Contains("renrenor")) {
                    // For example, a generator text of "RenreNor Express" lowercases to contain
                    // "renrenor" and gives "xml".
                    fileType = "xml";
                } else {
                    fileType = "xmlxls";
                }
            } catch {
                fileType = file.Key.ToLowerInvariant().Substring(1);
            }
            return fileType;
        }

        /// <summary>
        /// Moves to the previous wizard page
        /// </summary>
        private void MovePreviousPage(object sender, RoutedEventArgs e) {
            // Dispatches on the tab's name, lowercased, so the cases must match the tab names in
            // lowercase.
            switch ((tabWizard.SelectedItem as TabItem).Name.ToLower()) {
                case "tbxml":
                case "tbxmlxls":
                case "tbresources":
                case "tbrbt":
                    // Every options page leads back to the start page, where Previous has no
                    // earlier page and is hidden.
                    btnPrevious.Visibility = Visibility.Hidden;
                    btnNext.Content = "_Next";
                    tbStart.IsSelected = true;
                    break;
                case "tbprogress":
                    btnPrevious.Visibility = Visibility.Visible;
                    btnNext.Content = "_Import";
                    // Going back from the progress page returns to the options page for the stored
                    // type; Properties, Resx and GnuPo share the resources page, so they fall to
                    // the default case along with a null type.
                    switch (this.type) {
                        case DataType.XML:
                            tbXML.IsSelected = true;
                            break;
                        case DataType.XMLSpreadsheet:
                            tbXMLXLS.IsSelected = true;
                            break;
                        case DataType.TranslationDb:
                            tbRBT.IsSelected = true;
                            break;
                        default:
                            tbResources.IsSelected = true;
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Executed when the page can change
        /// </summary>
        private void CanMovePage(object sender, CanExecuteRoutedEventArgs e) {
            // Blocks page changes while any background task is running, so the type, files and
            // worker are not replaced mid-task.
            e.CanExecute = (worker == null || !worker.IsBusy);
        }

        /// <summary>
        /// Moves to the next wizard page
        /// </summary>
        private void MoveNextPage(object sender, RoutedEventArgs e) {
            // Shown before the switch because every step here leaves a page that has a previous
            // page.
            btnPrevious.Visibility = Visibility.Visible;
            switch ((tabWizard.SelectedItem as TabItem).Name.ToLower()) {
                case "tbstart":

                    // Pushes the typed text to its binding source immediately, so the value is
                    // updated before validation runs.
                    txtFilename.GetBindingExpression(TextBox.TextProperty).UpdateSource();

                    if (ValidateFilename()) {
                        // preload filenames into element selection page
                        PromptSelectComponents();
                        // Set even when loading fails; the options pages use Next as their Import
                        // button.
                        btnNext.Content = "_Import";
                    }
                    break;
                case "tbxml":

                    // IsChecked is a nullable bool, so comparing with true treats an indeterminate
                    // box the same as an unchecked one.
                    if (chkApplications.IsChecked != true &&
                        chkElements.IsChecked != true &&
                        chkResources.IsChecked != true &&
                        chkTemplates.IsChecked != true) {
                        DialogBox.ShowAlert(this, "Nothing selected to import", "Error");
                    } else {
                        tbProgress.IsSelected = true;
                        prgProgress.Visibility = Visibility.Hidden;
                        DoImport();
                        btnNext.Content = "_Next";
                    }

                    break;
                case "tbxmlxls":

                    tbProgress.IsSelected = true;
                    prgProgress.Visibility = Visibility.Hidden;
                    DoImport();
                    btnNext.Content = "_Next";

                    break;
                case "tbresources":

                    if (this.lstApplications.SelectedValue == null) {
                        DialogBox.ShowAlert(this, "An application must be selected", "Error");
                    } else {
                        tbProgress.IsSelected = true;
                        prgProgress.Visibility = Visibility.Hidden;
                        DoImport();
                        btnNext.Content = "_Next";
                    }

                    break;

                case "tbrbt":

                    // SelectedValue is null only when no language is selected; any one selected
                    // passes.
                    if (this.lstLanguages.SelectedValue == null) {
                        DialogBox.ShowAlert(this, "At least one language must be selected", "Error");
                    } else {
                        tbProgress.IsSelected = true;
                        prgProgress.Visibility = Visibility.Hidden;
                        DoImport();
                        btnNext.Content = "_Next";
                    }

                    break;

                case "tbprogress":

                    // The progress page's Next button reads "Close" after an import, so this
                    // branch ends the wizard with a positive result.
                    DialogResult = true;
                    Close();

                    break;
            }

            // Runs after whichever branch was taken, so the settings are saved on every press of
            // Next.
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Does the import
        /// </summary>
        private void DoImport() {
            try {

                txtProgress.Inlines.Clear();

                // to have access from the UI thread
                bool includeApps = (bool)chkApplications.IsChecked;
                bool includeElements = (bool)chkElements.IsChecked;
                bool includeResources = (bool)chkResources.IsChecked;
                // User accounts are never imported from this window.
                bool includeUsers = false;
                bool includeTemplates = (bool)chkTemplates.IsChecked;
                bool clearDatabase = (bool)chkClearDatabase.IsChecked;
                bool treatNoExtAsDefaultLang = (bool)chkTreatNoExtAsDefault.IsChecked;
                bool filterEnabled = (bool)chkFilter.IsChecked;
                bool appendLanguages = (bool)chkAppendLanguages.IsChecked;
                RBApplication selectedApplication = this.lstApplications.SelectedValue as RBApplication;
                // With several files chosen the box shows "Multiple", so the first of them, whose
                // languages were listed, is the database imported.
                string fileName = (txtFilename.IsEnabled || openDlg == null) ? txtFilename.Text.Trim() : openDlg.FileNames[0];
                string filter = txtFilter.Text.Trim();
                // Filled only for translation databases; every other importer ignores it.
                Dictionary<string, CultureInfo> selectedLanguages = new Dictionary<string,CultureInfo>();
                
                if(this.type == DataType.TranslationDb) {
                    // The list's items are the dictionary's key/value pairs, so each selected item
                    // casts to a pair of language string and culture.
                    foreach(var kvp in this.lstLanguages.SelectedItems.Cast<KeyValuePair<string, CultureInfo>>()) {
                        selectedLanguages.Add(kvp.Key, kvp.Value);
                    }
                    LogText(string.Format("Importing translations for {0}...", Utils.Implode(selectedLanguages.Values.Select(info => info.EnglishName).ToArray(), ", ", false, " and ")), StatusMessage.StatusMessageType.Status);
                }

                // Replaces the field with the import worker, which is the one CanExecuteAbort and
                // AbortImport then act on; it is the only worker here that supports cancellation.
                worker = new BackgroundWorker();
                worker.WorkerReportsProgress = true;
                worker.WorkerSupportsCancellation = true;
                // Raised on the UI thread; only StatusMessage states are logged, and anything else
                // passed as user state is ignored.
                worker.ProgressChanged += (s, pce) => {
                    if (pce.UserState is StatusMessage) {
                        var message = pce.UserState as StatusMessage;
                        LogText(message.Message, message.MessageType);
                    }
                };
                worker.DoWork += (s, dwe) => {
                    // This handler is passed into every importer, so an abort request is noticed
                    // only when the importer next reports a status message.
                    StatusMessage.StatusChangedEventHandler handler = new StatusMessage.StatusChangedEventHandler(statusMessage => {
                        // Abort stops the importer at its next message; the exception ends the import.
                        if (worker.CancellationPending) {
                            // The exception unwinds out of the importer and is caught below, so
                            // the result becomes the message "Aborted".
                            throw new Exception("Aborted");
                        }
                        // The percentage is always zero; the message itself travels as the user
                        // state.
                        worker.ReportProgress(0, statusMessage);
                    });
                    try {
                        // Branches on the type stored by PromptSelectComponents; the worker reads
                        // it from its own thread after the UI step has set it.
                        switch (type) {
                            case DataType.XML:
                                XmlDocument doc = new XmlDocument();
                                doc.XmlResolver = null;
                                // Backup and spreadsheet imports use only the first stored file,
                                // even when several were loaded.
                                doc.LoadXml(files.First().Value);
                                XmlBackupResourceImporter.Import(handler,
                                                                doc,
                                                                clearDatabase,
                                                                includeApps,
                                                                includeElements,
                                                                includeResources,
                                                                includeUsers,
                                                                includeTemplates);
                                break;
                            case DataType.XMLSpreadsheet:
                                XmlSpreadsheetResourceImporter.Import(handler,
                                                                        files.First().Value);
                                break;
                            case DataType.GnuPo:
                                PoResourceImporter.Import(handler,
                                                            files,
                                                            selectedApplication,
                                                            appendLanguages);
                                break;
                            case DataType.Properties:
                                PropertiesResourceImporter.Import(handler,
                                                                    files,
                                                                    selectedApplication,
                                                                    appendLanguages,
                                                                    (filterEnabled && filter.Length > 0) ? filter : null);
                                break;
                            case DataType.Resx:
                                ResxResourceImporter.Import(handler,
                                                            files,
                                                            selectedApplication,
                                                            appendLanguages,
                                                            treatNoExtAsDefaultLang,
                                                            (filterEnabled && filter.Length > 0) ? filter : null);
                                break;
                            case DataType.TranslationDb:
                                // Translation databases are imported from the path on disk, not
                                // from the text stored in the files dictionary.
                                RbtResourceImporter.Import(handler,
                                                            fileName,
                                                            selectedLanguages);
                                break;
                        }
                    } catch (Exception e) {
                        // An import exception is stored as the result, which the completion
                        // handler shows.
                        dwe.Result = e.Message;
                    }
                };
                // A successful import leaves the result null and shows no alert; importer failures
                // and aborts arrive as a string result, and rwe.Error covers any exception that
                // escaped DoWork.
                worker.RunWorkerCompleted += (s, rwe) => {

                    // An aborted import ends with the message "Aborted" as its result.
                    if (rwe.Error != null) {
                        DialogBox.ShowAlert(this, rwe.Error.Message, "Error");
                    } else if (rwe.Result is string) {
                        DialogBox.ShowAlert(this, (string)rwe.Result, "Error");
                    }

                    // get rid of progress
                    prgProgress.Visibility = Visibility.Hidden;
                    btnAbort.Visibility = Visibility.Hidden;

                    // On the progress page Next now reads "Close", and pressing it runs the branch
                    // that closes the window.
                    btnNext.Content = "Close";

                    // make sure the user sees
                    txtProgress.Focus();
                };
                // Shown just before starting; the completion handler hides it again.
                prgProgress.Visibility = Visibility.Visible;
                worker.RunWorkerAsync();

            } catch (Exception e) {
                // Catches failures while preparing the import, such as reading a null checkbox or
                // a duplicate language key, before any worker starts.
                LogText("Error importing #458: " + e.Message, StatusMessage.StatusMessageType.Error);
                prgProgress.Visibility = Visibility.Hidden;
                btnNext.Content = "Close";
            }
        }

        /// <summary>
        /// Returns whether the abort command can be executed
        /// </summary>
        private void CanExecuteAbort(object sender, CanExecuteRoutedEventArgs e) {
            // Also false while the application or language loads run, and once an abort has been
            // requested, so the button cannot be pressed twice.
            e.CanExecute = (worker != null && worker.IsBusy && !worker.CancellationPending);
        }

        /// <summary>
        /// Executed when the abort command is executed
        /// </summary>
        private void AbortImport(object sender, RoutedEventArgs e) {
            // Only the import worker supports cancellation; the loading workers fail this test and
            // are left running.
            if (worker != null && worker.IsBusy && worker.WorkerSupportsCancellation) {
                try {
                    // Only raises the pending flag; the import stops when the status handler in
                    // DoImport next runs and throws.
                    worker.CancelAsync();
                } catch {
                    // not important
                }
            }
        }

        /// <summary>
        /// Appends log lines to command window
        /// </summary>
        private void LogText(string text, StatusMessage.StatusMessageType type) {
            // Each call adds one line, so messages containing no newline still appear on separate
            // lines.
            Run run = new Run(text + "\n");
            switch (type) {
                case StatusMessage.StatusMessageType.Success:
                    run.Style = this.stySuccess;
                    break;
                case StatusMessage.StatusMessageType.Error:
                    run.Style = this.styError;
                    break;
                case StatusMessage.StatusMessageType.Status:
                // Status and any unlisted message type share the status style.
                default:
                    run.Style = this.styStatus;
                    break;
            }
            txtProgress.Inlines.Add(new Span(run));
        }

        /// <summary>
        /// Sets the message to show to the user in the status bar
        /// </summary>
        private void SetStatus(string message) {
            // Null hides both the status progress bar and label; any other text shows both with
            // that message.
            if (message == null) {
                prgStatus.Visibility = Visibility.Hidden;
                lblStatus.Visibility = Visibility.Hidden;
            } else {
                prgStatus.Visibility = Visibility.Visible;
                lblStatus.Visibility = Visibility.Visible;
                lblStatus.Content = message;
            }
        }
    }
}
