/*
 * A reusable editor for one language's translation of a resource. The host binds Translation, and
 * the translation and comment boxes write straight back into it through two-way bindings.
 * LanguageCode is usually set from a CultureInfo by the second constructor. It is passed as the
 * command parameter of the find-similar and auto-translate buttons, and it also decides whether
 * the WordNet button may stay visible. Those buttons only raise routed commands aimed at the text
 * boxes, so the enclosing window must bind the commands and do the work. Hosts add validation
 * rules with AddBindingRule and call ValidateInput before they save.
 */
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RenreNor.Core;

namespace RenreNor.Express
{
    /// <summary>
    /// Interaction logic for TranslationInput.xaml
    /// </summary>
    public partial class TranslationInput : UserControl
    {
        #region Bindable properties
        /// <summary>
        /// The host binds this to one entry of a resource's Translations dictionary; the XAML text
        /// boxes bind to its Translation and Comment members.
        /// </summary>
        public static readonly DependencyProperty TranslationProperty = DependencyProperty.Register("Translation", typeof(RBTranslation), typeof(TranslationInput));
        public RBTranslation Translation
        {
            get { return GetValue(TranslationProperty) as RBTranslation; }
            set { SetValue(TranslationProperty, value); }
        }

        public static readonly DependencyProperty ShowGoogleTranslateProperty = DependencyProperty.Register(
            "ShowGoogleTranslate", typeof(bool), typeof(TranslationInput), new PropertyMetadata(true));
        public bool ShowGoogleTranslate
        {
            get { return (bool)GetValue(ShowGoogleTranslateProperty); }
            set { SetValue(ShowGoogleTranslateProperty, value); }
        }

        public static readonly DependencyProperty ShowWordNetProperty = DependencyProperty.Register(
            "ShowWordNet", typeof(bool), typeof(TranslationInput), new PropertyMetadata(true));
        public bool ShowWordNet
        {
            get { return (bool)GetValue(ShowWordNetProperty); }
            set { SetValue(ShowWordNetProperty, value); }
        }

        /// <summary>
        /// Every change of this value runs CheckWordNetSupported.
        /// </summary>
        public static readonly DependencyProperty LanguageCodeProperty = DependencyProperty.Register(
            "LanguageCode", typeof(string), typeof(TranslationInput), new PropertyMetadata(CheckWordNetSupported));
        public string LanguageCode
        {
            get { return (string)GetValue(LanguageCodeProperty); }
            set { SetValue(LanguageCodeProperty, value); }
        }

        /// <summary>
        /// A null code is treated as an empty string. The new visibility is ANDed with the current
        /// one, so once the button is hidden for an unsupported language it stays hidden even if a
        /// later code is supported. A host that sets ShowWordNet to false is likewise never
        /// overridden.
        /// </summary>
        static void CheckWordNetSupported(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            string newValue = (e.NewValue ?? string.Empty).ToString();
            TranslationInput input = sender as TranslationInput;
            input.ShowWordNet = input.ShowWordNet && WordNet.IsLanguageSupported(newValue);
        }
        #endregion

        /// <summary>
        /// Hides the inherited TabIndex so that one number spreads over the inner controls in
        /// visual order. Setting 10 gives the translation box 10, the toggle 11, the four buttons
        /// 12 to 15, the comment box 16, its editor button 17 and the control itself 18, which is
        /// the value the getter then reports.
        /// </summary>
        public new int TabIndex
        {
            get
            {
                return base.TabIndex;
            }
            set
            {
                this.txtTranslation.TabIndex = value;
                this.btnToggleEdit.TabIndex = ++value;
                this.btnFullEditorTranslation.TabIndex = ++value;
                this.btnFindSimilar.TabIndex = ++value;
                this.btnWordNet.TabIndex = ++value;
                this.btnGoogleTranslate.TabIndex = ++value;
                this.txtComment.TabIndex = ++value;
                this.btnFullEditorComment.TabIndex = ++value;

                base.TabIndex = ++value;
            }
        }

        public TranslationInput()
        {
            InitializeComponent();
        }

        public TranslationInput(CultureInfo info)
            : this()
        {
            // This assignment runs the WordNet check and feeds the command parameter of both
            // lookup buttons.
            LanguageCode = info.Name;
            lblEnglishName.Text = info.EnglishName;
            btnFindSimilar.ToolTip = string.Format("Search for similiar translations using the {0} translation", info.EnglishName);
            btnGoogleTranslate.ToolTip = string.Format("Use Google translate to translate the default language into {0}", info.EnglishName);
        }

        public void FocusTranslation()
        {
            txtTranslation.Focus();
        }

        public void AddBindingRule(ValidationRule rule)
        {
            // The rule goes on the binding of the translation text, so WPF applies it as the text
            // changes and ValidateInput can run it again on demand.
            Binding objBinding = txtTranslation.GetBindingExpression(TextBox.TextProperty).ParentBinding;
            objBinding.ValidationRules.Add(rule);
        }

        public bool ValidateInput()
        {
            bool ret = true;

            Binding b = txtTranslation.GetBindingExpression(TextBox.TextProperty).ParentBinding;
            Window win = Window.GetWindow(this);

            // Every rule is checked, not just the first one that fails, so the user may see one
            // error dialog per broken rule; the result is false if any rule failed.
            foreach (ValidationRule rule in b.ValidationRules)
            {
                ValidationResult result = rule.Validate(txtTranslation.Text, CultureInfo.CurrentCulture);

                if (!result.IsValid)
                {
                    DialogBox.Show(win, result.ErrorContent.ToString(), "Error", DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);
                    ret = false;
                }
            }

            if (!ret)
            {
                // Focus goes back to the translation so the user can correct it straight away.
                txtTranslation.Focus();
            }
            return ret;
        }

        public void Expand()
        {
            EditControls.IsExpanded = true;
        }
    }
}
