namespace RenreNor.Express {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using RenreNor.Core;
    using RenreNor.Core.Comparers;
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

        /// <summary>
        /// Opens the resources grid of the chosen application, with its bundles (ID to name, in
        /// name order) and every one of its languages, the default among them, as a culture.
        /// </summary>
        private void OpenResources(object sender, RoutedEventArgs e) {
            RBApplication app = lstApplications.SelectedItem as RBApplication;
            if (app == null) {
                DialogBox.ShowAlert(this, "Choose an application first.", "Resources");
                return;
            }
            ObservableSortedDictionary<string, string> bundles = new ObservableSortedDictionary<string, string>(new DictionaryValueComparer());
            foreach (KeyValuePair<string, string> bundle in app.Bundles) {
                bundles.Add(bundle.Key, bundle.Value);
            }
            ObservableSortedDictionary<string, CultureInfo> languages = new ObservableSortedDictionary<string, CultureInfo>(new CultureInfoEnglshNameComparer(), new StringEqualityComparer());
            foreach (string language in app.Languages.Concat(new string[] { app.DefaultLanguage })) {
                CultureInfo culture = Utils.GetCultureInfo(language);
                if (culture != null && !languages.ContainsKey(language)) {
                    languages.Add(language, culture);
                }
            }
            new WinResourcesGrid(new ObservableApplication(app), bundles, languages) { Owner = this }.Show();
        }

        private void OpenApplications(object sender, RoutedEventArgs e) {
            new WinApplications { Owner = this }.ShowDialog();
            LoadApplications();
        }

        private void OpenTemplates(object sender, RoutedEventArgs e) {
            new WinTemplates { Owner = this }.ShowDialog();
            LoadApplications();
        }

        private void OpenSummary(object sender, RoutedEventArgs e) {
            WinSelectApplication select = new WinSelectApplication("Resource Summary", "View Summary", false) { Owner = this };
            if (select.ShowDialog() == true) {
                string[] applicationIds = select.SelectedApplications.Select(app => app.ID).ToArray();
                new WinCompletionSummary(applicationIds, select.IncludeNotInUse) { Owner = this }.Show();
            }
        }

        private void OpenDuplicates(object sender, RoutedEventArgs e) {
            new WinDuplicateResources { Owner = this }.ShowDialog();
        }

        private void OpenUnused(object sender, RoutedEventArgs e) {
            new WinUnusedResources { Owner = this }.ShowDialog();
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
            ShowImport(null);
        }

        private void OpenImportTranslations(object sender, RoutedEventArgs e) {
            ShowImport(Core.Constants.DataType.TranslationDb);
        }

        /// <summary>
        /// The type only preselects WinImport's type list, where null preselects having it
        /// detected; an import can add applications, so they are reloaded.
        /// </summary>
        private void ShowImport(Core.Constants.DataType? type) {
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
