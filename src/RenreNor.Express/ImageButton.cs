using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace RenreNor.Express
{
    /// <summary>
    /// The small command buttons of the toolbars and of TranslationInput. The windows give most of
    /// them only a command and a tool tip, so a button given no content shows its command's text.
    /// </summary>
    public class ImageButton : Button
    {
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            if (Content == null && Command is RoutedUICommand)
            {
                Content = ((RoutedUICommand)Command).Text;
            }
        }
    }
}
