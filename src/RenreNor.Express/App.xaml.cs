namespace RenreNor.Express {
    using System.Windows;
    using RenreNor.Express.Properties;

    /// <summary>
    /// Starts the program: the set-up wizard on the first run, then the configuration, then the
    /// dashboard. App.xaml shuts down only explicitly, so closing the wizard does not end the
    /// program; from the dashboard on, closing it does.
    /// </summary>
    public partial class App : Application {
        protected override void OnStartup(StartupEventArgs e) {
            base.OnStartup(e);
            if (Settings.Default.FirstRun) {
                new WinInstaller().ShowDialog();
            }
            WPFConfiguration.LoadConfig();

            MainWindow = new WinDashboard();
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            MainWindow.Show();
        }
    }
}
