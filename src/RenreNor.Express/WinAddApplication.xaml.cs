/*
 * A WPF dialog that creates a new application record or edits an existing one, including its
 * languages and bundles. Assigning Application also sets DataContext, which triggers
 * Window_DataContextChanged to rebuild the language lists and load the application's bundles into
 * a local working dictionary. Bundle edits only change that dictionary and each bundle's change
 * mode. Save validates the form, then writes the application and its bundles through RenreNorDAL
 * on a BackgroundWorker while a progress window is shown. Bundle deletion first counts the
 * affected elements in the background, then asks for confirmation.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using RenreNor.Core;
using RenreNor.DAL;
using System.ComponentModel;
using RenreNor.Core.Comparers;
using System.Globalization;

namespace RenreNor.Express
{
    /// <summary>
    /// Interaction logic for WinAddApplication.xaml
    /// </summary>
    public partial class WinAddApplication : Window
    {
        /// <summary>
        /// Chooses which path Save takes: true runs EditApplication and applies each bundle's
        /// change mode; false inserts the application and every bundle.
        /// </summary>
        private Boolean editing;
        private ObservableApplication application = new ObservableApplication();
        /// <summary>
        /// Working copy of the application's bundles. Changes here reach the database only when
        /// Save runs, using each bundle's Mode.
        /// </summary>
        private ObservableSortedDictionary<string, ChangeableBundle> bundles = new ObservableSortedDictionary<string,ChangeableBundle>(new ChangeableBundle.BundleNameComparer(), new ChangeableBundle.BundleNameEqualityComparer());

        #region Properties
        public ObservableApplication Application
        {
            get { return application; }
            // Setting DataContext raises Window_DataContextChanged, which reloads the language
            // lists and the bundles dictionary from the new value.
            set
            {
                application = value;
                DataContext = value;
            }
        }

        public ObservableSortedDictionary<string, ChangeableBundle> Bundles
        {
            get { return bundles; }
        }
        #endregion

        #region Constructors
        public WinAddApplication() 
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so InitializeComponent runs before the passed
        /// application is assigned.
        /// </summary>
        public WinAddApplication(ObservableApplication application) : this()
        {
            this.Application = application;
            this.Title = "Edit Application";
            editing = true;
        }
        #endregion

        #region Events
        /// <summary>
        /// Going through the Application setter, rather than the field, also resets DataContext and
        /// so repopulates the lists for an empty application.
        /// </summary>
        private void Window_Initialized(object sender, EventArgs e)
        {
            Application = new ObservableApplication();
            txtApplicationName.Focus();
        }

        /// <summary>
        /// Only an ObservableApplication is loaded; any other new DataContext value leaves the
        /// lists untouched.
        /// </summary>
        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is ObservableApplication)
            {
                PopulateLanguages();
                // Clearing first discards any pending bundle changes from a previously loaded
                // application, so every loaded bundle starts from a fresh ChangeableBundle.
                bundles.Clear();
                foreach (KeyValuePair<string, string> bundle in application.Bundles)
                {
                    bundles.Add(bundle.Key, new ChangeableBundle(bundle.Key,  bundle.Value));
                }
                lstBundles.ItemsSource = bundles;
            }
        }

        /// <summary>
        /// Checks run in a fixed order and only the first failure is reported and focused. For
        /// example, an empty application name together with a 300-character display name shows only
        /// the application-name message.
        /// </summary>
        private Boolean ValidateApplication()
        {
            Boolean valid = true;

            // Pushes the current text into the bound properties first, because a TextBox normally
            // updates its source only on lost focus, and Save relies on the Application object
            // holding the typed values.
            txtApplicationName.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            txtDisplayName.GetBindingExpression(TextBox.TextProperty).UpdateSource();

            if (String.IsNullOrEmpty(txtApplicationName.Text))
            {
                DialogBox.Show(this, "Application name must be entered",
                                     "Error", DialogBox.DialogBoxType.OK,
                                     DialogBox.DialogBoxIcon.Error);
                txtApplicationName.Focus();
                valid = false;
            }
            else if (String.IsNullOrEmpty(txtDisplayName.Text))
            {
                DialogBox.Show(this, "Display name must be entered",
                                     "Error", DialogBox.DialogBoxType.OK,
                                     DialogBox.DialogBoxIcon.Error);
                txtDisplayName.Focus();
                valid = false;
            }
            else if (txtApplicationName.Text.Length > 255)
            {
                DialogBox.Show(this, "Invalid application name",
                                     "Error", DialogBox.DialogBoxType.OK,
                                     DialogBox.DialogBoxIcon.Error);
                txtApplicationName.Focus();
                valid = false;
            }
            else if (txtDisplayName.Text.Length > 255)
            {
                DialogBox.Show(this, "Invalid display name",
                                     "Error", DialogBox.DialogBoxType.OK,
                                     DialogBox.DialogBoxIcon.Error);
                txtDisplayName.Focus();
                valid = false;
            }
            else if (lstSelectedLanguages.Items.Count == 0)
            {
                DialogBox.Show(this, "At least one language must be added", 
                                     "Error", DialogBox.DialogBoxType.OK, 
                                     DialogBox.DialogBoxIcon.Error);
                // Switches to the first tab so the focused languages list is visible; the bundle
                // check below selects the second tab for the same reason.
                tbcLanguagesBundles.SelectedIndex = 0;
                lstSelectedLanguages.Focus();
                valid = false;
            }
            else if (lstBundles.Items.Count == 0)
            {
                DialogBox.Show(this, "At least one bundle must be added",
                                     "Error", DialogBox.DialogBoxType.OK,
                                     DialogBox.DialogBoxIcon.Error);
                tbcLanguagesBundles.SelectedIndex = 1;
                lstBundles.Focus();
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// Save does nothing unless validation passes. The DAL calls run on a worker thread, and
        /// the outcome is handled in RunWorkerCompleted, which closes the progress window first.
        /// </summary>
        private void Save(object sender, ExecutedRoutedEventArgs e)
        {
            if (!ValidateApplication())
                return;

            BackgroundWorker bg = new BackgroundWorker();
            WinProgress progress = new WinProgress("Saving application...", true);
            progress.Owner = this;
            
            bg.DoWork += new DoWorkEventHandler((s, dwe) =>
            {
                if (editing)
                {
                    RenreNorDAL.EditApplication(Application);

                    // Each bundle is written according to its Mode. Any DAL exception is rethrown
                    // as a RenreNorException carrying the original message, so the completion
                    // handler shows it as rwe.Error.
                    foreach (KeyValuePair<string, ChangeableBundle> bundle in bundles)
                    {
                        RBBundle b = new RBBundle(application.ID, bundle.Value.ID, bundle.Value.Name);
                        try
                        {
                            switch (bundle.Value.Mode)
                            {
                                case ChangeableBundle.ChangeMode.Add:
                                    RenreNorDAL.AddBundle(b);
                                    break;
                                case ChangeableBundle.ChangeMode.Edit:
                                    RenreNorDAL.EditBundle(b);
                                    break;
                                case ChangeableBundle.ChangeMode.Delete:
                                    RenreNorDAL.DeleteBundle(b);
                                    break;
                                case ChangeableBundle.ChangeMode.None:
                                    // This continue applies to the foreach, so bundles with no
                                    // change are skipped without any DAL call.
                                    continue;
                            }
                        }
                        catch (Exception ex)
                        {
                            throw new RenreNorException("Error processing bundle: " + ex.Message);
                        }
                    }
                }
                else
                {
                    // For a new application every bundle is inserted whatever its Mode. The
                    // bundles use application.ID as it stands after AddApplication returns.
                    RenreNorDAL.AddApplication(Application);
                    foreach (KeyValuePair<string, ChangeableBundle> bundle in this.Bundles)
                    {
                        RenreNorDAL.AddBundle(new RBBundle(application.ID, bundle.Value.ID, bundle.Value.Name));
                    }
                }
            });

            // An exception from DoWork arrives here as rwe.Error. In that case the dialog stays
            // open so the user can correct the input and retry.
            bg.RunWorkerCompleted += new RunWorkerCompletedEventHandler((s, rwe) =>
            {
                progress.Close();
                if (rwe.Error != null)
                {
                    DialogBox.Show(this, rwe.Error.Message, "Error", 
                                   DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);
                }
                else
                {
                    // Setting DialogResult lets the ShowDialog caller see that the save succeeded.
                    this.DialogResult = true;
                    this.Close();
                }
            });

            // The progress window is shown before the worker starts, so RunWorkerCompleted always
            // has an open window to close.
            progress.Show();
            bg.RunWorkerAsync();
        }

        private void ShowHelp(object sender, ExecutedRoutedEventArgs e)
        {
            WPFUtils.OpenHelp(@"Adding.an.Application.html");
        }

        private void CloseWindow(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }
        #endregion

        #region Languages
        /// <summary>
        /// Rebuilds all three language controls from application.Languages. It is called after
        /// every language add or remove, so the controls always reflect the current list.
        /// </summary>
        private void PopulateLanguages()
        {
            // Keyed by language code. A code that RenreNor.Core.Utils.GetCultureInfo cannot
            // resolve remains in application.Languages but is left out of both the selected list
            // and the default-language combo.
            ObservableSortedDictionary<string, CultureInfo> cultures = new ObservableSortedDictionary<string, CultureInfo>(new CultureInfoEnglshNameComparer(), new StringEqualityComparer());
            //populate selected languages exclude any invalid
            CultureInfo culture;
            foreach (string c in application.Languages)
            {
                culture = RenreNor.Core.Utils.GetCultureInfo(c);
                if (culture != null)
                    cultures.Add(c, culture);
            }

            lstSelectedLanguages.ItemsSource = cultures;
            // If the stored default language is missing or is not among the resolved cultures, the
            // first entry is selected instead. If no culture resolved, the combo is left as it is.
            cboDefaultLanguage.ItemsSource = cultures;

            //force default language to be a suppoted language
            if (cultures.Count > 0)
                if (application.DefaultLanguage == null || !cultures.ContainsKey(application.DefaultLanguage))
                    cboDefaultLanguage.SelectedIndex = 0;

            //populate remaining languages
            Dictionary<string, string> availableLangs = new Dictionary<string, string>();
            // The available list holds every culture whose code is not already in
            // application.Languages. The invariant culture, whose Name is empty, is excluded.
            foreach (CultureInfo c in CultureInfo.GetCultures(CultureTypes.AllCultures))
            {
                if (c.Name != "" && !application.Languages.Contains(c.Name))
                    availableLangs.Add(c.Name, c.EnglishName);
            }

            //sort available languages by their English name
            var sortedKeys = from key in availableLangs.Keys
                        orderby availableLangs[key]
                        select key;
            // The keys are ordered by EnglishName, and the pairs are copied into a list so the
            // ListBox shows them in that order.
            List<KeyValuePair<string, string>> sortedlangs = new List<KeyValuePair<string, string>>();
            foreach (string key in sortedKeys)
            {
                sortedlangs.Add(new KeyValuePair<string, string>(key, availableLangs[key]));
            }
            lstAvailableLanguages.ItemsSource = sortedlangs;
        }

        /// <summary>
        /// The chosen codes come only from the available list, which excludes codes already
        /// present, so each one added is new to the application.
        /// </summary>
        private void btnAddLanguage_Click(object sender, RoutedEventArgs e)
        {
            if (lstAvailableLanguages.SelectedItems == null || 
                lstAvailableLanguages.SelectedItems.Count == 0)
                return;

            foreach (KeyValuePair<string, string> pair in lstAvailableLanguages.SelectedItems)
            {
                Application.Languages.Add(pair.Key);
            }

            // Repopulating moves the added codes out of the available list and into the selected
            // list.
            PopulateLanguages();
        }

        private void btnRemoveLanguage_Click(object sender, RoutedEventArgs e)
        {
            if (lstSelectedLanguages.SelectedItems == null || 
                lstSelectedLanguages.SelectedItems.Count == 0)
                return;

            // Items in the selected list are code and CultureInfo pairs, so removal uses the code
            // key.
            foreach (KeyValuePair<string, CultureInfo> pair in lstSelectedLanguages.SelectedItems)
            {
                Application.Languages.Remove(pair.Key);
            }

            PopulateLanguages();
        }

        /// <summary>
        /// Allows adding a code that is not offered in the available list. The validation delegate
        /// keeps the dialog open until the input passes.
        /// </summary>
        private void btnCustomLanguage_Click(object sender, RoutedEventArgs e)
        {
            WinInputDialog dlg = new WinInputDialog("Add Language", "Language Code:");
            dlg.Owner = this;

            dlg.ValidateInput += new WinInputDialog.ValidateDelegate(() =>
            {
                // Input is trimmed before the duplicate check and before it is stored, so " fr "
                // is rejected when "fr" is already present.
                if (String.IsNullOrWhiteSpace(dlg.UserInput))
                {
                    DialogBox.Show(dlg, "Language code cannot be blank", 
                                   "Invalid Language", 
                                   DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);
                    return false;
                }
                else if (Application.Languages.Contains(dlg.UserInput.Trim()))
                {
                    DialogBox.Show(dlg, string.Format("Application already contains language code {0}", dlg.UserInput), 
                                   "Invalid Language",
                                   DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);
                    return false;
                }
                return true;                
            });

            // ShowDialog returns a nullable bool, so only an explicit true is treated as success.
            bool? success = dlg.ShowDialog();
            if (success != null && (bool)success)
            {
                Application.Languages.Add(dlg.UserInput.Trim());
                PopulateLanguages();
            }
        }
        #endregion

        #region Bundles
        /// <summary>
        /// Creates a bundle that exists only locally. Mode Add makes Save insert it, and
        /// DeleteBundle can drop it without touching the database.
        /// </summary>
        private void AddBundle(object sender, ExecutedRoutedEventArgs e)
        {

            WinInputDialog dlg = new WinInputDialog("Add Bundle", "Bundle Name:");
            dlg.Owner = this;
           
            bool? success = dlg.ShowDialog();
            if (success != null && (bool)success)
            {
                ChangeableBundle bundle = new ChangeableBundle();
                bundle.Name = dlg.UserInput;
                bundle.Mode = ChangeableBundle.ChangeMode.Add;

                // Keyed by the new bundle's ID, just as loaded bundles are keyed by the keys from
                // application.Bundles.
                bundles.Add(bundle.ID, bundle);
            } 
        }

        /// <summary>
        /// lstBundles is checked for null so the query can be answered even before the named
        /// control is assigned.
        /// </summary>
        private void CanExecuteEditBundle(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = lstBundles != null && lstBundles.SelectedItem != null;
            e.Handled = true;
        }

        /// <summary>
        /// Renames the selected bundle in place.
        /// </summary>
        private void EditBundle(object sender, ExecutedRoutedEventArgs e)
        {
            if (lstBundles.SelectedItem == null)
                return;

            WinInputDialog dlg = new WinInputDialog("Edit Bundle", "Bundle Name:");
            dlg.Owner = this;
            KeyValuePair<string, ChangeableBundle> pair = (KeyValuePair<string, ChangeableBundle>)lstBundles.SelectedItem;
            ChangeableBundle b = pair.Value;
            dlg.UserInput = b.Name;

            bool? success = dlg.ShowDialog();
            if (success != null && (bool)success)
            {
                b.Name = dlg.UserInput;
                // A bundle still marked Add keeps that mode, so Save inserts it with the new name
                // instead of trying to edit a row that does not exist.
                if (b.Mode != ChangeableBundle.ChangeMode.Add)
                    b.Mode = ChangeableBundle.ChangeMode.Edit;

                // The name changes inside the stored object rather than in the dictionary, so the
                // list is refreshed explicitly to show it.
                lstBundles.Items.Refresh();
            }
        }

        private void CanExecuteDeleteBundle(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = lstBundles != null && lstBundles.SelectedItem != null;
            e.Handled = true;
        }

        /// <summary>
        /// Asks the DAL, on a worker thread, how many elements the selected bundles hold, so the
        /// confirmation message can state the count.
        /// </summary>
        private void DeleteBundle(object sender, ExecutedRoutedEventArgs e)
        {
            if (lstBundles.SelectedItem == null)
                return;

            // Copies the selected keys before any change, because removing or re-marking bundles
            // would alter SelectedItems during the loop.
            string[] bundlesToDelete = new string[lstBundles.SelectedItems.Count];
            for (int i = 0; i < bundlesToDelete.Length; i++)
            {
                KeyValuePair<string, ChangeableBundle> p = (KeyValuePair<string, ChangeableBundle>)lstBundles.SelectedItems[i];
                bundlesToDelete[i] = p.Key;
            }

            BackgroundWorker bg = new BackgroundWorker();
            WinProgress progress = new WinProgress("Deleting bundle...", true);
            progress.Owner = this;

            int numElements = 0;

            bg.DoWork += new DoWorkEventHandler((s, dwe) =>
            {
                // numElements is captured by both lambdas. It is written on the worker thread and
                // read only in the completion handler, which runs after DoWork has finished.
                numElements = RenreNorDAL.GetBundleElementCount(bundlesToDelete);
            });
            
            bg.RunWorkerCompleted += new RunWorkerCompletedEventHandler((s, rwe) =>
            { 
                progress.Close();

                if (rwe.Error != null)
                {
                    DialogBox.Show(this, rwe.Error.Message, "Database Error",
                                   DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);                    
                }
                else
                {
                    // For example, 2 bundles holding 1 element gives "Are you sure you want to
                    // delete 2 bundles? 1 element will also be deleted."
                    string message = string.Format("Are you sure you want to delete {0} bundles? {1} {2} will also be deleted.", 
                                             bundlesToDelete.Length, 
                                             numElements, 
                                             (numElements == 1 
                                                ? "element" 
                                                : "elements")
                                             );

                    if (DialogBox.Show(message, "Delete Bundles", DialogBox.DialogBoxType.YesNo,
                                   DialogBox.DialogBoxIcon.Question) == DialogBox.DialogBoxButton.Yes)
                    {
                        // The keys copied above are used, as a removed bundle also leaves SelectedItems.
                        foreach (string key in bundlesToDelete)
                        {
                            // Bundles not yet saved are removed outright. Stored bundles are only
                            // marked Delete, so the DAL deletion happens when Save runs.
                            if (bundles[key].Mode == ChangeableBundle.ChangeMode.Add)
                                bundles.Remove(key);
                            else
                                bundles[key].Mode = ChangeableBundle.ChangeMode.Delete;
                        }
                    }
                }

                // Runs after an error and after a "No" answer as well, so the list is redrawn in
                // every case.
                lstBundles.Items.Refresh();
            });


            progress.Show();
            bg.RunWorkerAsync();                
        }
        #endregion

    }
}
