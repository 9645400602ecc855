/*
 * Lists templates from the data layer sorted by name and lets the user add, edit or delete them.
 * Loading and deleting each run on a new BackgroundWorker stored in the shared worker field, with
 * SetStatus showing a progress message meanwhile. Edit and delete commands stay disabled while
 * that worker is busy or nothing is selected. After a successful add, edit or delete the list is
 * reloaded from the database.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Media.Animation;

using RenreNor.Core;
using RenreNor.Express.Properties;

namespace RenreNor.Express
{
    /// <summary>
    /// Interaction logic for WinTemplates.xaml
    /// </summary>
    public partial class WinTemplates : Window
    {
        #region Properties

        BackgroundWorker worker;

        #endregion
        #region Constructor

        public WinTemplates()
        {
            InitializeComponent();

            // Sorting by Name
            lstTemplates.Items.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
        }

        #endregion
        #region Control event handlers

        #region WINDOW

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadTemplates();
        }

        #endregion

        #region TEMPLATES

        private void LoadTemplates()
        {
            // A fresh worker replaces the field, so the CanExecute checks track this load.
            worker = new BackgroundWorker();
            worker.DoWork += (s, dwe) =>
            {
                // Database access runs off the UI thread.
                dwe.Result = DAL.RenreNorDAL.GetTemplates();
            };
            worker.RunWorkerCompleted += (s, rwe) =>
            {
                // Status is cleared before the error check so the progress bar hides whether or
                // not loading failed.
                SetStatus(null, false);

                if (rwe.Error != null)
                {
                    DialogBox.Show(this, rwe.Error.Message, "Error", DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);
                    return;
                }

                // The window's DataContext is the whole list; a result of another type would set
                // it to null.
                this.DataContext = (rwe.Result as List<RBTemplate>);
            };

            SetStatus("Loading templates...", true);
            worker.RunWorkerAsync();
        }

        private void AddTemplate(object sender, ExecutedRoutedEventArgs e)
        {
            WinAddTemplate addTemplateWindow = new WinAddTemplate();
            addTemplateWindow.Owner = this;

            // The list is reloaded only when the dialog reports success.
            if ((addTemplateWindow.ShowDialog() ?? false)) LoadTemplates();
        }

        private void CanExecuteEditTemplate(object sender, CanExecuteRoutedEventArgs e)
        {
            // Handled stops the query from routing further once answered.
            e.CanExecute = (this.lstTemplates != null && this.lstTemplates.SelectedItem != null && (worker == null || !worker.IsBusy));
            e.Handled = true;
        }

        private void EditTemplate(object sender, RoutedEventArgs e)
        {
            if (this.lstTemplates.SelectedValue == null) return;

            RBTemplate template = this.lstTemplates.SelectedValue as RBTemplate;

            // A clone of the selected template is passed rather than the list item itself.
            WinAddTemplate addTemplateWindow = new WinAddTemplate(template.Clone());
            addTemplateWindow.Owner = this;

            if ((addTemplateWindow.ShowDialog() ?? false)) LoadTemplates();
        }

        private void CanExecuteDeleteTemplate(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (this.lstTemplates != null && this.lstTemplates.SelectedItem != null && (worker == null || !worker.IsBusy));
            e.Handled = true;
        }

        private void DeleteTemplate(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.lstTemplates.SelectedValue == null) return;

            RBTemplate template = this.lstTemplates.SelectedValue as RBTemplate;

            if (DialogBox.Show(this, string.Format("Are you sure you want to delete the template '{0}'?", template.Name), "Confirm Delete", DialogBox.DialogBoxType.YesNo, DialogBox.DialogBoxIcon.Question) == DialogBox.DialogBoxButton.Yes)
            {
                // The confirmed template is captured by the lambda, so later selection changes do
                // not affect which one is deleted.
                worker = new BackgroundWorker();
                worker.DoWork += new DoWorkEventHandler((s, dwe) =>
                {
                    DAL.RenreNorDAL.DeleteTemplate(template.ID);
                });
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((s, rwe) =>
                {
                    SetStatus(null,false);

                    if (rwe.Error != null)
                    {
                        DialogBox.Show(this, rwe.Error.Message, "Error", DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);
                    }

                    // Reloads even after a failed delete, so the list reflects the database.
                    LoadTemplates();
                });

                SetStatus("Deleting template...", true);
                worker.RunWorkerAsync();
            }
        }
        #endregion
        
        private void ShowHelp(object sender, ExecutedRoutedEventArgs e)
        {
            WPFUtils.OpenHelp("Templates.html");
        }

        private void CloseWindow(object sender, ExecutedRoutedEventArgs e)
        {
            // DialogResult is set to true on every close through this command.
            this.DialogResult = true;
            this.Close();
        }

        #endregion
                
        #region Class methods

        private void SetStatus(string message, bool showProgress)
        {
            // Hidden keeps the progress bar's layout space; a null message collapses the label
            // entirely.
            prgStatus.Visibility = showProgress ? Visibility.Visible : Visibility.Hidden;

            if (message == null)
                lblStatus.Visibility = Visibility.Collapsed;
            else
            {
                lblStatus.Visibility = Visibility.Visible;
                lblStatus.Content = message;
            }
        }
        #endregion
    }
}
