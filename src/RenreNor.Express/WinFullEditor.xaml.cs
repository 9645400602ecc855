using System.Windows;

namespace RenreNor.Express
{
    /// <summary>
    /// A large text box to edit one text; the caller reads Text after ShowDialog returns true.
    /// </summary>
    public partial class WinFullEditor : Window
    {
        public WinFullEditor(string title, string text)
        {
            InitializeComponent();

            this.Title = title;
            this.txtText.Text = text;
            this.txtText.Focus();
        }

        public string Text
        {
            get { return this.txtText.Text; }
            set { this.txtText.Text = value; }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
