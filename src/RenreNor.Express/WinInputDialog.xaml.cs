using System.Windows;
using System.Windows.Controls;

namespace RenreNor.Express
{
    /// <summary>
    /// Interaction logic for WinInputDialog.xaml
    /// </summary>
    public partial class WinInputDialog : Window
    {
        #region Constructors

        /// <summary>
        /// Dialog with one free-text field; the caller reads UserInput after ShowDialog returns
        /// true.
        /// </summary>
        public WinInputDialog( string caption, string message )
        {
            InitializeComponent();

            this.Title = caption;
            this.txtDisplayMessage.Text = message;

            // Focus is requested before the window is shown, so typing can start in the text box
            // as soon as it opens.
            this.txtInput.Focus();
        }

        #endregion

        #region Delegates

        /// <summary>
        /// Returning false keeps the dialog open; any message to the user is up to the handler.
        /// </summary>
        public delegate bool ValidateDelegate();

        public event ValidateDelegate ValidateInput;

        #endregion

        #region Properties

        public string UserInput
        {
            get { return this.txtInput.Text; }
            set { this.txtInput.Text = value; }
        }

        #endregion

        #region Event Handlers

        private void btnOk_Click( object sender, RoutedEventArgs e )
        {
            // If the user provided a validation callback then ensure validation succeeds
            // before closing others this is a simple close
            if( this.ValidateInput != null )
            {
                // With several handlers attached, only the last handler's result decides whether
                // the dialog closes.
                if( this.ValidateInput() )
                {
                    this.DialogResult = true;
                }
            }
            else
            {
                // No validation defined - allowed to close
                this.DialogResult = true;
            }
        }

        #endregion
    }
}
