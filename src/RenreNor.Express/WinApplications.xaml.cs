/*
 * Shows the applications stored in the database in a list sorted by display name, and lets the
 * user add, edit or delete them. Loading and deleting run on a BackgroundWorker so the database
 * call stays off the UI thread, and each completion handler clears the status bar. A delete ends
 * by reloading the list. The one worker field is what the edit and delete commands check, so they
 * stay disabled while a load or delete is running.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using RenreNor.Core;
using RenreNor.DAL;

namespace RenreNor.Express
{
    /// <summary>
    /// Interaction logic for WinApplications.xaml
    /// </summary>
    public partial class WinApplications : Window {
        /// <summary>
        /// The worker most recently started, replaced on each load or delete. The CanExecute
        /// handlers read its IsBusy flag, and it is null until the first load.
        /// </summary>
        private BackgroundWorker worker;

        public WinApplications() {
            InitializeComponent();

            // The sort applies to the list's view, not to the data, so it still holds each time
            // DataContext is replaced with a new list.
            lstApplications.Items.SortDescriptions.Add( new SortDescription( "DisplayName", ListSortDirection.Ascending ) );
        }

        private void Window_Loaded( object sender, RoutedEventArgs e ) {
            LoadApplications();
        }

        private void LoadApplications() {
            worker = new BackgroundWorker();
            // Exceptions are caught here and returned as a string result instead of arriving
            // through RunWorkerCompleted's Error. The completion handler therefore tells failure
            // from success by the type of the result.
            worker.DoWork += ( s, dwe ) => {
                                 try {
                                     dwe.Result = RenreNorDAL.GetApplications( true );
                                 }
                                 catch ( Exception ex ) {
                                     dwe.Result = "Error connecting to the database: " + ex.Message;
                                 }
                             };
            worker.RunWorkerCompleted += ( s, rwe ) => { 
                                 SetStatus(null,false);
                                 // A string result means the catch above ran. A successful result
                                 // is a list of RBApplication.
                                 if (rwe.Result != null && rwe.Result is string)
                                 {
                                     DialogBox.Show(this, rwe.Result.ToString(), "Database Error", DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);
                                     return;
                                 }
                                 List<RBApplication> apps = rwe.Result as List<RBApplication>;
                                 List<ObservableApplication> oApps = new List<ObservableApplication>();
                                 // Each RBApplication is wrapped in an ObservableApplication, and
                                 // the edit and delete handlers cast the selected item back to
                                 // that type.
                                 foreach (RBApplication app in apps)
                                     oApps.Add(new ObservableApplication(app));
                                 this.DataContext = oApps;
                             };
            SetStatus("Loading applications...", true);
            worker.RunWorkerAsync();
        }

        #region Add Application

        private void AddApplication( object sender, ExecutedRoutedEventArgs e ) {
            WinAddApplication window = new WinAddApplication { Owner = this };
            // ShowDialog returns a nullable bool, and only true reloads, so a cancelled or closed
            // dialog leaves the list as it is.
            if ( window.ShowDialog() == true ) {
                LoadApplications();
            }
        }

        #endregion

        #region Edit Application

        private void CanExecuteEditApplication( object sender, CanExecuteRoutedEventArgs e ) {
            e.CanExecute = lstApplications != null && lstApplications.SelectedItem != null && ( worker == null || !worker.IsBusy );
            e.Handled = true;
        }

        private void EditApplication( object sender, RoutedEventArgs e ) {
            if ( lstApplications.SelectedValue == null ) {
                return;
            }

            ObservableApplication app = lstApplications.SelectedValue as ObservableApplication;
            // The dialog edits a clone, so changes that are cancelled never touch the item shown
            // in the list. Saved changes appear only through the reload.
            WinAddApplication window = new WinAddApplication( app.Clone() );
            // WPF rejects an Owner that has not been shown, so the owner is set only while this
            // window is visible.
            if ( IsVisible ) {
                window.Owner = this;
            }
            if ( window.ShowDialog() == true ) {
                LoadApplications();
            }
        }

        #endregion

        #region Delete Application

        private void CanExecuteDeleteApplication( object sender, CanExecuteRoutedEventArgs e ) {
            e.CanExecute = lstApplications != null && lstApplications.SelectedItem != null && ( worker == null || !worker.IsBusy );
            e.Handled = true;
        }

        private void DeleteApplication( object sender, ExecutedRoutedEventArgs e ) {
            if ( lstApplications.SelectedValue == null ) {
                return;
            }
            ObservableApplication app = lstApplications.SelectedValue as ObservableApplication;
            DialogBox.DialogBoxButton confirm = DialogBox.Show( this, String.Format( "Are you sure you want to delete the application '{0}'?{1}{1} All bundles and elements contained within this application will also be deleted. Translations, will be not be deleted.", app.DisplayName, Environment.NewLine ), "Confirm Delete", DialogBox.DialogBoxType.YesNo, DialogBox.DialogBoxIcon.Question );
            if ( confirm == DialogBox.DialogBoxButton.Yes ) {
                // Replacing the shared field lets the CanExecute handlers see the delete as busy
                // work.
                worker = new BackgroundWorker();
                // Unlike the load, exceptions are not caught here, so they reach the completion
                // handler as rwe.Error.
                worker.DoWork += ( s, dwe ) => DeleteApplication( app );
                worker.RunWorkerCompleted += ( s, rwe ) => {
                                     SetStatus(null,false);
                                     if ( rwe.Error != null ) {
                                         DialogBox.Show( this, rwe.Error.Message, "Database Error", DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error );
                                     }
                                     // The list is reloaded after a failed delete as well, so it
                                     // matches what the database holds.
                                     LoadApplications();
                                 };
                SetStatus("Deleting application...",true);
                worker.RunWorkerAsync();
            }
        }

        private void DeleteApplication( ObservableApplication application ) {
            RenreNorDAL.DeleteApplication( application );
        }

        #endregion

        private void CloseWindow( object sender, ExecutedRoutedEventArgs e ) {
            // The true result goes to a caller that opened this window with ShowDialog.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// The progress bar is set independently of the label, and a null message hides the label.
        /// Hidden keeps the layout space, so the status bar does not shift.
        /// </summary>
        private void SetStatus( string message, bool showProgress ){
            prgStatus.Visibility = (showProgress ? Visibility.Visible : Visibility.Hidden );
            if ( message == null ) {
                lblStatus.Visibility = Visibility.Hidden;
            } else {
                lblStatus.Visibility = Visibility.Visible;
                lblStatus.Content = message; 
            }
        }
    }
}
