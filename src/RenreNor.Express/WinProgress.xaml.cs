namespace RenreNor.Express {
    using System.Windows;

    /// <summary>
    /// A small busy window with a message; its caller shows it (modeless) while work runs in the
    /// background and closes it when done. It has no cancel button.
    /// </summary>
    public partial class WinProgress : Window {
        public WinProgress(string message, bool indeterminate) {
            InitializeComponent();
            this.txtMessage.Text = message;
            this.prgProgress.IsIndeterminate = indeterminate;
        }
    }
}
