/*
 * A window that lists duplicate resources from the database in a grid, with one column per
 * language, and lets the user merge, delete, edit, sort and inspect them. FindDuplicates loads the
 * table on a BackgroundWorker and stores it as lstGrid.DataContext. Merging, deleting, sorting and
 * conflict checks all read that table. Merging, deleting and editing each end by calling
 * FindDuplicates again, so the grid is rebuilt from the database after every change. SetStatus
 * shows or hides the progress bar and status label around each background operation.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.ComponentModel;
using RenreNor.DAL;
using RenreNor.Express.Converters;
using RenreNor.Core;

namespace RenreNor.Express
{
    /// <summary>
    /// Interaction logic for WinDuplicateDetails.xaml
    /// </summary>
    public partial class WinDuplicateDetails : Window
    {
        #region Variables
        /// <summary>
        /// The keys become both the grid's binding paths and the language list passed to the
        /// database query, so the two must agree.
        /// </summary>
        private ObservableSortedDictionary<string, CultureInfo> languages;
        private string language;
        private string translation;

        /// <summary>
        /// The header templates are loaded once and later compared by reference to tell which sort
        /// state a column is in.
        /// </summary>
        private DataTemplate ascSorted;
        private DataTemplate descSorted;
        #endregion

        #region Constructors

        public WinDuplicateDetails(ObservableSortedDictionary<string, CultureInfo> languages, string resourceLanguage, string resourceTranslation)
        {
            this.InitializeComponent();

            this.ascSorted = (DataTemplate)FindResource("HeaderTemplateAsc");
            this.descSorted = (DataTemplate)FindResource("HeaderTemplateDesc");
            this.languages = languages;
            this.language = resourceLanguage;
            this.translation = resourceTranslation;

            // Adds one column per language, headed by the culture's English name; each cell binds
            // to the row column whose name is the dictionary key.
            foreach (KeyValuePair<string, CultureInfo> pair in languages)
            {
                GridViewColumn languageColumn = new GridViewColumn();
                languageColumn.Header = pair.Value.EnglishName;
                languageColumn.DisplayMemberBinding = new Binding(pair.Key);
                languageColumn.Width = 120;

                grdResources.Columns.Add(languageColumn);
            }

            // Loading starts only after the language columns exist, so the returned table binds to
            // a complete set of columns.
            this.FindDuplicates();
        }
        #endregion

        #region Methods

        #region GetDuplicates
        /// <summary>
        /// Gets a list of all duplicate resources in database.
        /// </summary>
        private void FindDuplicates()
        {
            BackgroundWorker workerFindDuplicates = new BackgroundWorker();
            workerFindDuplicates.DoWork += (s, dwe) =>
            {
                // DoWork runs on a worker thread and only reads fields here; it touches no
                // controls.
                dwe.Result = RenreNorDAL.GetDuplicateResources(this.languages.Keys.ToArray(), this.language, this.translation);
            };

            // The worker is created on the UI thread, so this completion handler runs on the UI
            // thread and may update controls.
            workerFindDuplicates.RunWorkerCompleted += (s, rwe) =>
            {
                // The status is cleared before the error check so the progress bar disappears on
                // both outcomes.
                this.SetStatus(null, false);

                if (rwe.Error != null)
                {
                    DialogBox.ShowAlert(this, "Could not connect to database - " + rwe.Error.Message, "Database Error");
                }
                else
                {
                    this.lstGrid.DataContext = rwe.Result;
                    this.CheckDifferences(rwe.Result as DataTable);
                }
            };

            this.SetStatus("Loading resources...", true);
            workerFindDuplicates.RunWorkerAsync();
        }

        private void CheckDifferences(DataTable resourceTable)
        {
            // The returned language codes, if any, decide which of the two panels is shown.
            IEnumerable<string> conflictedLanguages = RenreNorBLL.DoResourcesConflict(resourceTable, 3);

            if (conflictedLanguages.Any())
            {
                this.warningPanel.Visibility = Visibility.Visible;
                this.identicalPanel.Visibility = Visibility.Collapsed;
                // The converter joins the conflicting language codes into the single string shown
                // in the warning label.
                this.lblConflictingLanguages.Text = new LanguageCodeListStringifier().Convert(conflictedLanguages, typeof(string), null, CultureInfo.InvariantCulture).ToString();
            }
            else
            {
                this.warningPanel.Visibility = Visibility.Collapsed;
                this.identicalPanel.Visibility = Visibility.Visible;
            }
        }

        #endregion

        #region MergeDuplicates
        private void CanExecuteMergeDuplicates(object sender, CanExecuteRoutedEventArgs e)
        {
            // Merging needs at least two selected rows.
            e.CanExecute = this.IsLoaded && lstGrid.SelectedItems.Count > 1;
        }

        private void MergeDuplicates(object sender, ExecutedRoutedEventArgs e)
        {
            // consolidate stays false unless the parameter's text parses as a bool: "True" gives
            // true, while "yes" or an unparsable value gives false.
            bool consolidate = false;
            if (e.Parameter != null)
            {
                bool.TryParse(e.Parameter.ToString(), out consolidate);
            }

            this.MergeDuplicates(consolidate);
        }
        /// <summary>
        /// Gets the Selected duplicates and merges them into one ID. Every resource that was used
        /// with the duplicate will be reference the original one.
        /// 
        /// </summary>
        private void MergeDuplicates(bool deleteUnusedResource)
        {
            DataTable resourceTable = this.lstGrid.DataContext as DataTable;
            if (resourceTable == null)
            {
                return;
            }
            
            List<int> selectedIds = new List<int>();

            // Clone copies only the schema, so subDt starts empty and holds just the rows imported
            // below.
            DataTable subDt = resourceTable.Clone();

            // Copy all of the selected rows to the new output table so we can find out which translations exist
            foreach (DataRowView drv in this.lstGrid.SelectedItems)
            {
                // The first column of each row is read as the resource ID; a value that is not an
                // integer throws here.
                selectedIds.Add(int.Parse(drv.Row.ItemArray[0].ToString()));
                subDt.ImportRow(drv.Row);
            }

            int preferredResource = -1;
            // The conflict check runs on the selected rows only, not on the whole table.
            if (RenreNorBLL.DoResourcesConflict(subDt, 3).Any())
            {
                // There's a translation conflict, so ask the user which translation they prefer
                selectedIds.Sort();                
                WinListBoxSelection dlg = new WinListBoxSelection("Conflict Resolution", "Choose which resource to use if there are multiple translations in some languages", selectedIds.ConvertAll(i => i.ToString()));
                dlg.Owner = this;
                if (dlg.ShowDialog() != true)
                {
                    return;
                }
                // If the chosen text is not an integer, an alert is shown and nothing is merged.
                if (!int.TryParse(dlg.SelectedItem, out preferredResource))
                {
                    DialogBox.ShowAlert(this, "Invalid ID", "Error");
                    return;
                }           
            }
            else
            {
                // Without a conflict, the first ID in selection order is kept; it is not the
                // lowest ID.
                preferredResource = selectedIds[0];
            }

            BackgroundWorker workerMerge = new BackgroundWorker();
            workerMerge.DoWork += (s,dwe) =>
            {
                // MergeResources gets every selected ID, including the preferred one. Deletion
                // happens only after the merge call returns.
                RenreNorDAL.MergeResources(selectedIds, preferredResource);
                if (deleteUnusedResource)
                {
                    // All selected IDs except the kept one are deleted; with {5, 9, 12} and 9
                    // preferred, 5 and 12 are removed.
                    RenreNorDAL.DeleteResources(selectedIds.Except(new int[]{preferredResource}));
                }
            };

            workerMerge.RunWorkerCompleted += (s,rwe) =>
            {
                SetStatus(null, false);
                if (rwe.Error != null)
                {
                    DialogBox.ShowAlert(this, "Error: Could not connect to database - " + rwe.Error.Message, "Database Error");
                }

                // The grid is reloaded even after an error, so it shows whatever state the
                // database reached.
                this.FindDuplicates();
            };

            this.SetStatus("Loading...", true);
            workerMerge.RunWorkerAsync();
        }
        /// <summary>
        /// Expands a node in the TreeView upon expansion
        /// If the Expanded node has no children, it grabs it's data from the database and fills it in
        /// 
        /// This is an exemplary way to lazily load and fill a TreeView's data.
        /// </summary>
        private void ExpandDuplicateDetails(object sender, RoutedEventArgs e)
        {
            TreeViewItem treElementDetails = e.OriginalSource as TreeViewItem;
            // The first child acts as a placeholder, and a non-null Tag on it means usage has not
            // been loaded yet.
            TreeViewItem defaultNode = treElementDetails.Items[0] as TreeViewItem;
            if (defaultNode.Tag == null)
            {
                // Node already expanded, don't do anything.
                return;
            }

            int resourceId = -1;
            // The expanded item's Tag holds the resource ID; the query is skipped if it is not an
            // integer.
            if (!int.TryParse(treElementDetails.Tag.ToString(), out resourceId))
            {
                DialogBox.ShowAlert(this, "Invalid Resource ID", "Error");
                return;
            }

            BackgroundWorker workerResourceUsage = new BackgroundWorker();
            workerResourceUsage.DoWork += (s,dwe) =>
            {
                // The result maps each key to a list of names, shown below as bold parent nodes
                // with plain child nodes.
                dwe.Result = RenreNorDAL.GetResourceUsage(resourceId);

            };

            workerResourceUsage.RunWorkerCompleted += (s, rwe) =>
            {
                this.SetStatus(null, false);

                if (rwe.Error != null)
                {
                    DialogBox.ShowAlert(this, rwe.Error.Message, "Error");
                    return;
                }

                Dictionary<string, List<string>> completedResult = rwe.Result as Dictionary<string, List<string>>;
                if (completedResult != null && completedResult.Count > 0)
                {
                    // Clearing removes the placeholder. On a later expansion, Items[0] is a
                    // generated node with a null Tag, so no second query is made.
                    treElementDetails.Items.Clear();
                    foreach (KeyValuePair<string, List<string>> pair in completedResult)
                    {
                        TreeViewItem projectNode = new TreeViewItem();
                        projectNode.Header = pair.Key;
                        projectNode.FontWeight = FontWeights.Bold;

                        treElementDetails.Items.Add(projectNode);
                        foreach (string dialogName in pair.Value)
                        {
                            TreeViewItem dialogNode = new TreeViewItem();
                            dialogNode.Header = dialogName;
                            dialogNode.FontWeight = FontWeights.Normal;

                            projectNode.Items.Add(dialogNode);
                        }
                    }
                }
                else
                {
                    // Node not expanded, so set the tag to null next time expansion is clicked doesn't expand again
                    defaultNode.Tag = null;
                }
            };

            this.SetStatus("Loading...", true);
            workerResourceUsage.RunWorkerAsync();
        }
        #endregion

        #region SelectResources
        private void CanExecuteSelectAll(object sender, CanExecuteRoutedEventArgs e)
        {
            // Select-all is enabled only once the window has loaded and the grid has rows.
            e.CanExecute = this.IsLoaded && this.lstGrid.HasItems;
        }
        private void SelectAllResources(object sender, ExecutedRoutedEventArgs e)
        {
            this.lstGrid.SelectAll();
        }

        #endregion

        #region ColumnSorting
        private void OnColumnHeaderClick(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is GridViewColumnHeader)
            {
                GridViewColumn column = (e.OriginalSource as GridViewColumnHeader).Column;
                // Clicks before the duplicates have loaded find no table to sort and are ignored.
                if (column == null || !(this.lstGrid.DataContext is DataTable))
                {
                    return;
                }
                // The sort key is the column's binding path, or the cell template's DataType text
                // for template columns; an empty key ends the handler.
                string headerClicked = (column.DisplayMemberBinding != null ? (column.DisplayMemberBinding as Binding).Path.Path : (column.CellTemplate.DataType ?? string.Empty).ToString());
                if (headerClicked.Length == 0)
                {
                    return;
                }

                // Clicks cycle the sort from ascending to descending to unsorted, and the header
                // template shows the current state.
                if (column.HeaderTemplate == this.ascSorted)
                {
                    // Three clicks on the same column give "en ASC", then "en DESC", then an empty
                    // sort string that restores the table's own order.
                    column.HeaderTemplate = this.descSorted;
                    (this.lstGrid.DataContext as DataTable).DefaultView.Sort = headerClicked + " DESC";
                }
                else if (column.HeaderTemplate == this.descSorted)
                {
                    column.HeaderTemplate = null;
                    (this.lstGrid.DataContext as DataTable).DefaultView.Sort = "";

                }
                else
                {
                    column.HeaderTemplate = this.ascSorted;
                    (this.lstGrid.DataContext as DataTable).DefaultView.Sort = headerClicked + " ASC";
                }
            }
        }
        #endregion

        #region EditAndDelete
        private void CanEditOrDelete(object sender, CanExecuteRoutedEventArgs e)
        {
            // Edit and delete need a selected value.
            e.CanExecute = this.IsLoaded && this.lstGrid.SelectedValue != null;
        }

        private void FireEditResource(object sender, RoutedEventArgs e)
        {
            if (this.lstGrid.SelectedValue != null)
            {
                // With a null target, the command is routed from the element that has keyboard
                // focus.
                RenreNorCommands.Edit.Execute(null, null);
            }
        }

        private void EditResource(object sender, ExecutedRoutedEventArgs e)
        {
            int resourceId = -1;
            // SelectedValue is converted to text and parsed; a non-integer value shows an alert
            // and nothing opens.
            if (!int.TryParse(lstGrid.SelectedValue.ToString(), out resourceId))
            {

                DialogBox.ShowAlert(this, "Error #459: Invalid resource", "Error");
                return;
            }

            WinAddResource winAddResource = new WinAddResource(resourceId);

            winAddResource.Owner = this;
            winAddResource.ShowDialog();

            // The reload runs after the edit dialog closes, whether or not anything was saved.
            this.FindDuplicates();
        }

        private void DeleteResource(object sender, ExecutedRoutedEventArgs e)
        {
            if (lstGrid.SelectedItem == null)
            {
                return;
            }

            List<int> resourcesToDelete = new List<int>();

            foreach (DataRowView drv in this.lstGrid.SelectedItems)
            {
                try
                {
                    // Column 2 is read as the usage count and column 0 as the ID. A row in use
                    // gets its own alert and is skipped.
                    int usageCount = int.Parse(drv.Row.ItemArray[2].ToString());
                    int id = int.Parse(drv.Row.ItemArray[0].ToString());

                    if (usageCount > 0)
                    {
                        DialogBox.ShowAlert(this, String.Format("Resource #{0} is currently in use and must be merged with another translation before deletion.", id), "Error");
                    }
                    else
                    {
                        resourcesToDelete.Add(id);
                    }
                }
                catch
                {                   
                    // A row whose values fail to parse is reported and skipped, and the loop
                    // carries on with the rest of the selection.
                    DialogBox.ShowAlert(this, "Error deleting resource", "Error");
                }
            }

            // The worker is always built, but it only runs if at least one row passed and the user
            // confirms.
            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
            worker.DoWork += (s, dwe) =>
            {
                RenreNorDAL.DeleteResources(resourcesToDelete);
            };

            worker.RunWorkerCompleted += (s, rwe) =>
            {
                this.SetStatus(null, false);

                if (rwe.Error != null)
                {
                    DialogBox.ShowAlert(this, rwe.Error.Message, "Error");
                }
                this.FindDuplicates();
            };

            if (resourcesToDelete.Count > 0)
            {
                // One ID gives "1 resource will be deleted."; three give "3 resources". No is the
                // default button, so a stray Enter cancels.
                if (DialogBox.Show(this, String.Format("{0} {1} will be deleted.\n\nAre you sure?", resourcesToDelete.Count.ToString(), resourcesToDelete.Count == 1 ? "resource" : "resources"), "Confirm Delete", DialogBox.DialogBoxType.YesNo, DialogBox.DialogBoxIcon.Warning, DialogBox.DialogBoxButton.No) == DialogBox.DialogBoxButton.Yes)
                {
                    worker.RunWorkerAsync();
                    // The status is set after the start call. The completion handler is raised on
                    // the UI thread, so it cannot run before this handler returns and clears the
                    // status.
                    this.SetStatus("Deleting...", true);
                }
            }
        }
        #endregion

        #region SetStatus
        /// <summary>
        /// Hidden keeps the controls' layout space, so the status bar does not shift when they
        /// appear or disappear. A null message hides the label entirely.
        /// </summary>
        private void SetStatus(string message, bool showProgress)
        {
            this.prgStatus.Visibility = showProgress ? Visibility.Visible : Visibility.Hidden;
            if (message == null)
            {
                this.lblStatus.Visibility = Visibility.Hidden;
            }
            else
            {
                this.lblStatus.Visibility = Visibility.Visible;
                this.lblStatus.Content = message;
            }
        }
        #endregion

        #endregion
    }
}
