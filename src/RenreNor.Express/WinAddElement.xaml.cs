namespace RenreNor.Express
{
    using RenreNor.Core;
    using RenreNor.DAL;
    using RenreNor.Express.Validators;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Interaction logic for WinAddElement.xaml
    /// </summary>
    public partial class WinAddElement : Window
    {
        /// <summary>
        /// Delegate used to execute when the list of available resources changes
        /// </summary>
        /// <param name="focusGrid">True to focus the grid, otherwise false</param>
        public delegate void ResourcesChangedDelegate(bool focusGrid);

        /// <summary>
        /// Delegate used to pass the request to move an element
        /// </summary>
        public delegate ObservableElement MoveDelegate(RoutedUICommand direction);

        /// <summary>
        /// Delegate used to determine if an element can be moved
        /// </summary>
        public delegate bool CanMoveDelegate(RoutedUICommand direction);

        /// <summary>
        /// Triggered when the resoure lists need to be refreshed
        /// </summary>
        public event ResourcesChangedDelegate ResourcesChanged;

        /// <summary>
        /// Executes the <see cref="CanMove"/> delegate for the specified direction
        /// </summary>
        public event CanMoveDelegate CanMove;

        /// <summary>
        /// Executes the <see cref="Move"/> delegate for the specified direction
        /// </summary>
        public event MoveDelegate Move;

        /// <summary>
        /// Indicates we're editing an existing element rather than adding a new one
        /// </summary>
        private bool editing = false;
        /// <summary>
        /// background worker for lengthy operations outside the UI thread
        /// </summary>
        private BackgroundWorker worker;
        /// <summary>
        /// The control used to enter text in the default language
        /// </summary>
        private TranslationInput defaultLanguageInput;
        /// <summary>
        /// List of bundles
        /// </summary>
        private ObservableSortedDictionary<string, string> bundles;
        /// <summary>
        /// List of languages
        /// </summary>
        private ObservableSortedDictionary<string, CultureInfo> languages;
        /// <summary>
        /// List of resources
        /// </summary>
        private SortedDictionary<int, string> resourceCache;

        /// <summary>
        /// Gets or sets the element.
        /// </summary>
        /// <value>The element.</value>
        public ObservableElement Element
        {
            // The data provider is the DataContext of grdContainer, so setting Element rebinds
            // every field in the form at once.
            get
            {
                return (FindResource("dataProvider") as ObjectDataProvider).ObjectInstance as ObservableElement;
            }
            set
            {
                ObjectDataProvider dataProvider = FindResource("dataProvider") as ObjectDataProvider;
                dataProvider.ObjectInstance = value;
            }
        }

        private string defaultLanguage = String.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="WinAddElement"/> class.
        /// </summary>
        /// <param name="bundles">The bundles.</param>
        /// <param name="resourceCache">The resource cache.</param>
        /// <param name="languages">The languages.</param>
        /// <param name="element">The element.</param>
        /// <param name="defaultLanguage">The default language.</param>
        public WinAddElement(ObservableSortedDictionary<string, string> bundles, SortedDictionary<int, string> resourceCache, ObservableSortedDictionary<string, CultureInfo> languages, ObservableElement element, string defaultLanguage)
        {
            this.bundles = bundles;
            this.languages = languages;
            this.resourceCache = resourceCache;

            InitializeComponent();

            // haven't found a better way to bind this
            cboBundle.ItemsSource = bundles;
            cboResource.ItemsSource = resourceCache;

            // A negative ID marks a new element; zero or more means an existing one, which changes
            // the title and the first focused control.
            if (element.ID >= 0)
            {
                editing = true;
                this.Title = "Edit Element";
            }

            Element = element;
            this.defaultLanguage = defaultLanguage;

            // add the input box for the default language
            defaultLanguageInput = new TranslationInput(languages[element.Application.DefaultLanguage]);
            Grid.SetRow(defaultLanguageInput, 5);
            Grid.SetColumn(defaultLanguageInput, 0);
            Grid.SetColumnSpan(defaultLanguageInput, 3);
            // The default-language box follows the resource comment in tab order;
            // PopulateLanguages numbers the other boxes starting from this value.
            defaultLanguageInput.TabIndex = txtResourceComment.TabIndex + 1;
            // jump directly to the default language's box
            KeyBinding goto1 = new KeyBinding(NavigationCommands.GoToPage, new KeyGesture(Key.D1, ModifierKeys.Control, "Ctrl+1")); // rather than show "Ctrl+D1"
            this.InputBindings.Add(goto1);

            // The language code goes into the indexer path, so the box binds to that language's
            // entry in Resource.Translations on whatever resource the data provider holds,
            // including one swapped in later.
            Binding translationBinding = new Binding(String.Format("Resource.Translations[{0}]", defaultLanguage));
            translationBinding.Mode = BindingMode.TwoWay;
            translationBinding.Source = FindResource("dataProvider") as ObjectDataProvider;
            translationBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            defaultLanguageInput.SetBinding(TranslationInput.TranslationProperty, translationBinding);

            defaultLanguageInput.AddBindingRule(new StringValidationRule(0, -1, "The default language must be entered"));

            // this one's required! And should always be expanded
            defaultLanguageInput.Expand();
            defaultLanguageInput.ShowGoogleTranslate = false;
            grdContainer.Children.Add(defaultLanguageInput);

            PopulateLanguages();

            // hide the translations box when there's only one translation available
            if (languages.Count <= 1)
            {
                expTranslations.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Handles the Loaded event of the Window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (editing)
            {
                defaultLanguageInput.FocusTranslation();
            }
            else
            {
                txtElement.Focus();
            }
        }

        /// <summary>
        /// Populates the translations groupbox
        /// </summary>
        private void PopulateLanguages()
        {
            // Clears the boxes built on any earlier call. Any key bindings added on that call stay
            // in InputBindings.
            stkTranslations.Children.RemoveRange(0, stkTranslations.Children.Count);

            IDictionary<string, RBTranslation> translations = Element.Resource.Translations;
            ObjectDataProvider dataProvider = FindResource("dataProvider") as ObjectDataProvider;

            // Every translation box receives this same starting index, because index is taken from
            // input.TabIndex, which is itself index. Tab stops are turned off on these boxes
            // anyway.
            int index = defaultLanguageInput.TabIndex;

            int keyBindingCount = 2;  // start at Ctrl+2, 1 is for default language

            foreach (KeyValuePair<string, RBTranslation> pair in translations)
            {

                // skip default language
                if (pair.Key == defaultLanguage)
                {
                    continue;
                }

                TranslationInput input = new TranslationInput(languages[pair.Key]);
                input.TabIndex = index;
                input.IsTabStop = false;
                input.ShowWordNet = false;

                // jump directly to each language's box
                if (keyBindingCount < 10)
                {
                    // Builds Key.D2 through Key.D9 from the number; the display string shows
                    // "Ctrl+2" instead of "Ctrl+D2".
                    KeyBinding goto2 = new KeyBinding(NavigationCommands.GoToPage, new KeyGesture((Key)Enum.Parse(typeof(Key), "D" + keyBindingCount), ModifierKeys.Control, "Ctrl+" + keyBindingCount)); // rather than show "Ctrl+D2"
                    goto2.CommandParameter = pair.Key;
                    this.InputBindings.Add(goto2);
                    keyBindingCount++;
                }

                index = input.TabIndex + 1;
                Binding translationBinding = new Binding(String.Format("Resource.Translations[{0}]", pair.Key));
                translationBinding.Mode = BindingMode.TwoWay;
                translationBinding.Source = dataProvider;
                translationBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                input.SetBinding(TranslationInput.TranslationProperty, translationBinding);

                input.Margin = new Thickness(0, 2, 0, 2);
                stkTranslations.Children.Add(input);
            }

            // if the element's only got 2 languages, they're probably working with a single translation
            // might as well do them the favor to expand it and everything in it by default
            if (translations.Count == 2)
            {
                expTranslations.IsExpanded = true;
                RenreNorCommands.ExpandAll.Execute(null, this);
            }

            // refresh comments in case the chosen resource changed
            cboResource_SelectionChanged(this, null);

            LoadTranslatorComments();
        }

        /// <summary>
        /// Loads any comments from translators associated with the chosen resource
        /// </summary>
        private void LoadTranslatorComments()
        {
            if (worker != null && worker.IsBusy)
            {
                // Only one worker runs at a time because every later step reuses the same field;
                // waiting here keeps a previous load's results from landing on the element after
                // this one starts.
                while (worker.IsBusy)
                {
                    // Pumping the dispatcher at Background priority lets the running worker's
                    // RunWorkerCompleted handler run on this thread; a plain wait would block that
                    // handler and never end, since IsBusy stays true until it finishes.
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate { }));
                }
            }
            worker = new BackgroundWorker();

            SetStatus("Loading translator comments...");
            // The resource id is read on the UI thread; Element looks up a window resource, which
            // DoWork on a pool thread must not touch.
            int resourceId = Element.Resource.ID;
            worker.DoWork += new DoWorkEventHandler(delegate(object s, DoWorkEventArgs dwe)
            {
                dwe.Result = RenreNorDAL.GetTranslatorComments(resourceId, languages.Keys.ToArray());
            });

            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(delegate(object s, RunWorkerCompletedEventArgs rwe)
            {
                if (rwe.Error != null)
                {
                    DialogBox.Show(rwe.Error.Message, "Error Loading Translator Comments", DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);
                    // On error the status bar is left showing, because SetStatus(null) is skipped.
                    return;
                }
                Dictionary<string, string> comments = rwe.Result as Dictionary<string, string>;
                if (comments != null)
                {
                    foreach (KeyValuePair<string, string> pair in comments)
                    {
                        // Each returned key must already exist in Translations, since the indexer
                        // is used rather than an add; comments are written to the resource that is
                        // current when the load completes.
                        Element.Resource.Translations[pair.Key].Comment = pair.Value;
                    }
                }
                SetStatus(null);
            });

            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Handles the SelectionChanged event of the cboResource control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void cboResource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // do nothing when selection is cleared
            if (cboResource.SelectedValue == null)
            {
                return;
            }

            if (worker != null && worker.IsBusy)
            {
                // Same wait as in LoadTranslatorComments: a pending comments load or save must
                // finish before its worker is replaced, or its completion handler would write into
                // the resource chosen now.
                while (worker.IsBusy)
                {
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate { }));
                }
            }
            worker = new BackgroundWorker();

            // SelectedValue is checked twice, once before and once after the wait, because the
            // dispatcher pumped during the wait can run handlers that clear the selection.
            if (cboResource.SelectedValue == null)
            {
                return;
            }
            WinProgress progress = new WinProgress("Loading resource...", true); // no cancel button
            // The resource id is read on the UI thread; DoWork runs on a pool thread and must not
            // touch the combo box.
            int resourceId = (int)cboResource.SelectedValue;
            worker.DoWork += new DoWorkEventHandler(delegate(object s, DoWorkEventArgs dwe)
            {
                string[] languageKeys = languages.Select(lang => lang.Key).ToArray();
                dwe.Result = new ObservableResource(RenreNorDAL.GetResource(resourceId, languageKeys));
            });

            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(delegate(object s, RunWorkerCompletedEventArgs rwe)
            {
                progress.Close();
                if (rwe.Error != null)
                {
                    DialogBox.Show("Error changing displayed resource: " + rwe.Error.Message, "Error", DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);
                    return;
                }

                ObservableResource resource = rwe.Result as ObservableResource;
                if (resource != null)
                {
                    // Replacing Element.Resource rebinds every translation box through the
                    // "Resource.Translations[code]" paths, so text typed before the load finished
                    // is replaced by the stored values.
                    Element.Resource = resource;
                }
            });

            progress.Show();
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Handles the Executed event of the Save command
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void Save(object sender, ExecutedRoutedEventArgs e)
        {
            // determine if window should be closed after saving
            bool closeWindow = true;
            if (e.Parameter != null)
            {
                // A parameter that does not parse as a bool leaves closeWindow false, since
                // TryParse writes false on failure; only null keeps the default of true.
                bool.TryParse(e.Parameter.ToString(), out closeWindow);
            }

            // only save when everything is valid
            if (!defaultLanguageInput.ValidateInput())
            {
                return;
            }
            // Validation runs in order, and the first failure shows its message, moves focus to
            // the field that failed and stops the save.
            if (String.IsNullOrEmpty(txtElement.Text))
            {
                DialogBox.Show(this, "Element name must be entered", "Error", DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);
                txtElement.Focus();
                return;
            }
            if (String.IsNullOrEmpty(cboBundle.SelectedValue as string))
            {
                DialogBox.Show(this, "A bundle must be selected", "Error", DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);
                cboBundle.Focus();
                return;
            }
            if (cboResource.SelectedValue == null)
            {
                DialogBox.Show(this, "A resource must be selected", "Error", DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);
                cboResource.Focus();
                return;
            }
            if (String.IsNullOrEmpty(Element.Resource.Translations[defaultLanguage].Translation))
            {
                DialogBox.Show(this, "The default language must be entered", "Error", DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);
                defaultLanguageInput.FocusTranslation();
                return;
            }

            if (worker != null && worker.IsBusy)
            {
                while (worker.IsBusy)
                {
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate { }));
                }
            }
            // Both ids are read before the worker starts, because DoWork runs off the UI thread.
            int resourceID = (int)cboResource.SelectedValue;
            string bundleID = cboBundle.SelectedValue.ToString();

            worker = new BackgroundWorker();

            WinProgress progress = new WinProgress("Saving element...", true); // no cancel button
            progress.Owner = this;
            // The element is turned into an RBElement on the UI thread so the background save
            // works on its own snapshot rather than the bound object the user can still edit.
            RBElement ele = Element.ToRBElement();
            worker.DoWork += delegate(object s, DoWorkEventArgs dwe)
            {
                RenreNorDAL.SaveElement(ele, resourceID, bundleID);
            };

            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(delegate(object s, RunWorkerCompletedEventArgs rwe)
            {
                progress.Close();
                if (rwe.Error != null)
                {
                    DialogBox.ShowAlert(this, rwe.Error.Message, "Error");
                    return;
                }
                if (ResourcesChanged != null)
                {
                    // The parameter passed is closeWindow, so the listener is asked to focus its
                    // grid only when this window is going away.
                    ResourcesChanged(closeWindow);
                }
                if (closeWindow)
                {
                    Close();
                }
            });

            progress.Show();
            worker.RunWorkerAsync();

            // When the caller asked to stay open (Save run with false by MoveElement), this loop
            // holds the call until the save completes so the element is not swapped while it is
            // still being written; with the default closeWindow true it returns at once and the
            // window closes from the completion handler.
            if (!closeWindow)
            {
                while (worker.IsBusy)
                {
                    // Pumps the application dispatcher so the save's RunWorkerCompleted can run
                    // while this method is still on the stack.
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate { }));
                }
            }
        }

        /// <summary>
        /// Handles the Executed event of the Close Command
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void CloseWindow(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Sets the status message controls to either display or not
        /// </summary>
        /// <param name="message">The message to display; or null to clear the status</param>
        private void SetStatus(string message)
        {
            if (message == null)
            {
                prgStatus.Visibility = Visibility.Collapsed;
                lblStatus.Visibility = Visibility.Collapsed;
            }
            else
            {
                prgStatus.Visibility = Visibility.Visible;
                lblStatus.Visibility = Visibility.Visible;
                lblStatus.Content = message;
            }
        }

        private void MoveElement(object sender, ExecutedRoutedEventArgs e)
        {
            ObservableElement ele = null;
            if (e.Command == NavigationCommands.NextPage)
            {
                ele = Move(NavigationCommands.NextPage);
            }
            else if (e.Command == NavigationCommands.PreviousPage)
            {
                ele = Move(NavigationCommands.PreviousPage);
            }

            if (ele != null)
            {
                // save any changes before moving
                ApplicationCommands.Save.Execute(false, null);

                // suspend events so it doesn't reload infinitely
                cboResource.SelectionChanged -= new SelectionChangedEventHandler(cboResource_SelectionChanged);
                Element = ele;
                cboResource.SelectionChanged += new SelectionChangedEventHandler(cboResource_SelectionChanged);
                LoadTranslatorComments();
            }
        }

        private void CanMovePrevious(object sender, CanExecuteRoutedEventArgs e)
        {
            // Moving is allowed only after some worker has run and finished; before the first load
            // starts, worker is null and both Previous and Next stay disabled.
            e.CanExecute = CanMove != null
                && worker != null && !worker.IsBusy
                && CanMove(NavigationCommands.PreviousPage);
        }

        private void CanMoveNext(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanMove != null
                && worker != null && !worker.IsBusy
                && CanMove(NavigationCommands.NextPage);
        }

        private void GoToTranslation(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter == null)
            {
                defaultLanguageInput.FocusTranslation();
                return;
            }

            foreach (UIElement control in stkTranslations.Children)
            {
                if (control is TranslationInput)
                {
                    TranslationInput input = control as TranslationInput;
                    if (input.LanguageCode == e.Parameter.ToString())
                    {
                        expTranslations.IsExpanded = true;
                        input.FocusTranslation();
                        // Stops at the first input whose LanguageCode equals the command
                        // parameter; a language beyond Ctrl+9 has no binding, so it is reached
                        // only by tab or mouse.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Automatically translates the resource to the specified languages
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void AutoTranslate(object sender, ExecutedRoutedEventArgs e)
        {
            string googleSourceCode = GoogleTranslator.DotNetCode2GoogleCode(Element.Application.DefaultLanguage);
            string destinationCode = e.Parameter.ToString();
            string googleDestinationCode = GoogleTranslator.DotNetCode2GoogleCode(destinationCode);
            // Trim assumes the default-language translation is not null; whitespace-only text
            // trims to an empty string and returns without any message.
            string textToTranslate = Element.Resource.Translations[Element.Application.DefaultLanguage].Translation.Trim();
            // DotNetCode2GoogleCode returns an empty string for an unsupported code, so an empty
            // result on either side is reported as not supported.
            if (googleSourceCode.Length == 0 || googleDestinationCode.Length == 0)
            {
                DialogBox.ShowAlert(this, "Translation between the specified languages is not supported", "Not Supported");
                return;
            }
            if (textToTranslate.Length == 0)
            {
                return;
            }
            if (textToTranslate.Length > 4800)
            {
                DialogBox.ShowAlert(this, "Only strings up to 4800 characters in length can be translated", "Not Supported");
                return;
            }

            // The box that raised the command is disabled while the request runs and re-enabled in
            // the completion handler, even when the request fails.
            UserControl containingInput = WPFUtils.GetParentOfType(e.OriginalSource as DependencyObject, typeof(TranslationInput)) as UserControl;

            BackgroundWorker autotranslateWorker = new BackgroundWorker();
            autotranslateWorker.DoWork += delegate(object s, DoWorkEventArgs dwe)
            {
                dwe.Result = GoogleTranslator.Translate(textToTranslate, googleSourceCode, googleDestinationCode);
            };

            autotranslateWorker.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs rwe)
            {
                containingInput.IsEnabled = true;
                SetStatus(null);
                if (rwe.Error != null)
                {
                    DialogBox.ShowAlert(this, rwe.Error.Message, "Error translating resource");
                    return;
                }
                if (rwe.Result is GoogleTranslator.TranslationResponse)
                {
                    GoogleTranslator.TranslationResponse result = rwe.Result as GoogleTranslator.TranslationResponse;
                    // A status other than 200 shows an error; for 400 the message names the source
                    // language as not supported.
                    if (result.Status == 200)
                    {
                        Element.Resource.Translations[destinationCode].Translation = result.Data.TranslatedText;
                    }
                    else
                    {
                        DialogBox.ShowAlert(this, String.Format("Error {0}: {1}", result.Status, (result.Status == 400) ? String.Format("{0} translation not supported by {1}\n\n{2}", languages[Element.Application.DefaultLanguage], "Google", result.Details) : result.Details), "Error translating resource");
                    }
                }
            };
            // disable controls
            containingInput.IsEnabled = false;
            SetStatus("Translating...");
            autotranslateWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Looks up the currently selected text in the wordnet database
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void WordNetLookup(object sender, ExecutedRoutedEventArgs e)
        {
            TextBox origin = e.OriginalSource as TextBox;
            UserControl containingInput = WPFUtils.GetParentOfType(origin, typeof(TranslationInput)) as UserControl;
            // If nothing is selected, the whole text of the box is looked up.
            string textToLookup = String.IsNullOrEmpty(origin.SelectedText) ? origin.Text : origin.SelectedText;
            if (textToLookup.Length == 0)
            {
                return;
            }

            BackgroundWorker wordnetLookup = new BackgroundWorker();
            wordnetLookup.DoWork += delegate(object s, DoWorkEventArgs dwe)
            {
                dwe.Result = WordNet.Lookup(textToLookup);
            };

            wordnetLookup.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs rwe)
            {
                containingInput.IsEnabled = true;
                SetStatus(null);
                if (rwe.Error != null)
                {
                    DialogBox.ShowAlert(this, rwe.Error.Message, "Error");
                    return;
                }
                if (rwe.Result is DefinitionCollection)
                {
                    DefinitionCollection result = rwe.Result as DefinitionCollection;
                    if (result.Definitions.Count == 0)
                    {
                        DialogBox.ShowAlert(this, "No definitions found", "Error");
                        return;
                    }

                    WinFlowDocument winDef = new WinFlowDocument("Definition for " + textToLookup, WordNetFormatter.FormatResults(result));
                    winDef.Owner = this;
                    IconBitmapDecoder ibd;
                    try
                    {
                        ibd = new IconBitmapDecoder(new Uri(@"pack://application:,,,/WordNet/Service.ico", UriKind.Absolute), BitmapCreateOptions.None, BitmapCacheOption.Default);
                        winDef.Icon = ibd.Frames[0];
                    }
                    catch { }// ignore when icon can't be loaded for any reason
                    // place definition window in space between this window and the right edge of the user's screen
                    Point location = containingInput.PointToScreen(new Point(0, 0));
                    winDef.Left = location.X + containingInput.ActualWidth + 12;
                    winDef.Top = location.Y;
                    winDef.Show();
                }
            };
            // disable controls
            containingInput.IsEnabled = false;
            SetStatus("Searching...");
            wordnetLookup.RunWorkerAsync();
        }

        /// <summary>
        /// Executed event for the <see cref="RenreNorCommands.FindSimilarResource"/> command
        /// Triggers the logic to find similar resources and presents the matching window
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void FindSimilar(object sender, ExecutedRoutedEventArgs e)
        {
            TextBox origin = e.OriginalSource as TextBox;

            WinFindResource winFindResource = new WinFindResource(new RBTranslation(e.Parameter.ToString(), origin.Text, ""), Element.Application.ID);
            winFindResource.Owner = this;
            winFindResource.AllowNewResource = true;
            winFindResource.ShowDialog();
            // GetValueOrDefault already returns false for a null result, so the HasValue test adds
            // no extra condition.
            if (winFindResource.DialogResult.GetValueOrDefault() && winFindResource.DialogResult.HasValue)
            {
                // A negative SelectedResource means the user chose to create a new resource, so
                // the first combo entry is selected and the search text becomes that language's
                // translation.
                if (winFindResource.SelectedResource >= 0)
                {
                    cboResource.SelectedValue = winFindResource.SelectedResource;
                    // do not write directly into the translations as the resource selection changed will wipe it out when the comments are loaded
                    cboResource_SelectionChanged(this, null);
                }
                else
                {
                    cboResource.SelectedIndex = 0;
                    // The selection change starts a load that replaces the resource; wait for it
                    // so the text goes into the resource that stays.
                    while (worker != null && worker.IsBusy)
                    {
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate { }));
                    }
                    Element.Resource.Translations[winFindResource.SearchLanguage].Translation = winFindResource.SearchText;
                }
            }
        }

        /// <summary>
        /// Handles the Executed event of the ExpandAll command
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void ExpandAll(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (UIElement control in stkTranslations.Children)
            {
                if (control is TranslationInput)
                {
                    (control as TranslationInput).Expand();
                }
            }
        }

        /// <summary>
        /// Handles the Executed event of the ShowFullEditor command
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void ShowFullEditor(object sender, ExecutedRoutedEventArgs e)
        {
            TextBox origin = e.OriginalSource as TextBox;
            if (origin == null)
            {
                return;
            }
            WinFullEditor winFullEditor = new WinFullEditor("Editor", origin.Text);
            winFullEditor.Owner = this;
            winFullEditor.ShowDialog();
            if (winFullEditor.DialogResult.GetValueOrDefault() && winFullEditor.DialogResult.HasValue)
            {
                // this is a touch hokey, but binding explicitly to the parent "Text" dependency
                // property of the control seems to be the only way to refresh when
                // this control fires a property changed event
                origin.Text = winFullEditor.Text;
            }
        }

        /// <summary>
        /// Handles the Executed event of the ShowHelp command
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void ShowHelp(object sender, ExecutedRoutedEventArgs e)
        {
            WPFUtils.OpenHelp("Translating.an.Application.html");
        }

        /// <summary>
        /// Handles the Executed event of the ShowShortcuts command
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void ShowShortcuts(object sender, ExecutedRoutedEventArgs e)
        {
            FlowDocument helpDocument = new FlowDocument();
            List<KeyValuePair<string, string>> values = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Shortcut Key", "Action"),
                new KeyValuePair<string, string>("Alt + Left", "Previous Element"),
                new KeyValuePair<string, string>("Alt + Right", "Next Element"),
                new KeyValuePair<string, string>("Ctrl + S", "Save Element and Close"),
                new KeyValuePair<string, string>("Ctrl + 1", "Jump to default language"),
            };
            int keyBindingCount = 2;  // start at Ctrl+2, 1 is for default language
            foreach (KeyValuePair<string, CultureInfo> pair in languages)
            {
                // The limit and skip rule match PopulateLanguages, so the list shows the same
                // Ctrl+2 to Ctrl+9 assignments. It counts from the languages dictionary, however,
                // so it matches only while the translation keys follow the same order.
                if (keyBindingCount >= 10)
                {
                    break;
                }

                // skip default language
                if (pair.Key == defaultLanguage)
                {
                    continue;
                }

                values.Add(new KeyValuePair<string, string>("Ctrl + " + keyBindingCount, String.Format("Jump to {0} translation", pair.Value.EnglishName)));
                keyBindingCount++;
            }
            helpDocument.Blocks.Add(WPFUtils.GenerateFlowTable(values));
            // Disabling the document stops the table from being edited or selected inside the
            // dialog.
            helpDocument.IsEnabled = false;
            DialogBox.Show(this, helpDocument, "Shortcut Keys", false, DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Information, DialogBox.DialogBoxButton.OK);
        }

        /// <summary>
        /// Shows the window to edit the PO file format comments for the element
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ShowPOEditor(object sender, RoutedEventArgs e)
        {
            WinEditPO editor = new WinEditPO(Element.Comment);
            editor.Owner = this;
            editor.ShowDialog();
            if (editor.DialogResult.GetValueOrDefault() && editor.DialogResult.HasValue)
            {
                // The editor's POData replaces the text of txtComment, whose two-way binding
                // carries it on to the element's Comment.
                this.txtComment.Text = editor.POData;
            }
        }
    }
}
