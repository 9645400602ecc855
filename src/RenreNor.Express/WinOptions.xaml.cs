/*
 * Code-behind for the options window: the constructor fills the language list and supplies a
 * default database path, one command handler saves settings and closes the dialog with a true
 * result, and another resets all settings and shuts the application down.
 */
using System.IO;
using System.Windows;
using System.Windows.Input;
using RenreNor.Express.Properties;

namespace RenreNor.Express
{
    /// <summary>
    /// Interaction logic for WinOptions.xaml
    /// </summary>
    public partial class WinOptions : Window
    {
        #region -- Lifetime --

        public WinOptions()
        {
            InitializeComponent();

            // Languages
            this.cboLanguage.ItemsSource = WPFConstants.Languages;

            // Database
            if (Settings.Default.DBPath.Length == 0)
            {
                // An empty path falls back to %AppData%\RenreNor\RenreNor.db3. The
                // value is only kept if settings are saved later.
                Settings.Default.DBPath = Path.Combine(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "RenreNor"), "RenreNor.db3");
            }
        }

        #endregion

        #region -- Event Handlers --

        public void SaveSettings(object sender, ExecutedRoutedEventArgs e)
        {
            // Nothing is saved and the window stays open unless the database selector accepts its
            // input; FirstRun is cleared only on a successful save.
            if (this.databaseSelector.ValidateSettings())
            {
                Settings.Default.FirstRun = false;
                Settings.Default.Save();
                this.DialogResult = true;
                this.Close();
            }
        }

        private void ClearSettings(object sender, ExecutedRoutedEventArgs e)
        {
            // No is the default button, so clearing needs an explicit Yes.
            if (DialogBox.Show(this, "This will clear all settings before closing the application. When you restart RenreNor Express, you will be prompted to setup the application again.\n\nThe database will be unaffected.", "Clear Settings", DialogBox.DialogBoxType.YesNo, DialogBox.DialogBoxIcon.Warning, DialogBox.DialogBoxButton.No)
                == DialogBox.DialogBoxButton.Yes)
            {
                Settings.Default.Reset();
                // Saving right after Reset writes the default values before the application exits.
                Settings.Default.Save();
                Application.Current.Shutdown();
            }
        }

        #endregion
    }
}
