/*
 * Runs a first-start wizard as three tabs: a start page, a database page that hosts a
 * DatabaseSelector, and a finish page. Next and Previous choose what to do from the selected tab's
 * name. On the start page the user can leave at once with a false result. Finish loads the
 * configuration, adds sample data, saves FirstRun as false and closes with a true result.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using RenreNor.DAL;

namespace RenreNor.Express {
    /// <summary>
    /// Interaction logic for WinInstaller.xaml.
    /// </summary>
    public partial class WinInstaller {
        private readonly DatabaseSelector databaseSelector;
        public WinInstaller() {
            InitializeComponent();
            // Puts the database at RenreNor\RenreNor.db3 under the roaming application-data
            // folder. This overwrites any saved path each time the wizard is constructed, before
            // the DatabaseSelector is created.
            Properties.Settings.Default.DBPath = Path.Combine( Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ), "RenreNor" ), "RenreNor.db3" );

            databaseSelector = new DatabaseSelector();
            tbDb.Content = databaseSelector;
        }

        protected void btnPrevious_Click( object sender, RoutedEventArgs e ) {
            // Tab names are lowercased before matching, so the case labels must be written in
            // lower case. On the start tab no case matches, and only the Next label is reset.
            switch ( (tabWizard.SelectedItem as TabItem).Name.ToLower() ) {
                case "tbdb":
                    tbStart.IsSelected = true;
                    btnPrevious.Visibility = Visibility.Hidden;
                    break;
                case "tbfinish":
                    tbDb.IsSelected = true;
                    btnPrevious.Visibility = Visibility.Visible;
                    break;
            }
            // After any backward step the button reads Next again, since only the database step
            // sets it to Finish.
            btnNext.Content = "_Next";
        }

        protected void btnNext_Click( object sender, RoutedEventArgs e ) {
            switch ( (tabWizard.SelectedItem as TabItem).Name.ToLower() ) {
                case "tbstart":
                    // If neither option is checked, nothing happens and the wizard stays on the
                    // start page.
                    if ( radRbt.IsChecked == true ) {
                        Properties.Settings.Default.FirstRun = false;
                        Properties.Settings.Default.Save();

                        DialogResult = false;
                        Close();
                        
                    } else if ( radDb.IsChecked == true ) {
                        tbDb.IsSelected = true;
                        btnNext.Content = "_Next";
                        btnPrevious.Visibility = Visibility.Visible;
                    }
                    break;
                case "tbdb":
                    // The wizard moves on only when the selector's checks pass. Otherwise it stays
                    // on the database page.
                    if ( databaseSelector.ValidateSettings() ) {
                        tbFinish.IsSelected = true;
                        btnNext.Content = "_Finish";
                        btnPrevious.Visibility = Visibility.Visible;
                    }
                    break;
                case "tbfinish":
                    try {
                        // FirstRun is saved as false only after both the configuration load and
                        // the sample data succeed.
                        WPFConfiguration.LoadConfig();

                        RenreNorDAL.AddDummyData();

                        Properties.Settings.Default.FirstRun = false;
                        Properties.Settings.Default.Save();
                        DialogResult = true;
                        Close();
                    } catch ( Exception ex ) {
                        // No is the default button, and it keeps the wizard on the finish page so
                        // Finish can be tried again. Yes closes with a true result but leaves
                        // FirstRun unsaved.
                        if ( DialogBox.Show( this, string.Format( "Error adding sample application: {0}\n\nContinue anyway?", ex.Message ), "Error", DialogBox.DialogBoxType.YesNo, DialogBox.DialogBoxIcon.Error, DialogBox.DialogBoxButton.No ) == DialogBox.DialogBoxButton.Yes ) {
                            DialogResult = true;
                            Close();
                        }
                    }
                    break;
            }
        }

        private void lnkWiki_RequestNavigate( object sender, RequestNavigateEventArgs e ) {
           // Hands the link's URI to the shell, which opens it with the default handler.
           Process.Start( e.Uri.ToString() );
        }

        private void lnkHelpFile_RequestNavigate( object sender, RequestNavigateEventArgs e ) {
            WPFUtils.OpenHelp( null );
        }
    }
}
