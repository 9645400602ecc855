using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using RenreNor.Core;
using RenreNor.DAL;

namespace RenreNor.Express
{
    /// <summary>
    /// Makes a language variant: copies each resource's text in the source language to the
    /// destination language (RenreNorDAL.CreateVariant), logged in a WinWorkerLog.
    /// </summary>
    public partial class WinCreateVariant : Window
    {
        /// <summary>
        /// True once a variant was created without error; the window then closes.
        /// </summary>
        public bool Success { get; private set; }

        public WinCreateVariant()
        {
            InitializeComponent();

            // Any culture can be the destination, since a variant is usually a new language.
            this.cboDestination.ItemsSource = CultureInfo.GetCultures(CultureTypes.AllCultures)
                .Where(c => c.Name.Length > 0).OrderBy(c => c.EnglishName)
                .Select(c => new KeyValuePair<string, CultureInfo>(c.Name, c)).ToList();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, dwe) =>
            {
                dwe.Result = RenreNorDAL.GetUniqueLanguages().ToList();
            };
            worker.RunWorkerCompleted += (s, rwe) =>
            {
                if (rwe.Error != null)
                {
                    DialogBox.ShowAlert(this, "Error loading languages: " + rwe.Error.Message, "Database Error");
                    return;
                }
                this.cboSource.ItemsSource = rwe.Result as List<KeyValuePair<string, CultureInfo>>;
                this.grdOptions.IsEnabled = true;
            };
            worker.RunWorkerAsync();
        }

        private void CanExecuteStart(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.cboSource.SelectedValue != null && this.cboDestination.SelectedValue != null;
        }

        private void Start(object sender, ExecutedRoutedEventArgs e)
        {
            string source = this.cboSource.SelectedValue.ToString();
            string destination = this.cboDestination.SelectedValue.ToString();
            bool overwrite = this.chkOverwrite.IsChecked.GetValueOrDefault();
            if (source == destination)
            {
                DialogBox.ShowAlert(this, "The source and destination languages must differ", "Create Variant");
                return;
            }

            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += (s, dwe) =>
            {
                RenreNorDAL.CreateVariant(source, destination, overwrite, worker, message => worker.ReportProgress(0, message));
            };

            WinWorkerLog log = new WinWorkerLog("Creating Variant", worker);
            log.Owner = this;
            log.ShowDialog();

            this.Success = log.Success;
            if (this.Success)
            {
                this.Close();
            }
        }
    }
}
