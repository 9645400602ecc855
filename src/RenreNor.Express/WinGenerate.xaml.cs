/*
 * A WPF dialog that turns the translations of one chosen application into resource files, written
 * either as a zip archive or into a folder. On load it fetches the available output formats on a
 * BackgroundWorker and fills the format list. The output path is rebuilt through the
 * UpdateFilename command whenever the application selection or the zip option changes. Generating
 * validates the form on the UI thread, copies every input into locals, and then runs the chosen
 * generator on a second BackgroundWorker while a progress window is shown. Errors come back either
 * as an exception or as a string result, and both are shown in a dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using RenreNor.Core;
using static RenreNor.Core.Constants;
using RenreNor.DAL;

using Microsoft.Win32;

namespace RenreNor.Express
{
    /// <summary>
    /// Interaction logic for WinGenerate.xaml
    /// </summary>
    public partial class WinGenerate : Window
    {
        /// <summary>
        /// Exposes only the first selected application: the getter returns null when nothing is
        /// selected, and the setter replaces the whole selection with a one-item list.
        /// </summary>
        public ObservableApplication SelectedApplication 
        {
            get { return this.applicationSelector.SelectedApplications.FirstOrDefault(); }
            set { this.applicationSelector.SelectedApplications = new List<ObservableApplication> { value }; }
        }

        public WinGenerate()
        {
            this.InitializeComponent();

            // Any property change on the selector, such as a new application, re-runs the filename
            // command so the suggested output name follows the selection.
            this.applicationSelector.PropertyChanged += this.AppSelector_PropertyChanged;
            // The selector reports its own loading state, which drives the shared status bar and
            // clears it when loading ends.
            this.applicationSelector.IsBusy += delegate(bool busy)
            {
                if (busy)
                {
                    this.SetStatus("Loading applications...");
                }
                else
                {
                    this.SetStatus(null);
                }
            };
        }

        /// <summary>
        /// Uses null as the signal to hide both the progress bar and the label; any other message
        /// shows both with that text.
        /// </summary>
        private void SetStatus(string message)
        {
            if (message == null)
            {
                this.prgStatus.Visibility = Visibility.Collapsed;
                this.lblStatus.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.prgStatus.Visibility = Visibility.Visible;
                this.lblStatus.Visibility = Visibility.Visible;

                this.lblStatus.Content = message;
            }
        }

        /// <summary>
        /// Format loading runs off the UI thread; the completion handler runs back on the UI
        /// thread, so it is the one that touches controls.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            BackgroundWorker worker = new BackgroundWorker();
            
            worker.DoWork += (s, dwe) =>
            {
                dwe.Result = RenreNorDAL.GetResourceGenerationTypes();
            };
            worker.RunWorkerCompleted += (s, rwe) =>
            {
                // The status is cleared first, so the bar goes away whether loading succeeded or
                // failed.
                this.SetStatus(null);

                if (rwe.Error != null)
                {
                    DialogBox.Show(this, rwe.Error.Message, "Error", DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);
                }
                else
                {
                    this.lstFormat.DataContext = rwe.Result;
                    // Selects the first format so that lstFormat.SelectedValue is set before the
                    // user can generate.
                    this.lstFormat.SelectedIndex = 0;
                }
            };
            
            this.SetStatus("Loading templates...");
            worker.RunWorkerAsync();
        }

        private void BrowseForFile(object sender, RoutedEventArgs e)
        {
            // The zip checkbox decides what the path means: a file to save in zip mode, otherwise
            // a folder to write into.
            if (this.chkZipOutput.IsChecked == true)
            {
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.DefaultExt = ".zip";
                dlg.AddExtension = true;
                dlg.CheckPathExists = true;
                dlg.FileName = this.txtOutputPath.Text;
                dlg.Filter = "Zip files (.zip)|*.zip";
                dlg.OverwritePrompt = true;
                dlg.Title = "Output File";

                if (dlg.ShowDialog() == true)
                {
                    this.txtOutputPath.Text = dlg.FileName;
                }
            }
            else
            {
                System.Windows.Forms.FolderBrowserDialog fb = new System.Windows.Forms.FolderBrowserDialog();
                fb.ShowNewFolderButton = true;
                // Starts the browser at whatever path is already typed or suggested.
                fb.SelectedPath = this.txtOutputPath.Text;
                fb.Description = "Choose folder";
                
                if (fb.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    this.txtOutputPath.Text = fb.SelectedPath;
                }
            }
        }

        private void GenerateResourcesHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // Pushes the typed text into the bound sources now, so that the saved values match
            // what is being validated.
            this.txtThreshold.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            this.txtOutputPath.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            
            // Checks run in order and stop at the first failure, putting focus back on the
            // offending box: selection, threshold present, threshold numeric, path present, path
            // valid, and overwrite confirmed.
            if (!this.applicationSelector.ValidateSelection(true))
            {
                return;
            }
            if (String.IsNullOrEmpty(this.txtThreshold.Text))
            {
                DialogBox.Show(this, "The completion threshold must be entered", "Error", DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);
                this.txtThreshold.Focus();
                return;
            }
            int parsedThreshold;
            // TryParse accepts only whole numbers, so "85" passes while "8.5" or "abc" is rejected
            // here. This keeps the later Int32.Parse calls from throwing.
            if (!Int32.TryParse(this.txtThreshold.Text, out parsedThreshold))
            {
                DialogBox.Show(this, "The completion threshold must be a whole number", "Error", DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);
                this.txtThreshold.Focus();
                return;
            }
            string outputFileName = this.txtOutputPath.Text.Trim();
            FileInfo outputFile = null;
            if (String.IsNullOrEmpty(outputFileName))
            {
                DialogBox.Show(this, "The output filename must be entered", "Error", DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);
                this.txtOutputPath.Focus();
                return;
            }
            try
            {
                // The FileInfo constructor throws on malformed paths, such as ones with illegal
                // characters; any such exception becomes a single "Invalid filename" message.
                outputFile = new FileInfo(outputFileName);
            }
            catch
            {
                DialogBox.Show(this, "Invalid filename", "Error", DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);
                this.txtOutputPath.Focus();
                return;
            }
            // FileInfo.Exists is false for a directory, so in folder mode an existing folder is
            // written into without a prompt. An existing file is deleted only after an explicit
            // Yes, and No is the default button.
            if (outputFile.Exists)
            {
                if (DialogBox.Show(this, "The output file already exists. Overwrite it?",
                    "Confirm Overwrite", DialogBox.DialogBoxType.YesNo, DialogBox.DialogBoxIcon.Warning,
                    DialogBox.DialogBoxButton.No) == DialogBox.DialogBoxButton.Yes)
                {
                    outputFile.Delete();
                }
                else
                {
                    this.txtOutputPath.Focus();
                    return;
                }
            }
            
            // Every value the worker needs is read here on the UI thread, because DoWork runs on a
            // background thread and must not touch WPF controls.
            var app = this.applicationSelector.SelectedApplications[0];
            var bundles = this.applicationSelector.SelectedBundles;
            var languages = this.applicationSelector.SelectedLanguages;

            // The bundle and language keys become the name arrays passed to the generators; the
            // bundle values are used only for the JavaScript format check.
            string[] bundleNames = bundles.Keys.ToArray();
            string[] languageNames = languages.Keys.ToArray();
            int threshold = Int32.Parse(this.txtThreshold.Text);
            bool includeSummary = this.chkIncludeSummary.IsChecked == true;
            bool zipOutput = this.chkZipOutput.IsChecked == true;
            bool escapeUnicode = this.chkEscapeUnicode.IsChecked == true;
            bool generateNeutral = this.chkOutputNeutral.IsChecked == true;
            string format = this.lstFormat.SelectedValue as string;

            // Records the parent directory of the output so that UpdateFilenameHandler can offer
            // it as the starting location next time.
            Properties.Settings.Default.LastGenerationPath = zipOutput ? outputFile.DirectoryName : outputFile.Directory.FullName;
            Properties.Settings.Default.Save();

            BackgroundWorker worker = new BackgroundWorker();
            
            // Sets a static, process-wide SharpZipLib setting for how zip entry names are encoded,
            // before any archive is written.
            ICSharpCode.SharpZipLib.Zip.ZipConstants.DefaultCodePage = 850;

            // The progress window is owned by this dialog and stays open until the worker
            // completes.
            WinProgress progress = new WinProgress("Generating Resources...", true);
            progress.Owner = this;

            worker.DoWork += (s, dwe) =>
            {
                // A built-in format's value is its ResourceType name, a template's its ID.
                if (Enum.IsDefined(typeof(ResourceType), format))
                {
                    // If no format is selected, format is null and Enum.IsDefined throws; that
                    // exception reaches the completion handler through rwe.Error.
                    ResourceType type = ((ResourceType)Enum.Parse(typeof(ResourceType), format));

                    switch (type)
                    {
                        case ResourceType.JavaScript:
                            bool javaScriptFound = false;
                            bool xulFound = false;

                            // Scans the bundle values case-insensitively, so values such as
                            // "JavaScript" and "XUL" both match. Both must be present, and extra
                            // bundles are ignored.
                            foreach (var bundle in bundles)
                            {
                                if (bundle.Value.ToLowerInvariant() == "javascript")
                                {
                                    javaScriptFound = true;
                                }
                                else if (bundle.Value.ToLowerInvariant() == "xul")
                                {
                                    xulFound = true;
                                }
                            }

                            if (!javaScriptFound || !xulFound)
                            {
                                // Setting a string Result, rather than throwing, is how a check
                                // failure is reported; the completion handler treats any string
                                // result as an error message.
                                dwe.Result = "Bundles named JavaScript and XUL must be present to output to this format. The selected application lacks one or both of these bundles.";
                                break;
                            }

                            ResourceGenerator.GenerateFirefox(
                                outputFile, zipOutput, app.ApplicationName, app.ID, threshold, bundleNames,
                                languageNames, app.DefaultLanguage, includeSummary, escapeUnicode);
                            break;
                        // The Java, .NET and PO branches differ only in their options: Java passes
                        // both generateNeutral and escapeUnicode, .NET passes generateNeutral plus
                        // a WPF flag, and PO passes neither.
                        case ResourceType.Java:
                            ResourceGenerator.GenerateJava(outputFile,
                                zipOutput, app.ApplicationName, app.ID, threshold, bundleNames,
                                languageNames, app.DefaultLanguage, includeSummary, generateNeutral,
                                escapeUnicode);
                            break;
                        // Plain .NET and WPF call the same generator, differing only in the last
                        // flag, false here and true for DotNetWPF.
                        case ResourceType.DotNet:
                            ResourceGenerator.GenerateDotNet(outputFile,
                                zipOutput, app.ApplicationName, app.ID, threshold, bundleNames,
                                languageNames, app.DefaultLanguage, includeSummary, generateNeutral, false);
                            break;
                        case ResourceType.DotNetWPF:
                            ResourceGenerator.GenerateDotNet(outputFile,
                                zipOutput, app.ApplicationName, app.ID, threshold, bundleNames,
                                languageNames, app.DefaultLanguage, includeSummary, generateNeutral, true);
                            break;
                        case ResourceType.PO:
                            ResourceGenerator.GeneratePO(outputFile,
                                zipOutput, app.ApplicationName, app.ID, threshold, bundleNames,
                                languageNames, app.DefaultLanguage, includeSummary);
                            break;
                    }
                }
                else
                {
                    // Any value that is not a ResourceType name is treated as a template ID. The
                    // template lookup sits outside the try, so its exceptions reach the user
                    // without the prefix added below.
                    var template = RenreNorDAL.GetTemplate(format);

                    try
                    {
                        // Template output is built in two stages: first the bundles are gathered
                        // with their locales, after the same threshold and language filters, and
                        // then they are rendered through the template.
                        var bundlesWithLocales = ResourceGenerator.GenerateBundles(
                            app.ApplicationName, app.ID, threshold, bundleNames, languageNames, app.DefaultLanguage, includeSummary);

                        ResourceGenerator.GenerateFromTemplate(outputFile, zipOutput,
                            app.ApplicationName, bundlesWithLocales, template);
                    }
                    catch (Exception ex)
                    {
                        // Wraps any generation failure with a prefixed message and keeps the
                        // original as the inner exception.
                        throw new RenreNorException("Error generating resources: " + ex.Message, ex);
                    }
                }
            };
            worker.RunWorkerCompleted += (s, rwe) =>
            {
                // The progress window is closed before any message is shown, on success and on
                // failure alike.
                progress.Close();

                if (rwe.Error != null)
                {
                    DialogBox.Show(this, rwe.Error.Message, "Error", DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);
                }
                else if (rwe.Result is string)
                {
                    DialogBox.Show(this, (string)rwe.Result, "Error", DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);
                }
                else if (this.chkOpenOutput.IsChecked == true)
                {
                    try
                    {
                        // Opens the trimmed output path with the shell's default handler, which is
                        // the zip file or the output folder.
                        System.Diagnostics.Process.Start(outputFileName);
                    }
                    catch (Exception ex)
                    {
                        DialogBox.Show(this, String.Format("Could not open {0}: {1}", outputFileName, ex.Message),
                            "Error", DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);
                    }
                }
            };

            progress.Show();
            worker.RunWorkerAsync(new object[] { this.applicationSelector.SelectedApplications[0], this.applicationSelector.SelectedBundles,
                this.applicationSelector.SelectedLanguages, Int32.Parse(this.txtThreshold.Text), this.chkIncludeSummary.IsChecked == true,
                this.lstFormat.SelectedValue });
        }

        /// <summary>
        /// Both this handler and the selector's change event go through the UpdateFilename command,
        /// so the name is built in one place only.
        /// </summary>
        private void TriggerUpdateFilename(object sender, RoutedEventArgs e)
        {
            RenreNorCommands.UpdateFilename.Execute(null, this);
        }

        private void AppSelector_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RenreNorCommands.UpdateFilename.Execute(null, this);
        }

        private void UpdateFilenameHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // Returns early before the window has loaded or when no application is selected, since
            // the name needs the application's display name.
            if (!this.IsLoaded || this.applicationSelector.SelectedApplications.Count == 0)
            {
                return;
            }

            string fileTemplate = "{0} - {1}{2}";
            string appName = this.applicationSelector.SelectedApplications[0].DisplayName;
            // For an application displayed as "Shop", this gives "Shop - yyyy-MM-dd.zip" in zip
            // mode, using today's date. In folder mode it ends with a backslash instead, so the
            // path reads as a directory.
            string resFilename = String.Format(fileTemplate, appName, DateTime.Now.ToString("yyyy-MM-dd"), this.chkZipOutput.IsChecked == true ? ".zip" : @"\");
            fileTemplate = "RenreNor - {0}{1}";
            string fallbackFilename = String.Format(fileTemplate, DateTime.Now.ToString("yyyy-MM-dd"), this.chkZipOutput.IsChecked == true ? ".zip" : @"\");

            // Passes the candidate name, a fallback name without the application, the current
            // text, the last generation path, and the user's Documents folder to
            // Utils.GetNiceFilePath, which chooses the final path.
            this.txtOutputPath.Text = Utils.GetNiceFilePath(resFilename, fallbackFilename,
                this.txtOutputPath.Text, Properties.Settings.Default.LastGenerationPath, Environment.GetFolderPath(Environment.SpecialFolder.Personal));
        }

        private void ShowHelp(object sender, ExecutedRoutedEventArgs e)
        {
            // Opens the help page that covers exporting.
            WPFUtils.OpenHelp("Exporting.to.a.useable.format.html");
        }

        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
