/*
 * Lists the resources that are unused in a chosen language and lets the user delete them. The
 * constructor fills the language list on a background worker, selects the first language and
 * raises the Refresh command. Refresh loads that language's unused resources into a DataTable
 * bound to the list. Deleting takes two workers: the first counts the translations tied to the
 * selected ids, and after the user confirms, the second deletes them and raises Refresh again.
 * Each worker disables the list while it runs, and its completion handler enables the list again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RenreNor.Core.Comparers;
using RenreNor.DAL;

namespace RenreNor.Express {
    /// <summary>
    /// Interaction logic for WinUnusedResources.xaml.
    /// </summary>
    public partial class WinUnusedResources : Window {
        /// <summary>
        /// Starts with an empty dictionary ordered by English name, which makes the other
        /// constructor load the languages from the database.
        /// </summary>
        public WinUnusedResources()
            : this( new ObservableSortedDictionary<string, CultureInfo>( new CultureInfoEnglshNameComparer(), new StringEqualityComparer() ) ) {}

        /// <summary>
        /// A caller can pass languages that are already loaded to skip the query. The dictionary is
        /// filled in place and bound as the list's source, so the list shows the caller's own
        /// instance.
        /// </summary>
        public WinUnusedResources( ObservableSortedDictionary<string, CultureInfo> languages ) {
            InitializeComponent();

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += ( s, dwe ) => {
                         // Only an empty dictionary triggers the query. A non-empty one is used
                         // exactly as given.
                         if ( languages.Count == 0 ) {
                             IEnumerable<KeyValuePair<string, CultureInfo>> uniqueLangauges = RenreNorDAL.GetUniqueLanguages();

                             foreach ( KeyValuePair<string, CultureInfo> item in uniqueLangauges ) {
                                 languages.Add( item.Key, item.Value );
                             }
                         }
                     };
            worker.RunWorkerCompleted += ( s, rwe ) => {
                                 SetStatus(null,false);
                                 lstUnusedResources.IsEnabled = true;
                                 // ItemsSource is bound only after the worker has finished adding,
                                 // and this happens on the UI thread.
                                 lstLanguages.ItemsSource = languages;

                                 if ( rwe.Error != null ) {
                                     DialogBox.Show( this, rwe.Error.Message, "Error", DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error );
                                 } else {
                                     // Selecting index 0 gives SelectedValue a value, which
                                     // CanExecuteRefreshResources needs, and raising Refresh then
                                     // loads that language's resources.
                                     if ( languages.Count > 0 ) {
                                         lstLanguages.SelectedIndex = 0;
                                         NavigationCommands.Refresh.Execute( null, null );
                                     } else {
                                         // With no languages there is nothing to list, so the
                                         // window closes after the alert.
                                         DialogBox.ShowAlert( this, "No resources have been added", "Error" );
                                         this.Close();
                                     }
                                 }
                             };
            SetStatus("Loading available languages...",true);
            lstUnusedResources.IsEnabled = false;
            worker.RunWorkerAsync();
        }

        #region Refresh Unused Resources

        private void CanExecuteRefreshResources( object sender, CanExecuteRoutedEventArgs e ) {
            // IsLoaded keeps the command off while the window is still being constructed.
            e.CanExecute = this.IsLoaded && lstLanguages.SelectedValue != null;
        }

        private void RefreshResources( object sender, RoutedEventArgs e ) {
            if ( lstLanguages.SelectedValue == null ) {
                return;
            }
            // The selected value is the language key sent to the DAL. The status text later reads
            // SelectedItem as a KeyValuePair, because the list items are the dictionary's pairs.
            string language = lstLanguages.SelectedValue.ToString();

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += ( s, dwe ) => {
                         dwe.Result = RenreNorDAL.GetUnusedResources( language );
                     };
            worker.RunWorkerCompleted += ( s, rwe ) => {
                                 SetStatus(null, false);
                                 lstUnusedResources.IsEnabled = true;
                                 if ( rwe.Error != null ) {
                                     DialogBox.Show( this, rwe.Error.Message, "Error", DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error );
                                 } else {
                                     DataTable dt = rwe.Result as DataTable;
                                     if ( dt != null ) {
                                         // Counts rows through DefaultView. For example, 1 row
                                         // gives "1 unused resource for" followed by the English
                                         // name, and 3 rows give "3 unused resources for" followed
                                         // by the name.
                                         int rowCount = dt.DefaultView.Count;
                                         // Passing false hides the progress bar while the count
                                         // stays visible as the status text.
                                         SetStatus(string.Format("{0} unused {1} for {2}",rowCount,rowCount ==1 ? "resource" : "resources",((KeyValuePair<string, CultureInfo>)lstLanguages.SelectedItem).Value.EnglishName),false);
                                         lstUnusedResources.DataContext = dt;
                                     }
                                 }
                             };
            SetStatus( "Loading unused resources...", true );
            lstUnusedResources.IsEnabled = false;
            worker.RunWorkerAsync();
        }

        #endregion

        #region Delete Resources

        private void CanExecuteDeleteResources( object sender, CanExecuteRoutedEventArgs e ) {
            e.CanExecute = this.IsLoaded && lstUnusedResources.SelectedItems.Count > 0;
        }

        private void PromptDeleteResources( object sender, RoutedEventArgs e ) {
            if ( lstLanguages.SelectedValue == null ) {
                return;
            }

            List<string> selectedResources = new List<string>();
            foreach ( DataRowView row in lstUnusedResources.SelectedItems ) {
                // Column 0 of each selected row is taken as the resource id, as text. It is parsed
                // with int.Parse on the worker, so a non-numeric value fails there and is reported
                // through rwe.Error.
                selectedResources.Add( row[ 0 ].ToString() );
            }

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += ( s, dwe ) => {
                         // The result is the number of translations, across all languages, that
                         // the delete would remove. The confirmation prompt shows this number.
                         dwe.Result = RenreNorDAL.GetResourceAvailability( selectedResources.Select(id=>int.Parse(id)).ToArray() );
                     };
            worker.RunWorkerCompleted += ( s, rwe ) => {
                                 SetStatus(null, false);
                                 btnDelete.IsEnabled = true;
                                 lstUnusedResources.IsEnabled = true;
                                 if ( rwe.Error != null ) {
                                     DialogBox.ShowAlert( this, "Error deleting resources: " + rwe.Error.Message, "Error" );
                                 } else {
                                     // No is the default button. Only Yes goes on to
                                     // DeleteResources, and the prompt runs on the UI thread after
                                     // the count has returned.
                                     if ( DialogBox.Show( this, string.Format( "Are you sure you want to delete {0} resources.\n\nAcross all languages, {1} translations will be deleted.",selectedResources.Count,rwe.Result), "Confirm Delete", DialogBox.DialogBoxType.YesNo, DialogBox.DialogBoxIcon.Question, DialogBox.DialogBoxButton.No ) == DialogBox.DialogBoxButton.Yes ) {
                                         DeleteResources( selectedResources );
                                     }
                                 }
                             };
            SetStatus("Loading...", true);
            lstUnusedResources.IsEnabled = false;
            btnDelete.IsEnabled = false;
            worker.RunWorkerAsync();
        }

        private void DeleteResources( List<string> resourceIds ) {
            BackgroundWorker worker = new BackgroundWorker();

            worker.DoWork += ( s, dwe ) => {
                                 // The ids are parsed again from the captured list.
                                 RenreNorDAL.DeleteResources( resourceIds.Select(id=>int.Parse(id)) );
                             };
            worker.RunWorkerCompleted += ( s, rwe ) => {
                                 SetStatus(null, false);
                                 btnDelete.IsEnabled = true;
                                 lstUnusedResources.IsEnabled = true;
                                 if ( rwe.Error != null ) {
                                     DialogBox.ShowAlert( this, "Error deleting resources: " + rwe.Error.Message, "Error" );
                                 }
                                 try {
                                     // The count comes from the table still bound, before the
                                     // refresh below replaces it. If no table is bound or no
                                     // language is selected, the cast or unboxing throws and only
                                     // the status update is skipped.
                                     int rowCount = ( lstUnusedResources.DataContext as DataTable).DefaultView.Count;
                                     SetStatus( string.Format( "{0} unused {1} for {2}", rowCount, rowCount == 1 ? "resource" : "resources", ((KeyValuePair<string, CultureInfo>)lstLanguages.SelectedItem).Value.EnglishName ), false );
                                 } catch{}
                                 // Reloads the list for the current language, also after a failed
                                 // delete, so it shows what the database now holds.
                                 NavigationCommands.Refresh.Execute( null, null );
                             };
            SetStatus("Loading...",true);
            btnDelete.IsEnabled = false;
            lstUnusedResources.IsEnabled = false;
            worker.RunWorkerAsync( resourceIds );
        }

        #endregion

        #region Select All

        private void CanExecuteSelectAll( object sender, CanExecuteRoutedEventArgs e ) {
            // Select All is offered only when the list has rows.
            e.CanExecute = this.IsLoaded && lstUnusedResources.HasItems;
        }

        private void SelectAllResources( object sender, ExecutedRoutedEventArgs e ) {
            // Selecting rows gives SelectedItems a count, which enables the delete command.
            lstUnusedResources.SelectAll();
        }

        #endregion

        private void ShowHelp( object sender, ExecutedRoutedEventArgs e ) {
            // Opens the help page for this window by name.
            WPFUtils.OpenHelp( "Unused.Resources.html" );
        }

        /// <summary>
        /// Hidden keeps the layout space, and a null message hides the label while the progress bar
        /// is set independently.
        /// </summary>
        private void SetStatus( string message, bool showProgress ) {
            prgStatus.Visibility = ( showProgress ? Visibility.Visible : Visibility.Hidden );
            if ( message == null ) {
                lblStatus.Visibility = Visibility.Hidden;
            } else {
                lblStatus.Visibility = Visibility.Visible;
                lblStatus.Content = message;
            }
        }
    }
}
