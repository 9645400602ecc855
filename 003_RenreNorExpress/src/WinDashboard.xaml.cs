namespace RenreNor.Express {
    using System;
    using System.Windows;
    using RenreNor.DAL;

    /// <summary>
    /// The main window: lists the applications in the configured database and opens the other
    /// windows, one button and Click handler each. A window that changes the applications or the
    /// configuration calls LoadApplications (after WPFConfiguration.LoadConfig) when it is done.
    /// </summary>
    public partial class WinDashboard : Window {
        public WinDashboard() {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            LoadApplications();
        }

        /// <summary>
        /// Lists the applications, in display-name order, and names the database in the status bar.
        /// </summary>
        public void LoadApplications() {
            lblDatabase.Content = Database.NiceName;
            try {
                lstApplications.ItemsSource = RenreNorDAL.GetApplications(true);
            } catch (Exception ex) {
                lstApplications.ItemsSource = null;
                DialogBox.ShowAlert(this, "Error connecting to the database: " + ex.Message, "Database Error");
            }
        }

        private void OpenSettings(object sender, RoutedEventArgs e) {
            WinOptions options = new WinOptions { Owner = this };
            if (options.ShowDialog() == true) {
                WPFConfiguration.LoadConfig();
                LoadApplications();
            }
        }

        private void OpenAbout(object sender, RoutedEventArgs e) {
            new WinAbout { Owner = this }.ShowDialog();
        }

        private void OpenHelp(object sender, RoutedEventArgs e) {
            WPFUtils.OpenHelp(null);
        }

        private void OpenImport(object sender, RoutedEventArgs e) {
            ShowImport(Core.Constants.DataType.XML);
        }

        private void OpenImportTranslations(object sender, RoutedEventArgs e) {
            ShowImport(Core.Constants.DataType.TranslationDb);
        }

        /// <summary>
        /// The type only preselects WinImport's type list, where the user can also choose to have
        /// it detected; an import can add applications, so they are reloaded.
        /// </summary>
        private void ShowImport(Core.Constants.DataType type) {
            if (new WinImport(type) { Owner = this }.ShowDialog() == true) {
                LoadApplications();
            }
        }

        /// <summary>
        /// Opens WinGenerate for the chosen application, if one is chosen.
        /// </summary>
        private void OpenGenerate(object sender, RoutedEventArgs e) {
            WinGenerate generate = new WinGenerate { Owner = this };
            if (lstApplications.SelectedItem != null) {
                generate.SelectedApplication = new ObservableApplication((Core.RBApplication)lstApplications.SelectedItem);
            }
            generate.ShowDialog();
        }

        private void OpenExportXml(object sender, RoutedEventArgs e) {
            new WinExport(Core.Constants.DataType.xml) { Owner = this }.ShowDialog();
        }

        private void OpenExportExcel(object sender, RoutedEventArgs e) {
            new WinExport(Core.Constants.DataType.excel) { Owner = this }.ShowDialog();
        }

        private void OpenExportRbt(object sender, RoutedEventArgs e) {
            new WinExport(Core.Constants.DataType.rbt) { Owner = this }.ShowDialog();
        }
    }
}
