using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RenreNor.Core;
using RenreNor.Core.Comparers;
using RenreNor.DAL;

namespace RenreNor.Express
{
    /// <summary>
    /// Lets the user pick applications from the database, then bundles and languages of the
    /// picked ones (WinGenerate, WinExport). The applications are read when it is first shown;
    /// applications chosen before that are picked once they are read.
    /// </summary>
    public partial class ApplicationSelector : UserControl, INotifyPropertyChanged
    {
        public enum SelectionMode
        {
            SingleApplicationBundlesLanguages,
            MultiApplicationBundlesLanguages
        }

        private SelectionMode mode;
        private BackgroundWorker worker;
        private List<ObservableApplication> pendingApplications = new List<ObservableApplication>();

        /// <summary>
        /// Raised with true when the applications start loading and with false when they are in.
        /// </summary>
        public event Action<bool> IsBusy;

        /// <summary>
        /// Raised for SelectedApplications when the choice of applications changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public ApplicationSelector()
            : this(SelectionMode.SingleApplicationBundlesLanguages)
        {
        }

        public ApplicationSelector(SelectionMode mode)
        {
            InitializeComponent();

            this.Mode = mode;
            this.SelectAllOnChange = true;
        }

        /// <summary>
        /// One application or several; bundles and languages are always several.
        /// </summary>
        public SelectionMode Mode
        {
            get { return this.mode; }
            set
            {
                this.mode = value;
                this.lstApplications.SelectionMode = value == SelectionMode.SingleApplicationBundlesLanguages
                    ? System.Windows.Controls.SelectionMode.Single : System.Windows.Controls.SelectionMode.Extended;
            }
        }

        /// <summary>
        /// Whether a change of applications selects all their bundles and languages; otherwise the
        /// bundles and languages still listed stay selected.
        /// </summary>
        public bool SelectAllOnChange { get; set; }

        public List<ObservableApplication> SelectedApplications
        {
            get { return this.lstApplications.SelectedItems.Cast<ObservableApplication>().ToList(); }
            set
            {
                this.pendingApplications = value;
                SelectPendingApplications();
            }
        }

        /// <summary>
        /// Bundle ID to bundle name.
        /// </summary>
        public Dictionary<string, string> SelectedBundles
        {
            get { return this.lstBundles.SelectedItems.Cast<KeyValuePair<string, string>>().ToDictionary(b => b.Key, b => b.Value); }
        }

        /// <summary>
        /// Language code to culture.
        /// </summary>
        public Dictionary<string, CultureInfo> SelectedLanguages
        {
            get { return this.lstLanguages.SelectedItems.Cast<KeyValuePair<string, CultureInfo>>().ToDictionary(l => l.Key, l => l.Value); }
        }

        /// <summary>
        /// Whether an application, a bundle and a language are selected; if not and showErrors is
        /// set, tells the user what is missing.
        /// </summary>
        public bool ValidateSelection(bool showErrors)
        {
            string error = null;
            if (this.lstApplications.SelectedItems.Count == 0)
            {
                error = "An application must be selected";
            }
            else if (this.lstBundles.SelectedItems.Count == 0)
            {
                error = "At least one bundle must be selected";
            }
            else if (this.lstLanguages.SelectedItems.Count == 0)
            {
                error = "At least one language must be selected";
            }
            if (error != null && showErrors)
            {
                DialogBox.ShowAlert(Window.GetWindow(this), error, "Error");
            }
            return error == null;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // A tab raises Loaded each time it shows the control again; the applications are read
            // once.
            if (this.worker != null)
            {
                return;
            }
            this.worker = new BackgroundWorker();
            this.worker.DoWork += (s, dwe) =>
            {
                dwe.Result = RenreNorDAL.GetApplications(true).Select(app => new ObservableApplication(app)).ToList();
            };
            this.worker.RunWorkerCompleted += (s, rwe) =>
            {
                if (this.IsBusy != null)
                {
                    this.IsBusy(false);
                }
                if (rwe.Error != null)
                {
                    DialogBox.ShowAlert(Window.GetWindow(this), "Error connecting to the database: " + rwe.Error.Message, "Database Error");
                    return;
                }
                this.lstApplications.ItemsSource = rwe.Result as List<ObservableApplication>;
                SelectPendingApplications();
            };
            if (this.IsBusy != null)
            {
                this.IsBusy(true);
            }
            this.worker.RunWorkerAsync();
        }

        /// <summary>
        /// Selects the listed applications with the IDs of the chosen ones.
        /// </summary>
        private void SelectPendingApplications()
        {
            this.lstApplications.UnselectAll();
            foreach (ObservableApplication app in this.lstApplications.Items)
            {
                if (this.pendingApplications.Any(pending => pending.ID == app.ID))
                {
                    if (this.mode == SelectionMode.SingleApplicationBundlesLanguages)
                    {
                        this.lstApplications.SelectedItem = app;
                        break;
                    }
                    this.lstApplications.SelectedItems.Add(app);
                }
            }
        }

        /// <summary>
        /// Lists the bundles and languages (the default among them) of the selected applications.
        /// </summary>
        private void lstApplications_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Dictionary<string, string> keptBundles = this.SelectedBundles;
            Dictionary<string, CultureInfo> keptLanguages = this.SelectedLanguages;
            List<ObservableApplication> applications = this.SelectedApplications;

            this.lstBundles.ItemsSource = applications.SelectMany(app => app.Bundles).OrderBy(bundle => bundle.Value).ToList();
            var languages = new ObservableSortedDictionary<string, CultureInfo>(new CultureInfoEnglshNameComparer(), new StringEqualityComparer());
            foreach (string language in applications.SelectMany(app => app.Languages.Concat(new[] { app.DefaultLanguage })))
            {
                languages[language] = Utils.GetCultureInfo(language);
            }
            this.lstLanguages.ItemsSource = languages;

            foreach (object bundle in this.lstBundles.Items)
            {
                if (this.SelectAllOnChange || keptBundles.ContainsKey(((KeyValuePair<string, string>)bundle).Key))
                {
                    this.lstBundles.SelectedItems.Add(bundle);
                }
            }
            foreach (object language in this.lstLanguages.Items)
            {
                if (this.SelectAllOnChange || keptLanguages.ContainsKey(((KeyValuePair<string, CultureInfo>)language).Key))
                {
                    this.lstLanguages.SelectedItems.Add(language);
                }
            }

            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs("SelectedApplications"));
            }
        }
    }
}
