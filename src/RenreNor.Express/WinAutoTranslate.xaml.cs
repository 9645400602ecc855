using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using RenreNor.Core;
using RenreNor.DAL;

namespace RenreNor.Express
{
    /// <summary>
    /// Machine-translates each resource's text in the source language into the destination
    /// language with GoogleTranslator and saves it with RenreNorDAL.SaveResource, as
    /// WinAddElement's AutoTranslate does for one text, logged in a WinWorkerLog.
    /// </summary>
    public partial class WinAutoTranslate : Window
    {
        /// <summary>
        /// True once a run ended without an error (an abort keeps what was saved before it); the
        /// window then closes.
        /// </summary>
        public bool Success { get; private set; }

        public WinAutoTranslate()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WPFUtils.FillLanguageChoices(this, this.cboSource, this.cboDestination, this.grdOptions);
        }

        private void CanExecuteStart(object sender, CanExecuteRoutedEventArgs e)
        {
            // CanExecute can be queried before cboSource is assigned, hence the null check.
            e.CanExecute = this.cboSource != null && this.cboSource.SelectedValue != null && this.cboDestination.SelectedValue != null;
        }

        private void Start(object sender, ExecutedRoutedEventArgs e)
        {
            string source = this.cboSource.SelectedValue.ToString();
            string destination = this.cboDestination.SelectedValue.ToString();
            bool overwrite = this.chkOverwrite.IsChecked.GetValueOrDefault();
            if (source == destination)
            {
                DialogBox.ShowAlert(this, "The source and destination languages must differ", "Auto-Translate");
                return;
            }

            // As in WinAddElement, an empty service code means the language cannot be translated.
            string googleSourceCode = GoogleTranslator.DotNetCode2GoogleCode(source);
            string googleDestinationCode = GoogleTranslator.DotNetCode2GoogleCode(destination);
            if (googleSourceCode.Length == 0 || googleDestinationCode.Length == 0)
            {
                DialogBox.ShowAlert(this, "Translation between the specified languages is not supported", "Not Supported");
                return;
            }

            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += (s, dwe) =>
            {
                // "%" makes FindResources list every resource that has a text in the language.
                DataTable sourceTexts = RenreNorDAL.FindResources(source, "%", null);
                HashSet<string> existing = new HashSet<string>();
                if (!overwrite)
                {
                    foreach (DataRow row in RenreNorDAL.FindResources(destination, "%", null).Rows)
                    {
                        existing.Add(row["resourceid"].ToString());
                    }
                }

                int translated = 0;
                foreach (DataRow row in sourceTexts.Rows)
                {
                    if (worker.CancellationPending)
                    {
                        Log(worker, "Aborted", StatusMessage.StatusMessageType.Error);
                        dwe.Cancel = true;
                        break;
                    }
                    string id = row["resourceid"].ToString();
                    string textToTranslate = row["translation"].ToString().Trim();
                    if (existing.Contains(id))
                    {
                        Log(worker, "Translation for resource #" + id + " exists, skipping...", StatusMessage.StatusMessageType.Info);
                        continue;
                    }
                    // As in WinAddElement, text that is empty after trimming is skipped silently.
                    if (textToTranslate.Length == 0)
                    {
                        continue;
                    }
                    if (textToTranslate.Length > 4800)
                    {
                        Log(worker, "Resource #" + id + " is longer than 4800 characters, skipping...", StatusMessage.StatusMessageType.Error);
                        continue;
                    }

                    // A failed request ends the run: the error is shown by the log window.
                    GoogleTranslator.TranslationResponse response = GoogleTranslator.Translate(textToTranslate, googleSourceCode, googleDestinationCode);
                    if (response.Status != 200)
                    {
                        Log(worker, string.Format("Error {0} translating resource #{1}: {2}", response.Status, id, response.Details), StatusMessage.StatusMessageType.Error);
                        continue;
                    }

                    RBResource resource = new RBResource(Convert.ToInt32(row["resourceid"]), string.Empty);
                    resource.Translations.Add(destination, new RBTranslation(destination, response.Data.TranslatedText, string.Empty));
                    RenreNorDAL.SaveResource(resource);
                    Log(worker, "Translated resource #" + id + "...", StatusMessage.StatusMessageType.Info);
                    ++translated;
                }
                Log(worker, string.Format("Translated {0} resources from {1} to {2}", translated, Utils.GetSafeEnglishName(source), Utils.GetSafeEnglishName(destination)), StatusMessage.StatusMessageType.Complete);
            };

            WinWorkerLog log = new WinWorkerLog("Translating Resources", worker);
            log.Owner = this;
            log.ShowDialog();

            this.Success = log.Success;
            if (this.Success)
            {
                this.Close();
            }
        }

        private static void Log(BackgroundWorker worker, string message, StatusMessage.StatusMessageType type)
        {
            worker.ReportProgress(0, new StatusMessage(message, type));
        }
    }
}
