using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RenreNor.Core;
using RenreNor.Core.Comparers;

namespace RenreNor.Express
{
    /// <summary>
    /// Interaction logic for WinBulkAddElements.xaml
    /// </summary>
    public partial class WinBulkAddElements : Window
    {
        /// <summary>
        /// A row in the grid; change notification keeps the display template current while the
        /// editing TextBox updates on every keystroke.
        /// </summary>
        class PendingTranslation : INotifyPropertyChanged
        {
            string translation;

            public string Translation
            {
                get { return this.translation; }
                set 
                { 
                    this.translation = value;
                    OnPropertyChanged("Translation");
                }
            }

            public PendingTranslation()
            {
                this.translation = string.Empty;
            }

            public PendingTranslation( string translation )
            {
                this.translation = translation;
            }

            #region INotifyPropertyChanged Members

            public event PropertyChangedEventHandler PropertyChanged;

            protected virtual void OnPropertyChanged( string strPropertyName )
            {
                if( this.PropertyChanged != null )
                {
                    this.PropertyChanged( this, new PropertyChangedEventArgs( strPropertyName ) );
                }
            }

            #endregion
        }

        #region Private Fields

        private ObservableCollection<PendingTranslation> elements;

        #endregion

        #region Public Properties

        /// <summary>
        /// Collection of translations
        /// </summary>
        public ICollection<string> Elements
        {
            get
            {
                // Blank and whitespace-only rows are dropped, but kept entries are returned
                // without trimming. Example: " a ", "  ", "b" gives " a ", "b".
                return (from element in this.elements where element.Translation.Trim().Length > 0 select element.Translation).ToList();
            }
        }

        /// <summary>
        /// Throws if no language is selected; with no recognised culture the combo box is empty.
        /// </summary>
        public string ElementLanguage
        {
            get { return this.cboLanguage.SelectedValue.ToString(); }
        }

        public string Bundle
        {
            get { return this.cboBundle.SelectedValue.ToString(); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Throws for an application without bundles so that Bundle always has a first entry to
        /// select.
        /// </summary>
        public WinBulkAddElements( ObservableApplication app )
        {
            InitializeComponent();
            if( app.Bundles.Count == 0 )
                throw new RenreNorException( "Application contains no bundles" );

            elements = new ObservableCollection<PendingTranslation>();
            this.dgResources.ItemsSource = elements;

            this.DataContext = app;

            ObservableSortedDictionary<string, System.Globalization.CultureInfo> langs =
                new ObservableSortedDictionary<string, System.Globalization.CultureInfo>( new CultureInfoEnglshNameComparer(), new StringEqualityComparer() );

            foreach( string lang in app.Languages )
            {
                // Languages that Utils cannot resolve to a culture are left out of the list.
                System.Globalization.CultureInfo ci = Utils.GetCultureInfo( lang );
                if( ci != null ) langs.Add( lang, ci );
            }

            this.cboLanguage.ItemsSource = langs;
            this.cboLanguage.SelectedValue = app.DefaultLanguage;
            this.cboBundle.SelectedIndex = 0;
        }

        #endregion

        #region Event Handlers



        private void dgResources_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            // Moves editing down to the same column of the next row when Return commits a cell, so
            // entries can be typed one after another.
            if (e.EditAction == DataGridEditAction.Commit)
            {
                // only move forward with our special handling
                // if we're operating in individual cell mode, not rows
                if (dgResources.SelectionUnit == DataGridSelectionUnit.Cell)
                {
                    // only process when Return is pressed
                    if (Keyboard.IsKeyDown(Key.Return) || Keyboard.IsKeyDown(Key.Return))
                    {
                        // Get the column index of the selected cell
                        int currentColIndex = dgResources.Columns.IndexOf(dgResources.CurrentColumn);

                        // Get the index of the row being edited
                        int eRowIndex = dgResources.Items.IndexOf(e.Row.Item);
                        // Get the row that the next cell is in
                        object nextRow = dgResources.Items[eRowIndex + 1];

                        // get a reference to the column we want to set the focus to
                        DataGridColumn newColumn = dgResources.Columns[currentColIndex];

                        // Get the index of the row we want to navigate to
                        int rowIndex = dgResources.Items.IndexOf(nextRow);

                        // Clear the CellInfo collection to remove selection from the currently selected cell
                        dgResources.SelectedCells.Clear();

                        // set the current cell to the same column in the next row
                        dgResources.SelectedCells.Add(new DataGridCellInfo(nextRow, newColumn));

                        // Give the dispatcher a chance to process all the cell refresh work that comes with a new SelectedCell assignment
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (System.Windows.Threading.DispatcherOperationCallback)delegate(object param)
                        {
                            // Now get a reference to the cell so we can set focus to it.
                            DataGridCell cell = DataGridUtils.GetCell(dgResources, rowIndex, currentColIndex);
                            
                            // Give the cell keyboard focus
                            cell.Focus();

                            // we need to start the edit process whenever we move the focus
                            dgResources.BeginEdit();
                            return null;
                        }, null);
                    }
                }
            }
        }

        /// <summary>
        /// Every editing TextBox takes focus and selects its text, so typing replaces the old
        /// value.
        /// </summary>
        private void txt_Initialized( object sender, EventArgs e )
        {
            TextBox txtBox = sender as TextBox;
            if( txtBox != null )
            {
                txtBox.Focus();
                txtBox.SelectAll();
            }
        }

        private void CanAlwaysExecute( object sender, CanExecuteRoutedEventArgs e )
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Moves editing to the last item, the new-row placeholder kept by CanUserAddRows, so
        /// typing adds a row.
        /// </summary>
        private void AddElement( object sender, ExecutedRoutedEventArgs e )
        {
            int colIndex = 0;
            int rowIndex;

            // Relies on the placeholder existing; with no items, index -1 would throw.
            object newRow = this.dgResources.Items[this.dgResources.Items.Count - 1];
            DataGridColumn newColumn = this.dgResources.Columns[colIndex];

            rowIndex = this.dgResources.Items.IndexOf(newRow);

            dgResources.SelectedCells.Clear();

            // set the current cell to the first cell of the last row
            dgResources.SelectedCells.Add(new DataGridCellInfo(newRow, newColumn));

            // Give the dispatcher a chance to process all the cell refresh work that comes with a new SelectedCell assignment
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (System.Windows.Threading.DispatcherOperationCallback)delegate(object param)
            {
                // Now get a reference to the cell so we can set focus to it.
                DataGridCell cell = DataGridUtils.GetCell(dgResources, rowIndex, colIndex);

                // Give the cell keyboard focus
                cell.Focus();

                // we need to start the edit process whenever we move the focus
                dgResources.BeginEdit();
                return null;
            }, null);
        }

        private void DeleteElement( object sender, ExecutedRoutedEventArgs e )
        {
            if( dgResources.SelectedCells.Count == 0 ) return;
            if( DialogBox.Show(
                this,
                "Delete element?",
                "Confirm Deletion",
                DialogBox.DialogBoxType.YesNo, DialogBox.DialogBoxIcon.Question, DialogBox.DialogBoxButton.No ) == DialogBox.DialogBoxButton.Yes )
            {
                // Only the row of the first selected cell is removed, even if several cells are
                // selected.
                PendingTranslation selectedRow = dgResources.SelectedCells[0].Item as PendingTranslation;
                this.elements.Remove( selectedRow );
            }
        }

        private void Save( object sender, ExecutedRoutedEventArgs e )
        {
            // Setting DialogResult already closes a modal window, so the Close call has no further
            // effect there.
            this.DialogResult = true;
            this.Close();
        }

        private void ShowHelp( object sender, ExecutedRoutedEventArgs e )
        {
            WPFUtils.OpenHelp( "Translating.an.Application.html#bulkadd" );
        }

        private void CloseWindow( object sender, ExecutedRoutedEventArgs e )
        {
            this.Close();
        }

        #endregion
    }
}
