/*
 * Collects export options (data type, zip flag, which content to include, and for Excel and RBT
 * exports an application/bundle/language selection), proposes a dated output filename and runs the
 * chosen ResourceGenerator export on a BackgroundWorker. The constructor records the requested
 * type, Window_Loaded builds the selector and wires its changes to filename refresh, and
 * lstType_SelectionChanged maps the type to a tab and the zip checkbox state. The exportType field
 * is shared by filename generation, the file dialog and Export. Export validates input, copies
 * every option into locals, hands the worker to a WinWorkerLog dialog that runs it, and closes
 * this window with DialogResult true only on success.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.IO;

using RenreNor.DAL;
using RenreNor.Core;
using RenreNor.Express.Properties;

namespace RenreNor.Express
{
    /// <summary>
    /// Interaction logic for WinExport.xaml
    /// </summary>
    public partial class WinExport : Window
    {
        #region Properties

        Constants.DataType exportType;

        BackgroundWorker worker;
        ApplicationSelector applicationSelector;
        #endregion
        #region Constructor

        public WinExport(Constants.DataType type)
        {
            InitializeComponent();

            this.exportType = type;
            // The list is matched by the lowercased enum name, so its values must read "xml",
            // "excel" and "rbt". The SelectionChanged this raises returns early because the window
            // is not loaded yet.
            this.lstType.SelectedValue = type.ToString().ToLower();
        }

        #endregion
        #region Control event handlers

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            applicationSelector = new ApplicationSelector(ApplicationSelector.SelectionMode.SingleApplicationBundlesLanguages);
            // Mode is reassigned right after construction, so the selector works in
            // multi-application mode.
            applicationSelector.Mode = ApplicationSelector.SelectionMode.MultiApplicationBundlesLanguages;
            applicationSelector.SelectAllOnChange = false;

            // Any selector property change regenerates the filename, which for Excel and RBT
            // depends on the first selected application.
            applicationSelector.PropertyChanged += ((s, pce) =>
            {
                this.TriggerUpdateFilename(null, null);
            });

            // The selector is hosted in the tab shared by Excel and RBT exports.
            this.tbXMLXLS.Content = applicationSelector;

            RenreNorCommands.UpdateFilename.Execute(null, this);

            // Replays the selection change skipped during construction, so the tab and zip
            // checkbox match the initial type.
            lstType_SelectionChanged(this, null);
        }

        private void lstType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.IsLoaded || this.lstType.SelectedValue == null) return;

            // Parsed case-insensitively, so "xml" maps to DataType.xml; a value matching no enum
            // name throws.
            exportType = (Constants.DataType)Enum.Parse(typeof(Constants.DataType), lstType.SelectedValue.ToString(), true);

            switch (exportType)
            {
                case Constants.DataType.xml:
                    this.tbXML.IsSelected = true;
                    this.chkZip.IsEnabled = true;
                    break;
                case Constants.DataType.excel:
                    this.tbXMLXLS.IsSelected = true;
                    this.chkZip.IsEnabled = true;
                    break;
                case Constants.DataType.rbt:
                    this.tbXMLXLS.IsSelected = true;
                    // RBT output is never zipped; clearing the checkbox keeps both the proposed
                    // filename and the export free of ".zip".
                    this.chkZip.IsEnabled = false;
                    this.chkZip.IsChecked = false;
                    break;

            }

            // Refreshes the proposed filename so its extension and prefix follow the new type.
            RenreNorCommands.UpdateFilename.Execute(null, null);
        }
        private void BrowseForFile(object sender, ExecutedRoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog sfdSaveFile = new Microsoft.Win32.SaveFileDialog();
            sfdSaveFile.CheckPathExists = true;
            sfdSaveFile.OverwritePrompt = true;
            sfdSaveFile.FileName = this.txtFilename.Text;
            sfdSaveFile.Title = "Save as...";
            sfdSaveFile.Filter = "All files|*.*|Zip files (*.zip)|*.zip|XML files (*.xml)|*.xml|Translation Databases (*.rbt)|*.rbt";

            // Zip takes precedence over the data type. FilterIndex is 1-based, so 2 is the Zip
            // entry of the filter string.
            if ((this.chkZip.IsChecked ?? false))
            {
                sfdSaveFile.FilterIndex = 2;
            }
            else
                switch (exportType)
                {
                    case Constants.DataType.xml:
                        sfdSaveFile.FilterIndex = 3;
                        sfdSaveFile.DefaultExt = ".xml";
                        break;
                    // Excel exports are offered the XML filter and a ".xml" default extension.
                    case Constants.DataType.excel:
                        sfdSaveFile.FilterIndex = 3;
                        sfdSaveFile.DefaultExt = ".xml";
                        break;
                    case Constants.DataType.rbt:
                        sfdSaveFile.FilterIndex = 4;
                        sfdSaveFile.DefaultExt = ".rbt";
                        break;
                }

            // ShowDialog returns a nullable bool; only an explicit OK replaces the filename.
            if (sfdSaveFile.ShowDialog() ?? false)
            {
                this.txtFilename.Text = sfdSaveFile.FileName;
            }
        }


        private void TriggerUpdateFilename(object sender, RoutedEventArgs e)
        {
            RenreNorCommands.UpdateFilename.Execute(null, this);
        }

        private void UpdateFilename(object sender, RoutedEventArgs e)
        {
            // Command execution can reach this before loading, when controls and the selector are
            // not ready.
            if (!this.IsLoaded) return;

            string result = string.Empty;
            // The zip flag wins: with zip checked every type ends in ".zip", otherwise each case
            // supplies its own extension.
            string outputExtension = (this.chkZip.IsChecked ?? false) ? ".zip" : "";
            string fallbackFilename;

            switch (exportType)
            {
                case Constants.DataType.xml:
                    if (outputExtension.Length == 0) outputExtension = ".xml";
                    result = string.Format("RenreNor - {0}{1}", DateTime.Now.ToString("yyyy-MM-dd"), outputExtension);
                    break;
                case Constants.DataType.excel:
                    // Without an application the name cannot be built, so the current filename is
                    // left untouched.
                    if (applicationSelector.SelectedApplications.Count == 0) return;
                    if (outputExtension.Length == 0) outputExtension = ".xml";
                    // Example: application "Sales" with zip off gives "Sales - yyyy-MM-dd.xml",
                    // the date taken from today.
                    result = string.Format("{0} - {1}{2}", applicationSelector.SelectedApplications[0].DisplayName, DateTime.Now.ToString("yyyy-MM-dd"), outputExtension);
                    break;
                case Constants.DataType.rbt:
                    if (applicationSelector.SelectedApplications.Count == 0) return;
                    if (outputExtension.Length == 0) outputExtension = ".rbt";
                    result = string.Format("{0} - {1}{2}", applicationSelector.SelectedApplications[0].DisplayName, DateTime.Now.ToString("yyyy-MM-dd"), outputExtension);
                    break;
            }

            // Generic name with the same extension, e.g. "RenreNor - yyyy-MM-dd.zip", handed over
            // as the fallback.
            fallbackFilename = string.Format("RenreNor - {0}{1}", DateTime.Now.ToString("yyyy-MM-dd"), outputExtension);

            // Resolution is delegated to GetNiceFilePath, which gets the proposed name, the
            // fallback, the current text, the last export folder and My Documents as candidate
            // directories.
            this.txtFilename.Text = Core.Utils.GetNiceFilePath(result, fallbackFilename,
                this.txtFilename.Text,  // Old filename
                Properties.Settings.Default.LastGenerationPath,
                // My Documents
                Environment.GetFolderPath(Environment.SpecialFolder.Personal)

                );
        }

        private void CanExecuteExport(object sender, CanExecuteRoutedEventArgs e)
        {
            // Blocks a second export while the current worker is running.
            e.CanExecute = (worker == null || !worker.IsBusy);
        }

        private void Export(object sender, ExecutedRoutedEventArgs e)
        {
            #region Local vars
            // Get user options first
            bool zipOutput = (this.chkZip.IsChecked ?? false);
            // Every option is read here on the UI thread, because the worker thread below must not
            // touch the controls.
            bool includeApps = (this.chkApplications.IsChecked ?? false);
            bool includeElements = (this.chkElements.IsChecked ?? false);
            bool includeResources = (this.chkResources.IsChecked ?? false);
            bool includeUsers = false;
            bool includeTemplates = (this.chkTemplates.IsChecked ?? false);

            // Excel
            string[] applicationIds = null;
            string[] selectedLanguages = null;
            string[] selectedBundles = null;
            #endregion
            #region Check options and params

            // Check if anything is selected.
            if (!includeApps && !includeElements && !includeResources && !includeTemplates && !includeUsers)
            {
                DialogBox.ShowAlert(this, "Nothing selected to export", "Nothing To Export");
                return;
            }

            // Check data type
            if (exportType == Constants.DataType.excel || exportType == Constants.DataType.rbt)
            {

                // Returns without exporting when the selector rejects its current selection.
                if (!applicationSelector.ValidateSelection(true)) return;
                    
                // Get selected values into arrays
                applicationIds = applicationSelector.SelectedApplications.Select((app) => app.ID).ToArray<string>();
                selectedBundles = applicationSelector.SelectedBundles.Keys.ToArray<string>();
                List<string> selectedLanguagesList = applicationSelector.SelectedLanguages.Keys.ToList<string>();

                // We always export default languages for each app, so make sure we include them.
                foreach (ObservableApplication app in applicationSelector.SelectedApplications)
                {
                    // Each application's default language is added once. Example: selected "en"
                    // with apps defaulting to "fr" and "en" yields "en", "fr".
                    if (!selectedLanguagesList.Contains(app.DefaultLanguage)) selectedLanguagesList.Add(app.DefaultLanguage);
                }
                selectedLanguages = selectedLanguagesList.ToArray<string>();
            }

            FileInfo outputFile = null;

            // Filename
            try
            {
                // FileInfo throws on an empty or malformed path; any such exception is reported as
                // an invalid filename.
                outputFile = new FileInfo(this.txtFilename.Text.Trim());
            }
            catch
            {
                DialogBox.Show(this, "Invalid filename", "Error", DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);
                this.txtFilename.Focus();
                return;
            }

            #endregion

            #region Start worker thread

            // Start Worker
            worker = new BackgroundWorker();
            // Required for the ReportProgress call below, which would otherwise throw.
            worker.WorkerReportsProgress = true;

            worker.DoWork += ((s, dwe) =>
            {
                StatusMessage.StatusChangedEventHandler statusHandler = new StatusMessage.StatusChangedEventHandler(message =>
                {
                    // Progress percentage is always 0; WinWorkerLog reads only the StatusMessage
                    // carried as user state.
                    worker.ReportProgress(0, message);
                });


                // Runs on the worker thread using only the locals captured above.
                switch (exportType)
                {
                    case Constants.DataType.xml:
                        ResourceGenerator.GenerateXML(statusHandler, outputFile, zipOutput, includeApps, includeElements, includeResources, includeTemplates, includeUsers);
                        break;
                    case Constants.DataType.excel:
                        ResourceGenerator.ExportToExcel(statusHandler, applicationIds, selectedLanguages, selectedBundles, zipOutput, outputFile);
                        break;
                    case Constants.DataType.rbt:
                        ResourceGenerator.ExportToRBT(statusHandler, applicationIds, selectedLanguages, selectedBundles, outputFile);
                        break;

                }

                // Store the path the export was written to.
                Settings.Default.LastGenerationPath = outputFile.DirectoryName;
                Settings.Default.Save();
            });

            // Instantiate worker log window.
            WinWorkerLog logWindow = new WinWorkerLog("Exporting...", worker);
            logWindow.Owner = this;
            logWindow.ShowDialog();

            // Success is true only when the worker finished with no error and no cancellation.
            if (logWindow.Success)
            {
                this.DialogResult = true;
                Close();
            }

            #endregion
        }

        #endregion
    }
}
