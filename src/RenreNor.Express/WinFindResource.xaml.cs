/*
 * Lets the user search one language's resource texts and return the ID of the resource picked,
 * through SelectedResource and DialogResult. The constructor fills the language list on a
 * background worker. Once that list is in, it selects the search's language and, when search text
 * was given, runs Search at once. Search runs RenreNorDAL.FindResources on a second worker and
 * disables lstResults while it runs; both CanExecute handlers read that flag, so no new search or
 * selection can start until results arrive.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using RenreNor.Core;
using RenreNor.DAL;

namespace RenreNor.Express
{
    /// <summary>
    /// Finds the resources whose text in a language matches the search text
    /// (RenreNorDAL.FindResources) and lets the user pick one, or a new resource when
    /// AllowNewResource is set.
    /// </summary>
    public partial class WinFindResource : Window
    {
        #region Properties

        /// <summary>
        /// Read by Search's worker thread as well as the UI thread; it is set once in the
        /// constructor and never changed.
        /// </summary>
        private string applicationId;
        private bool allowNewResource;

        /// <summary>
        /// The ID of the chosen resource, or -1 when the user chose a new resource.
        /// </summary>
        public int SelectedResource { get; private set; }

        public string SearchLanguage
        {
            get { return this.cboLanguage.SelectedValue as string; }
        }

        public string SearchText
        {
            get { return this.txtSearch.Text; }
        }

        /// <summary>
        /// Shows the "New Resource" button; set it before the window is shown.
        /// </summary>
        public bool AllowNewResource
        {
            get { return this.allowNewResource; }
            set
            {
                this.allowNewResource = value;
                this.btnNew.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Searches the application's resources, in its languages, starting with its default
        /// language.
        /// </summary>
        public WinFindResource(ObservableApplication application)
            : this(new RBTranslation(application.DefaultLanguage, string.Empty, string.Empty), application.ID, application.Languages)
        {
        }

        /// <summary>
        /// Searches at once for the given text in the given language, among the resources of the
        /// application, or of all applications when applicationId is empty.
        /// </summary>
        public WinFindResource(RBTranslation search, string applicationId)
            : this(search, applicationId, null)
        {
        }

        private WinFindResource(RBTranslation search, string applicationId, IEnumerable<string> languageCodes)
        {
            InitializeComponent();

            this.applicationId = applicationId;
            // The value also stays -1 when the window is closed without a choice, so callers must
            // check DialogResult before treating -1 as a new resource.
            this.SelectedResource = -1;
            this.txtSearch.Text = search.Translation;

            // Without an application's languages, every language in use is offered.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, dwe) =>
            {
                if (languageCodes == null)
                {
                    dwe.Result = RenreNorDAL.GetUniqueLanguages().ToList();
                }
                else
                {
                    // Codes for which Utils.GetCultureInfo gives null are dropped, and the rest
                    // are sorted by English name; for example "de" and "fr" come out as French,
                    // then German.
                    dwe.Result = languageCodes.Select(code => new KeyValuePair<string, CultureInfo>(code, Utils.GetCultureInfo(code)))
                        .Where(lang => lang.Value != null).OrderBy(lang => lang.Value.EnglishName).ToList();
                }
            };
            worker.RunWorkerCompleted += (s, rwe) =>
            {
                this.txtStatus.Text = null;
                if (rwe.Error != null)
                {
                    DialogBox.ShowAlert(this, "Error loading languages: " + rwe.Error.Message, "Database Error");
                    return;
                }
                this.cboLanguage.ItemsSource = rwe.Result as List<KeyValuePair<string, CultureInfo>>;
                // This must follow ItemsSource, since only a value among the items can be
                // selected; a language not in the list leaves SelectedValue null, and Search then
                // returns without searching.
                this.cboLanguage.SelectedValue = search.LanguageCode;
                if (this.txtSearch.Text.Length > 0)
                {
                    // This call skips CanExecuteSearch; Search never reads its event argument, so
                    // null is accepted.
                    Search(this, null);
                }
            };
            this.txtStatus.Text = "Loading languages...";
            worker.RunWorkerAsync();
        }

        #endregion

        #region Event Handlers

        private void CanExecuteSearch(object sender, CanExecuteRoutedEventArgs e)
        {
            // IsLoaded guards against WPF querying the command while InitializeComponent is still
            // building the window.
            e.CanExecute = this.IsLoaded && this.cboLanguage.SelectedValue != null && this.lstResults.IsEnabled;
        }

        private void Search(object sender, ExecutedRoutedEventArgs e)
        {
            string language = this.SearchLanguage;
            string text = this.SearchText;
            if (language == null)
            {
                return;
            }

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, dwe) =>
            {
                // Language and text are read into locals on the UI thread first, because WPF
                // controls cannot be touched from the worker's thread.
                dwe.Result = RenreNorDAL.FindResources(language, text, this.applicationId);
            };
            worker.RunWorkerCompleted += (s, rwe) =>
            {
                // Re-enabled before the error check, so a failed search does not leave the list
                // and both commands disabled.
                this.lstResults.IsEnabled = true;
                this.txtStatus.Text = null;
                if (rwe.Error != null)
                {
                    DialogBox.ShowAlert(this, "Error finding resources: " + rwe.Error.Message, "Database Error");
                    return;
                }
                DataTable results = rwe.Result as DataTable;
                this.lstResults.DataContext = results;
                // For example, 1 row gives "1 resource found", while 0 or 3 rows give "0 resources
                // found" or "3 resources found".
                this.txtStatus.Text = string.Format("{0} {1} found", results.Rows.Count, results.Rows.Count == 1 ? "resource" : "resources");
                // Makes WPF query CanExecute again now that lstResults is enabled; otherwise the
                // buttons could stay disabled until the next input event.
                CommandManager.InvalidateRequerySuggested();
            };
            this.lstResults.IsEnabled = false;
            this.txtStatus.Text = "Searching...";
            worker.RunWorkerAsync();
        }

        private void CanExecuteSelectResource(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.IsLoaded && this.lstResults.IsEnabled && this.lstResults.SelectedItem != null;
        }

        private void SelectResource(object sender, ExecutedRoutedEventArgs e)
        {
            DataRowView row = this.lstResults.SelectedItem as DataRowView;
            if (row != null)
            {
                // Convert.ToInt32 accepts whatever numeric type the resourceid column of
                // FindResources's table holds.
                this.SelectedResource = Convert.ToInt32(row["resourceid"]);
                this.DialogResult = true;
            }
        }

        private void NewResource(object sender, ExecutedRoutedEventArgs e)
        {
            this.SelectedResource = -1;
            this.DialogResult = true;
        }

        private void lstResults_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click skips CanExecuteSelectResource, so the null check on the row in
            // SelectResource handles the case where nothing is selected.
            SelectResource(sender, null);
        }

        #endregion
    }
}
