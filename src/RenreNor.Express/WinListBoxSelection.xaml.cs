/*
 * A modal picker that shows a title, a message and a list of strings supplied through the Items
 * dependency property. The caller shows it with ShowDialog and reads SelectedItem only after a
 * true result. A true result is set by the Save command, which is gated on a selection, or by
 * double-clicking a selected item. CloseWindow sets false, and assigning DialogResult closes the
 * dialog either way.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RenreNor.Express
{
    /// <summary>
    /// Interaction logic for WinListBoxSelection.xaml
    /// </summary>
    public partial class WinListBoxSelection : Window
    {
        #region Public Properties

        /// <summary>
        /// Collection of strings to be selected.
        /// </summary>
        public IEnumerable<String> Items
        {
            get { return  this.GetValue( ItemsProperty ) as IEnumerable<String>; }
            set { this.SetValue( ItemsProperty, value ); }
        }

        // Using a DependencyProperty as the backing store for items.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.Register( "Items", typeof( IEnumerable<String> ), typeof( WinListBoxSelection ) );

        public string SelectedItem
        {
            // This throws when nothing is selected, so read it only after the dialog returned
            // true; every path that sets true requires a selection.
            get { return this.lstItems.SelectedItem.ToString(); }
        }

        #endregion

        #region Constructors

        public WinListBoxSelection()
        {
            InitializeComponent();
        }

        public WinListBoxSelection( string title, string message, IEnumerable<String> items )
            : this()
        {
            this.Title = title;
            this.txtMessage.Text = message;
            this.Items = items;
        }

        #endregion

        #region Event Handlers

        private void lstItems_MouseDoubleClick( object sender, MouseEventArgs e )
        {
            // A double-click on empty space leaves the dialog open.
            if( this.lstItems.SelectedItem != null ) this.DialogResult = true;
        }

        private void CanExecuteSave( object sender, CanExecuteRoutedEventArgs e )
        {
            // Save stays disabled until the window is loaded and an item is chosen.
            e.CanExecute = this.IsLoaded && this.lstItems.SelectedItem != null;
        }

        private void Save( object sender, ExecutedRoutedEventArgs e )
        {
            this.DialogResult = true;
        }
        
        private void CloseWindow( object sender, ExecutedRoutedEventArgs e )
        {
            // Setting false lets ShowDialog report a cancel instead of returning null.
            this.DialogResult = false;
        }

        #endregion
    }
}
