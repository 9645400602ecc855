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
