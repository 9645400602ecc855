/*
 * An about window that fills its version and build-date labels once it has loaded. It opens its
 * hyperlinks with the system's default handler and closes on the Close button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using RenreNor.Core;
using System.Diagnostics;

namespace RenreNor.Express
{
    /// <summary>
    /// Interaction logic for WinAbout.xaml
    /// </summary>
    public partial class WinAbout : Window
    {
        public WinAbout()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            lblVersion.Text = Constants.GetVersion().ToString();
            // The build date is shown in UTC as day without a leading zero, two-digit month,
            // four-digit year and 24-hour time.
            lblDate.Text = Constants.BuildDate.ToUniversalTime().ToString("d/MM/yyyy HH:mm") + " UTC";
        }

        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OpenURL(object sender, RequestNavigateEventArgs e)
        {
            String url = e.Uri.ToString();

            // Empty URIs are ignored; anything else goes to Process.Start, which opens it with the
            // shell's default program.
            if (url.Length > 0)
            {
                Process.Start(url);
            }
        }

        private void valvano_MouseDown(object sender, MouseEventArgs e)
        {
            // The logo is swapped only if a modifier key such as Shift or Ctrl is held during the
            // click.
            if (Keyboard.Modifiers != ModifierKeys.None)
            {
                imgLogo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Resources/images/valvano_cigar.png"));
            }
        }
    }
}
