/*
 * An edit window for one resource, showing one TranslationInput per language plus the resource's
 * own comment. Opened with an id, it loads the resource from the database on a background worker
 * and builds the editors when the load completes. Opened with an existing ObservableResource, it
 * builds the editors at once and then fetches translator comments in the background. The routed
 * commands raised by the editors are handled here: full editor, find similar and machine
 * translation. Save writes the resource back through RenreNorDAL and closes the window on
 * success. SetStatus shows the status bar text and progress bar during each background job.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using RenreNor.Core;
using RenreNor.DAL;

namespace RenreNor.Express
{
    /// <summary>
    /// Interaction logic for WinAddResource.xaml
    /// </summary>
    public partial class WinAddResource : Window
    {
        private ObservableResource resource;
        /// <summary>
        /// The setter also sets DataContext, so the XAML comment box follows whichever resource is
        /// current.
        /// </summary>
        public ObservableResource Resource
        {
            get { return resource; }
            set
            {
                resource = value;
                this.DataContext = resource;
            }
        }

        public WinAddResource(int resourceId)
        {
            InitializeComponent();

            // The field is set directly, so DataContext stays unset until the load completes and
            // the Resource setter runs.
            resource = new ObservableResource();

            if (resourceId > 0)
            {
                resource.ID = resourceId;
            }

            // The load runs asynchronously, so PopulateLanguages first builds editors for this
            // placeholder; the load handler clears them and rebuilds them from the loaded
            // resource.
            LoadResource(resourceId);
            PopulateLanguages();
        }

        public WinAddResource(ObservableResource resource)
        {
            InitializeComponent();

            Resource = resource;
            PopulateLanguages();
            LoadTranslatorComments();
        }

        /// <summary>
        /// A null message hides both the label and the progress bar; any other message shows both.
        /// </summary>
        void SetStatus(string message)
        {
            if (null == message)
            {
                prgStatus.Visibility = lblStatus.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                prgStatus.Visibility = lblStatus.Visibility = System.Windows.Visibility.Visible;
                lblStatus.Content = message;
            }
        }

        private void PopulateLanguages()
        {
            // Existing editors are removed first, so calling this again after a load replaces the
            // editors instead of adding a second set.
            stkTranslations.Children.RemoveRange(0, stkTranslations.Children.Count);

            IDictionary<String, RBTranslation> translations = Resource.Translations;
            TranslationInput editor;
            Binding b;

            foreach (KeyValuePair<String, RBTranslation> translation in translations)
            {
                editor = new TranslationInput(Utils.GetCultureInfo(translation.Key));
                editor.ShowWordNet = false;
                // An indexer path such as Translations[fr-FR], with Source set to the resource,
                // ties each editor to one dictionary entry, so edits land in that entry's
                // RBTranslation.
                b = new Binding(String.Format("Translations[{0}]", translation.Key));
                b.Mode = BindingMode.TwoWay;
                b.Source = Resource;
                editor.SetBinding(TranslationInput.TranslationProperty, b);

                editor.Margin = new System.Windows.Thickness(0, 2, 0, 2);
                stkTranslations.Children.Add(editor);
                // The editors open expanded, so the comment and command buttons are visible
                // without clicking the toggle.
                editor.Expand();
            }
        }

        private void LoadTranslatorComments()
        {
            BackgroundWorker worker = new BackgroundWorker();
            SetStatus("Loading translator comments...");

            // The id and the language keys are read on the UI thread before the worker starts, so
            // the worker queries with a fixed snapshot.
            int resourceId = resource.ID;
            String[] languages = resource.Translations.Select(lang => lang.Key).ToArray();

            worker.DoWork += new DoWorkEventHandler(
                (s, dwe) =>
                {
                    dwe.Result = RenreNorDAL.GetTranslatorComments(resourceId, languages);
                }
            );

            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                (s, rwe) =>
                {
                    SetStatus(null);
                    if (null != rwe.Error)
                    {
                        DialogBox.Show(rwe.Error.Message, "Error Loading Translator Comments", DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);
                    }
                    else
                    {
                        Dictionary<String, String> comments = rwe.Result as Dictionary<String, String>;

                        if (null != comments)
                        {
                            foreach (var c in comments)
                            {
                                // The indexer is used directly, so each returned key must be one
                                // of the requested languages. Setting Comment updates the bound
                                // comment boxes.
                                Resource.Translations[c.Key].Comment = c.Value;
                            }
                        }
                        SetStatus(null);
                    }
                }
            );
            worker.RunWorkerAsync();
        }

        private void LoadResource(int resourceId)
        {
            BackgroundWorker worker = new BackgroundWorker();
            SetStatus("Loading resource...");

            worker.DoWork += new DoWorkEventHandler(
                (s, dwe) =>
                {
                    // The worker only wraps the DAL result; the Resource property and the editors
                    // are replaced later, on the UI thread, in the completion handler.
                    dwe.Result = new ObservableResource(RenreNorDAL.GetResource(resourceId));
                }
            );

            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                (s, rwe) =>
                {
                    SetStatus(null);
                    if (rwe.Error == null && rwe.Result is RBResource)
                    {
                        // Going through the property resets DataContext, and PopulateLanguages
                        // rebuilds the editors for the loaded translations.
                        Resource = rwe.Result as ObservableResource;
                        PopulateLanguages();
                    }
                    else
                    {
                        DialogBox.Show("Error changing displayed resource: " + rwe.Error.Message, "Database Error", DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);
                    }
                }
            );
            worker.RunWorkerAsync(resourceId);
        }

        private void Save(object sender, ExecutedRoutedEventArgs e)
        {
            BackgroundWorker worker = new BackgroundWorker();

            worker.DoWork += new DoWorkEventHandler(
                (s, dwe) =>
                {
                    // The save runs on the worker thread; any exception it throws reaches the
                    // completion handler as rwe.Error.
                    RenreNorDAL.SaveResource(Resource.ToRBResource());
                }
            );

            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                (s, rwe) =>
                {
                    SetStatus(null);
                    if (rwe.Error != null)
                    {
                        // On failure the window stays open with its edits, so the user can try
                        // again.
                        DialogBox.ShowAlert(this, rwe.Error.Message, "Database Error");
                    }
                    else
                    {
                        this.Close();
                    }
                }
            );

            SetStatus("Saving resource...");
            worker.RunWorkerAsync();
        }

        private void CloseWindow(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        private void ShowFullEditor(object sender, ExecutedRoutedEventArgs e)
        {
            // OriginalSource is the TextBox, because each editor button sets its CommandTarget to
            // the translation or the comment box.
            TextBox text = e.OriginalSource as TextBox;

            if (null != text)
            {
                WinFullEditor editor = new WinFullEditor("Editor", text.Text);
                editor.Owner = this;
                editor.ShowDialog();

                if (editor.DialogResult.GetValueOrDefault(false))
                {
                    // Text is copied back only when the dialog returns true. Setting it pushes the
                    // new text through the box's two-way binding into the translation or the
                    // comment.
                    text.Text = editor.Text;
                }
            }
        }

        private void FindSimilar(object sender, ExecutedRoutedEventArgs e)
        {
            TextBox text = e.OriginalSource as TextBox;

            // The parameter is the editor's LanguageCode, so the search starts from an
            // RBTranslation built from that language code and the current text, with an empty
            // comment.
            WinFindResource find = new WinFindResource(new RBTranslation(e.Parameter.ToString(), text.Text, ""), "");
            find.Owner = this;
            find.ShowDialog();
        }

        private void AutoTranslate(object sender, ExecutedRoutedEventArgs e)
        {
            // The text to translate comes from the translation whose key matches the current UI
            // culture name, for example en-US.
            String dotNetSourceCode = System.Globalization.CultureInfo.CurrentUICulture.Name;
            String sourceLanguageName;

            try
            {
                // For en-US this gives English (United States); if the culture lookup throws, the
                // raw code is shown in messages instead.
                sourceLanguageName = System.Globalization.CultureInfo.GetCultureInfo(dotNetSourceCode).EnglishName;
            }
            catch
            {
                sourceLanguageName = dotNetSourceCode;
            }

            if (false == Resource.Translations.ContainsKey(dotNetSourceCode))
            {
                DialogBox.ShowAlert(this, String.Format("{0} translation is not present", sourceLanguageName), "Not Supported");
                return;
            }

            // A conversion that returns an empty string means the language has no Google Translate
            // equivalent, and the check below stops there.
            String googleSourceCode = GoogleTranslator.DotNetCode2GoogleCode(dotNetSourceCode);
            String destinationCode = e.Parameter.ToString();
            String googleDestinationCode = GoogleTranslator.DotNetCode2GoogleCode(destinationCode);
            String textToTranslate = Resource.Translations[dotNetSourceCode].Translation.Trim();

            if (0 == googleSourceCode.Length || 0 == googleDestinationCode.Length)
            {
                DialogBox.ShowAlert(this, "Translation between the specified languages is not supported", "Not Supported");
                return;
            }

            // Text that is empty after trimming is skipped without any message.
            if (0 == textToTranslate.Length)
            {
                return;
            }

            if (textToTranslate.Length > 4800)
            {
                DialogBox.ShowAlert(this, "Only strings up to 4800 characters in length can be translated", "Not Supported");
                return;
            }

            BackgroundWorker worker = new BackgroundWorker();

            worker.DoWork += new DoWorkEventHandler(
                (s, dwe) =>
                {
                    // Exceptions are caught here and their message is stored as the result. The
                    // completion handler can then tell a failure, which is a string, from a
                    // TranslationResponse.
                    try
                    {
                        dwe.Result = GoogleTranslator.Translate(textToTranslate, googleSourceCode, googleDestinationCode);
                    }
                    catch (Exception ex)
                    {
                        dwe.Result = ex.Message;
                    }
                }
            );

            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                (s, rwe) =>
                {
                    if (rwe.Result is GoogleTranslator.TranslationResponse)
                    {
                        GoogleTranslator.TranslationResponse response = rwe.Result as GoogleTranslator.TranslationResponse;

                        if (response.Status == 200)
                        {
                            // Writing into the destination entry updates that language's bound
                            // text box at once; nothing is saved until Save runs.
                            Resource.Translations[destinationCode].Translation = response.Data.TranslatedText;
                        }
                        else
                        {
                            String error = response.Details;
                            if (response.Status == 400)
                            {
                                // For status 400 the message names the source language as the
                                // unsupported one and appends the service's details.
                                error = String.Format("{0} translation not supported by {1}\n\n{2}", sourceLanguageName, "Google", response.Details);
                            }
                            DialogBox.ShowAlert(this, String.Format("Error {0}: {1}", response.Status, error), "Error translating resource");
                        }
                    }
                    else
                    {
                        DialogBox.ShowAlert(this, rwe.Result.ToString(), "Error translating resource");
                    }
                }
            );
            worker.RunWorkerAsync();
        }
    }
}
