/*
 * Lists the resources the data layer reports as duplicated for one chosen language, with sortable
 * columns and a drill-down window. The constructor loads languages on a BackgroundWorker when the
 * supplied dictionary is empty, binds them, selects the first one and raises Refresh.
 * RefreshResources then fetches a DataTable for that language on a second worker and binds it to
 * lstDuplicates. ShowDuplicateDetails opens a modal details window and refreshes again afterwards.
 * While each load runs, SetStatus shows progress and lstDuplicates is disabled.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using RenreNor.Core.Comparers;
using RenreNor.DAL;

namespace RenreNor.Express
{
    /// <summary>
    /// Interaction logic for WinDuplicateResources.xaml
    /// </summary>
    public partial class WinDuplicateResources : Window
    {
        #region Private Properties

        /// <summary>
        /// The same dictionary instance is passed to WinDuplicateDetails, so both windows share one
        /// language list.
        /// </summary>
        ObservableSortedDictionary<string, CultureInfo> languages;
        /// <summary>
        /// These two templates also act as sort-state markers: OnColumnHeaderClick compares a
        /// header's template by reference to decide the next sort direction.
        /// </summary>
        DataTemplate ascSorted;
        DataTemplate descSorted;

        #endregion

        #region Constructors

        /// <summary>
        /// Passing an empty dictionary makes the worker below fill it from the database.
        /// </summary>
        public WinDuplicateResources()
            : this( new ObservableSortedDictionary<string, CultureInfo>( new CultureInfoEnglshNameComparer(), new StringEqualityComparer() ) )
        {
        }

        public WinDuplicateResources( ObservableSortedDictionary<string, CultureInfo> langs )
        {
            InitializeComponent();
            this.ascSorted = (DataTemplate)FindResource( "HeaderTemplateAsc" );
            this.descSorted = (DataTemplate)FindResource( "HeaderTemplateDesc" );
            this.languages = langs;

            BackgroundWorker bgWork = new BackgroundWorker();
            
            bgWork.DoWork +=(s, dwe) =>
            {
                // This runs on the worker thread, and only queries the database when the caller
                // supplied no languages.
                if (this.languages.Count == 0)
                {
                    var langsSource = RenreNorDAL.GetUniqueLanguages();

                    foreach (var item in langsSource)
                    {
                        langs.Add(item.Key, item.Value);
                    }
                }
            };

            bgWork.RunWorkerCompleted += (s, rwe) =>
            {
                // The status is cleared on both success and failure, but on error lstDuplicates
                // stays disabled and nothing is bound.
                this.SetStatus(null, false);

                if (rwe.Error != null)
                {
                    DialogBox.ShowAlert(this,
                        "Could not connect to database - " + rwe.Error.Message,
                        "Database Error");
                    return;
                }

                this.lstDuplicates.IsEnabled = true;
                this.lstLanguages.ItemsSource = this.languages;
                if (this.languages.Count > 0)
                {
                    // Selecting an entry first makes CanExecuteRefreshResources true, so the
                    // Refresh that follows actually loads the duplicates.
                    this.lstLanguages.SelectedIndex = 0;
                    // Force refresh resources
                    NavigationCommands.Refresh.Execute(null, null);
                }
            };

            SetStatus("Loading available languages...", true);
            this.lstDuplicates.IsEnabled = false;

            bgWork.RunWorkerAsync();
        }

        #endregion

        #region Event Handlers

        private void CanExecuteRefreshResources( object sender, CanExecuteRoutedEventArgs e )
        {
            // IsLoaded keeps Refresh from running before the window is built.
            e.CanExecute = this.IsLoaded && this.lstLanguages.SelectedValue != null;
        }

        private void RefreshResources( object sender, RoutedEventArgs e )
        {
            if( this.lstLanguages.SelectedValue == null ) return;

            BackgroundWorker bgWork = new BackgroundWorker();
            bgWork.DoWork += (s, dwe) =>
            {
                // The argument is the selected language key, passed to RunWorkerAsync further
                // down.
                dwe.Result = RenreNorDAL.GetDuplicateResourceCount(dwe.Argument.ToString());
            };

            bgWork.RunWorkerCompleted += (s, rwe) =>
            {
                this.SetStatus(null, false);

                if (rwe.Error != null)
                {
                    DialogBox.ShowAlert(this,
                        "Error: Could not connect to database - " + rwe.Error.Message,
                        "Database Error");
                    return;
                }

                this.lstDuplicates.IsEnabled = true;
                DataTable dt = rwe.Result as DataTable;
                if (dt != null)
                {
                    // The status text uses the view's row count and the language's English name.
                    // For example, 3 rows for French read "3 duplicate resources for French",
                    // while 1 row gives the singular "resource".
                    int rowCount = dt.DefaultView.Count;
                    SetStatus(string.Format("{0} duplicate {1} for {2}",
                        rowCount, (rowCount == 1) ? "resource" : "resources",
                        ((KeyValuePair<string, CultureInfo>)this.lstLanguages.SelectedItem).Value.EnglishName),
                        false);
                    // OnColumnHeaderClick later reads this DataContext as a DataTable to apply
                    // sorting.
                    this.lstDuplicates.DataContext = rwe.Result;
                }
            };

            SetStatus("Loading duplicate resources...", true);
            lstDuplicates.IsEnabled = false;
            bgWork.RunWorkerAsync(this.lstLanguages.SelectedValue);
        }

        private void CanExecuteShowDuplicateDetails( object sender, CanExecuteRoutedEventArgs e )
        {
            e.CanExecute = this.IsLoaded && this.lstLanguages.SelectedIndex >= 0 && this.lstDuplicates.SelectedIndex >= 0;
        }

        private void ShowDuplicateDetails( object sender, ExecutedRoutedEventArgs e )
        {
            // The command check is repeated here because Execute can be invoked without consulting
            // CanExecute.
            if( this.lstLanguages.SelectedIndex < 0 || this.lstDuplicates.SelectedIndex < 0 ) return;

            WinDuplicateDetails winDuplicateDetails =
                new WinDuplicateDetails( this.languages, this.lstLanguages.SelectedValue.ToString(), this.lstDuplicates.SelectedValue.ToString() ) { Owner = this };
            winDuplicateDetails.ShowDialog();

            // Refresh duplicated resources to see if duplicate was deleted
            NavigationCommands.Refresh.Execute( null, null );
        }

        private void lst_MouseDoubleClick( object sender, RoutedEventArgs e )
        {
            // Routing the double-click through the command lets CanExecuteShowDuplicateDetails
            // gate it when no duplicate is selected.
            RenreNorCommands.ShowDuplicateDetails.Execute( null, this );
        }

        #endregion

        #region Private Methods

        private void OnColumnHeaderClick( object sender , RoutedEventArgs e)
        {
            if( e.OriginalSource is GridViewColumnHeader )
            {
                GridViewColumn clickedColumn = ( (GridViewColumnHeader)e.OriginalSource ).Column;
                // Clicks before any duplicates table is bound find nothing to sort and are ignored.
                if( clickedColumn == null || !( this.lstDuplicates.DataContext is DataTable ) ) return;

                // The sort column comes from the binding path, or from the cell template's
                // DataType when no binding exists. Columns with neither produce an empty string
                // and are ignored.
                string sortExpr = clickedColumn.DisplayMemberBinding == null ?
                    ( clickedColumn.CellTemplate.DataType ?? string.Empty ).ToString() : ( (Binding)clickedColumn.DisplayMemberBinding ).Path.Path;

                if( sortExpr.Length == 0 ) return;

                // Each click cycles the clicked column through unsorted, ascending, descending and
                // back to unsorted. For a column bound to Name, that gives "Name ASC", then "Name
                // DESC", then an empty sort. Only the clicked column's header template changes.
                if( clickedColumn.HeaderTemplate == this.ascSorted )
                {
                    clickedColumn.HeaderTemplate = this.descSorted;
                    ( this.lstDuplicates.DataContext as DataTable ).DefaultView.Sort = sortExpr + " DESC";
                }
                else if( clickedColumn.HeaderTemplate == this.descSorted )
                {
                    clickedColumn.HeaderTemplate = null;
                    ( this.lstDuplicates.DataContext as DataTable ).DefaultView.Sort = "";
                }
                else
                {
                    clickedColumn.HeaderTemplate = this.ascSorted;
                    ( this.lstDuplicates.DataContext as DataTable ).DefaultView.Sort = sortExpr + " ASC";
                }
            }
        }

        /// <summary>
        /// A null message hides the label. Otherwise the label shows the message, and showProgress
        /// independently toggles the progress bar.
        /// </summary>
        private void SetStatus( string message, bool showProgress )
        {
            // Hidden rather than Collapsed keeps the status bar's layout fixed.
            this.prgStatus.Visibility = showProgress ? Visibility.Visible : Visibility.Hidden;

            if( message == null )
            {
                this.lblStatus.Visibility = Visibility.Hidden;
                return;
            }

            this.lblStatus.Visibility = Visibility.Visible;
            this.lblStatus.Content = message;
        }

        #endregion

        private void ShowHelp( object sender, ExecutedRoutedEventArgs e )
        {
            WPFUtils.OpenHelp( "Duplicate.Resources.html" );
        }
    }
}
