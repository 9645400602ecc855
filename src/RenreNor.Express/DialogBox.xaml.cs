/*
 * Shows a modal WPF message window and returns the button the user picked. Every public static
 * method ends in one of two private constructors, one for plain text and one for a FlowDocument.
 * Both chain to a shared constructor that sets the caption, makes visible only the buttons for the
 * chosen DialogBoxType, marks the default button and loads the icon. The static method then calls
 * ShowDialog, which blocks until AcceptDialog stores the clicked button in result and closes the
 * window, and finally returns Result. Overloads with fewer arguments fill in the caption, icon and
 * default button before forwarding.
 */
namespace RenreNor.Express {
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Documents;

    public partial class DialogBox : Window {
        /// <summary>
        /// Values a dialog can return; AcceptDialog casts the command parameter of the clicked
        /// button to this type.
        /// </summary>
        public enum DialogBoxButton {
            OK, Yes, YesToAll, No, NoToAll, Cancel, Abort, Retry, Ignore
        }
        /// <summary>
        /// Chooses both the title bar icon and the 32-pixel image shown beside the message.
        /// </summary>
        public enum DialogBoxIcon {
            Error, Warning, Information, Question
        }
        /// <summary>
        /// Each value names the set of buttons the constructor makes visible; YesNoAll shows Yes,
        /// No, Yes to all and No to all.
        /// </summary>
        public enum DialogBoxType {
            OK, OKCancel, YesNo, YesNoAll, YesNoCancel, AbortRetryCancel
        }
        // A dialog closed without a button (title bar, Alt+F4) gives Cancel.
        private DialogBoxButton result = DialogBoxButton.Cancel;
        /// <summary>
        /// Read by every static Show method after ShowDialog returns; it holds the last value
        /// AcceptDialog stored.
        /// </summary>
        public DialogBoxButton Result { get { return result; } }

        /// <summary>
        /// Shared setup for both message kinds; the chaining constructors fill in the text or
        /// document afterwards. defaultResult picks the default button only when it names one of
        /// the visible buttons; any other value falls to the last branch of that type's case.
        /// </summary>
        private DialogBox(Window owner, string caption, DialogBoxType type, DialogBoxIcon icon, DialogBoxButton defaultResult) {
            InitializeComponent();
            // An owner that is null or not visible is ignored, so the dialog opens unowned rather
            // than tied to a hidden window.
            if (owner != null && owner.IsVisible)
                this.Owner = owner;
            Title = caption;

            // IsDefault makes Enter press that button. Example: YesNoCancel with defaultResult No
            // shows Yes, No and Cancel and makes No the default; with OK instead, Yes becomes the
            // default because OK matches no branch.
            switch (type) {
                // The OK type ignores defaultResult, since OK is its only button.
                case DialogBoxType.OK:
                    btnOK.Visibility = Visibility.Visible;
                    btnOK.IsDefault = true;
                    break;
                case DialogBoxType.OKCancel:
                    btnOK.Visibility = Visibility.Visible;
                    btnCancel.Visibility = Visibility.Visible;
                    if (defaultResult == DialogBoxButton.Cancel)
                        btnCancel.IsDefault = true;
                    else
                        btnOK.IsDefault = true;
                    break;
                case DialogBoxType.YesNo:
                    btnYes.Visibility = Visibility.Visible;
                    btnNo.Visibility = Visibility.Visible;
                    // Only this case also moves keyboard focus to the default button.
                    if (defaultResult == DialogBoxButton.No) {
                        btnNo.IsDefault = true;
                        btnNo.Focus();
                    } else {
                        btnYes.IsDefault = true;
                        btnYes.Focus();
                    }
                    break;
                case DialogBoxType.YesNoAll:
                    btnYes.Visibility = Visibility.Visible;
                    btnNo.Visibility = Visibility.Visible;
                    btnYesAll.Visibility = Visibility.Visible;
                    btnNoAll.Visibility = Visibility.Visible;
                    if (defaultResult == DialogBoxButton.No) {
                        btnNo.IsDefault = true;
                    } else if (defaultResult == DialogBoxButton.NoToAll) {
                        btnNoAll.IsDefault = true;
                    } else if (defaultResult == DialogBoxButton.YesToAll) {
                        btnYesAll.IsDefault = true;
                    } else {
                        btnYes.IsDefault = true;
                    }
                    break;
                case DialogBoxType.YesNoCancel:
                    btnYes.Visibility = Visibility.Visible;
                    btnNo.Visibility = Visibility.Visible;
                    btnCancel.Visibility = Visibility.Visible;
                    if (defaultResult == DialogBoxButton.Cancel) {
                        btnCancel.IsDefault = true;
                    } else if (defaultResult == DialogBoxButton.No) {
                        btnNo.IsDefault = true;
                    } else {
                        btnYes.IsDefault = true;
                    }
                    break;
                // Here the fallback is Cancel rather than the first button, so a defaultResult of
                // OK or Yes makes Cancel the default.
                case DialogBoxType.AbortRetryCancel:
                    btnAbort.Visibility = Visibility.Visible;
                    btnRetry.Visibility = Visibility.Visible;
                    btnCancel.Visibility = Visibility.Visible;
                    if (defaultResult == DialogBoxButton.Abort) {
                        btnAbort.IsDefault = true;
                    } else if (defaultResult == DialogBoxButton.Retry) {
                        btnRetry.IsDefault = true;
                    } else {
                        btnCancel.IsDefault = true;
                    }
                    break;
            }

            // The .ico is read from an application resource stream for the window icon, and the
            // PNG goes to the image beside the text. A value outside the four members leaves both
            // unset.
            switch (icon) {
                case DialogBoxIcon.Error:
                    this.Icon = BitmapFrame.Create(Application.GetResourceStream(new Uri("pack://application:,,,/Resources/images/error.ico", UriKind.RelativeOrAbsolute)).Stream);
                    img.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/images/error_32.png", UriKind.RelativeOrAbsolute));
                    break;
                case DialogBoxIcon.Information:
                    this.Icon = BitmapFrame.Create(Application.GetResourceStream(new Uri("pack://application:,,,/Resources/images/info.ico", UriKind.RelativeOrAbsolute)).Stream);
                    img.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/images/info_32.png", UriKind.RelativeOrAbsolute));
                    break;
                case DialogBoxIcon.Question:
                    this.Icon = BitmapFrame.Create(Application.GetResourceStream(new Uri("pack://application:,,,/Resources/images/question.ico", UriKind.RelativeOrAbsolute)).Stream);
                    img.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/images/question_32.png", UriKind.RelativeOrAbsolute));
                    break;
                case DialogBoxIcon.Warning:
                    this.Icon = BitmapFrame.Create(Application.GetResourceStream(new Uri("pack://application:,,,/Resources/images/warning.ico", UriKind.RelativeOrAbsolute)).Stream);
                    img.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/images/warning_32.png", UriKind.RelativeOrAbsolute));
                    break;
            }
        }
        /// <summary>
        /// Plain-text form: the shared constructor runs first, then the message goes into
        /// txtMessage.
        /// </summary>
        private DialogBox(Window owner, string messageText, string caption, DialogBoxType type, DialogBoxIcon icon, DialogBoxButton defaultResult)
            : this(owner, caption, type, icon, defaultResult) {
            txtMessage.Text = messageText;
        }
        /// <summary>
        /// Rich form: the document is shown in txtRichMessage and the plain txtMessage is hidden.
        /// </summary>
        private DialogBox(Window owner, FlowDocument doc, string caption, bool paintTextboxBackground, DialogBoxType type, DialogBoxIcon icon, DialogBoxButton defaultResult)
            : this(owner, caption, type, icon, defaultResult) {
            txtRichMessage.Document = doc;
            txtRichMessage.Visibility = Visibility.Visible;
            txtMessage.Visibility = Visibility.Hidden;

            // Default Background Paint
            if (!paintTextboxBackground) {
                txtRichMessage.Background = Brushes.Transparent;
                doc.Background = Brushes.Transparent;
            }
        }
        /// <summary>
        /// Executed handler of a routed command for the dialog buttons. The command parameter must
        /// be a boxed DialogBoxButton, or the cast throws InvalidCastException. Closing the window
        /// lets ShowDialog return in the calling Show method, which then reads Result.
        /// </summary>
        private void AcceptDialog(object sender, ExecutedRoutedEventArgs e) {
            result = (DialogBoxButton)e.Parameter;
            Close();
        }

        // STATIC SHOW METHOD DECLARATION
        #region STATIC SHOW METHOD DECLARATION
        public static DialogBoxButton Show(Window owner, string messageText) {
            return Show(owner, messageText, "Information", DialogBoxType.OK, DialogBoxIcon.Information, DialogBoxButton.OK);
        }
        public static DialogBoxButton Show(Window owner, string messageText, string caption) {
            return Show(owner, messageText, caption, DialogBoxType.OK, DialogBoxIcon.Information, DialogBoxButton.OK);
        }
        /// <summary>
        /// Always passes Retry as the default. Through the constructor's branches this selects OK
        /// for OK and OKCancel, Yes for the three Yes/No types, and Retry for AbortRetryCancel. The
        /// OK types get the information icon, and every other type gets the question icon.
        /// </summary>
        public static DialogBoxButton Show(Window owner, string messageText, string caption, DialogBoxType type) {
            switch (type) {
                case DialogBoxType.OK:
                case DialogBoxType.OKCancel:
                    return Show(owner, messageText, caption, type, DialogBoxIcon.Information, DialogBoxButton.Retry);
                case DialogBoxType.YesNo:
                case DialogBoxType.YesNoAll:
                case DialogBoxType.YesNoCancel:
                    return Show(owner, messageText, caption, type, DialogBoxIcon.Question, DialogBoxButton.Retry);
                default:
                    return Show(owner, messageText, caption, type, DialogBoxIcon.Question, DialogBoxButton.Retry);
            }
        }
        /// <summary>
        /// The default button follows the type: OK for OK and OKCancel, Yes for the three Yes/No
        /// types, and Retry otherwise.
        /// </summary>
        public static DialogBoxButton Show(Window owner, string messageText, string caption, DialogBoxType type, DialogBoxIcon icon) {
            switch (type) {
                case DialogBoxType.OK:
                case DialogBoxType.OKCancel:
                    return Show(owner, messageText, caption, type, icon, DialogBoxButton.OK);
                case DialogBoxType.YesNo:
                case DialogBoxType.YesNoAll:
                case DialogBoxType.YesNoCancel:
                    return Show(owner, messageText, caption, type, icon, DialogBoxButton.Yes);
                default:
                    return Show(owner, messageText, caption, type, icon, DialogBoxButton.Retry);
            }
        }
        /// <summary>
        /// Every text overload ends here. ShowDialog blocks until the window closes. The
        /// constructor has already applied the same owner check.
        /// </summary>
        public static DialogBoxButton Show(Window owner, string messageText, string caption, DialogBoxType type, DialogBoxIcon icon, DialogBoxButton defaultResult) {
            DialogBox _win = new DialogBox(owner, messageText, caption, type, icon, defaultResult);

            if (owner != null && owner.IsVisible)
                _win.Owner = owner;

            _win.ShowDialog();
            return _win.Result;
        }

        /// <summary>
        /// Error icon with a single OK button.
        /// </summary>
        public static DialogBoxButton ShowAlert(Window owner, string messageText, string caption) {
            DialogBox _win = new DialogBox(owner, messageText, caption, DialogBoxType.OK, DialogBoxIcon.Error, DialogBoxButton.OK);

            if (owner != null && owner.IsVisible)
                _win.Owner = owner;

            _win.ShowDialog();
            return _win.Result;
        }
        /// <summary>
        /// Passes true for paintTextboxBackground, so the document keeps its own background.
        /// </summary>
        public static DialogBoxButton ShowAlert(Window owner, FlowDocument doc, string caption) {
            DialogBox _win = new DialogBox(owner, doc, caption, true, DialogBoxType.OK, DialogBoxIcon.Error, DialogBoxButton.OK);

            if (owner != null && owner.IsVisible)
                _win.Owner = owner;

            _win.ShowDialog();
            return _win.Result;
        }
        /// <summary>
        /// With exactly one error, the message is shown as plain text with an OK button. Otherwise,
        /// including an empty Errors list, a FlowDocument is built: a heading paragraph followed by
        /// a List with each error in red. Example: three errors give one heading and three red list
        /// items.
        /// </summary>
        public static DialogBoxButton Show(Window owner, RenreNor.Core.MultipleException exceptions, string caption, DialogBoxIcon icon) {
            if (exceptions.Errors.Count == 1) {
                return DialogBox.Show(owner, exceptions.Errors[0], caption, DialogBoxType.OK, icon);
            } else {
                List list = new List();
                FlowDocument doc = new FlowDocument(new Paragraph(new Run("The following errors were encountered:")));
                foreach (string msg in exceptions.Errors) {
                    ListItem li = new ListItem(new Paragraph(new Run(msg)));
                    li.Foreground = Brushes.Red;
                    list.ListItems.Add(li);
                }
                doc.Blocks.Add(list);

                DialogBox _win = new DialogBox(owner, doc, caption, true, DialogBoxType.OK, icon, DialogBoxButton.OK);
                if (owner != null && owner.IsVisible)
                    _win.Owner = owner;
                _win.ShowDialog();
                return _win.Result;
            }
        }

        /// <summary>
        /// Full FlowDocument form, exposing every constructor option to the caller.
        /// </summary>
        public static DialogBoxButton Show(Window owner, FlowDocument doc, string caption, bool paintTextboxBackground, DialogBoxType type, DialogBoxIcon icon, DialogBoxButton defaultResult) {
            DialogBox _win = new DialogBox(owner, doc, caption, paintTextboxBackground, type, icon, defaultResult);

            if (owner != null && owner.IsVisible)
                _win.Owner = owner;

            _win.ShowDialog();
            return _win.Result;
        }

        /// <summary>
        /// The overloads below take no owner and forward null, so the dialog opens unowned.
        /// Otherwise they pick the same defaults as the owner overloads above.
        /// </summary>
        public static DialogBoxButton Show(string messageText) {
            return DialogBox.Show(null, messageText, "Information", DialogBoxType.OK, DialogBoxIcon.Information, DialogBoxButton.OK);
        }
        public static DialogBoxButton Show(string messageText, string caption) {
            return DialogBox.Show(null, messageText, caption, DialogBoxType.OK, DialogBoxIcon.Information, DialogBoxButton.OK);
        }
        /// <summary>
        /// Same Retry default as the owner overload, with the same outcome for each type.
        /// </summary>
        public static DialogBoxButton Show(string messageText, string caption, DialogBoxType type) {
            switch (type) {
                case DialogBoxType.OK:
                case DialogBoxType.OKCancel:
                    return DialogBox.Show(null, messageText, caption, type, DialogBoxIcon.Information, DialogBoxButton.Retry);
                case DialogBoxType.YesNo:
                case DialogBoxType.YesNoAll:
                case DialogBoxType.YesNoCancel:
                    return DialogBox.Show(null, messageText, caption, type, DialogBoxIcon.Question, DialogBoxButton.Retry);
                default:
                    return DialogBox.Show(null, messageText, caption, type, DialogBoxIcon.Question, DialogBoxButton.Retry);
            }
        }
        public static DialogBoxButton Show(string messageText, string caption, DialogBoxType type, DialogBoxIcon icon) {
            switch (type) {
                case DialogBoxType.OK:
                case DialogBoxType.OKCancel:
                    return DialogBox.Show(null, messageText, caption, type, icon, DialogBoxButton.OK);
                case DialogBoxType.YesNo:
                case DialogBoxType.YesNoAll:
                case DialogBoxType.YesNoCancel:
                    return DialogBox.Show(null, messageText, caption, type, icon, DialogBoxButton.Yes);
                default:
                    return DialogBox.Show(null, messageText, caption, type, icon, DialogBoxButton.Retry);
            }
        }
        public static DialogBoxButton Show(string messageText, string caption, DialogBoxType type, DialogBoxIcon icon, DialogBoxButton defaultResult) {
            return DialogBox.Show(null, messageText, caption, type, icon, defaultResult);
        } 
        #endregion
    }
}
