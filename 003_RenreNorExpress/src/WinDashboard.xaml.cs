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
    }
}
