using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using RenreNor.DAL;

namespace RenreNor.Express
{
    /// <summary>
    /// Lets the user choose one or more applications; the caller reads SelectedApplications and
    /// IncludeNotInUse after ShowDialog returns true.
    /// </summary>
    public partial class WinSelectApplication : Window
    {
        /// <param name="title">the window title</param>
        /// <param name="acceptText">the text of the accept button</param>
        /// <param name="includeNotInUse">whether IncludeNotInUse starts checked</param>
        public WinSelectApplication(string title, string acceptText, bool includeNotInUse)
        {
            InitializeComponent();

            this.Title = title;
            this.btnAccept.Content = acceptText;
            this.chkIncludeNotInUse.IsChecked = includeNotInUse;
        }

        public List<ObservableApplication> SelectedApplications
        {
            get { return this.lstApplications.SelectedItems.Cast<ObservableApplication>().ToList(); }
        }

        /// <summary>
        /// Whether languages in use in the resources but not listed by an application are shown
        /// too (RenreNorDAL.GetResourceCompletionSummary's includeNotInUse).
        /// </summary>
        public bool IncludeNotInUse
        {
            get { return this.chkIncludeNotInUse.IsChecked.GetValueOrDefault(); }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, dwe) =>
            {
                dwe.Result = RenreNorDAL.GetApplications(false).Select(app => new ObservableApplication(app)).ToList();
            };
            worker.RunWorkerCompleted += (s, rwe) =>
            {
                if (rwe.Error != null)
                {
                    DialogBox.ShowAlert(this, "Error connecting to the database: " + rwe.Error.Message, "Database Error");
                    return;
                }
                this.lstApplications.ItemsSource = rwe.Result as List<ObservableApplication>;
                this.lstApplications.IsEnabled = true;
                this.txtStatus.Text = "Select one or more applications:";
            };
            this.txtStatus.Text = "Loading applications...";
            worker.RunWorkerAsync();
        }

        private void CanExecuteAccept(object sender, CanExecuteRoutedEventArgs e)
        {
            // CanExecute can be queried before lstApplications is assigned, hence the null check.
            e.CanExecute = this.lstApplications != null && this.lstApplications.SelectedItems.Count > 0;
        }

        private void Accept(object sender, ExecutedRoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
