/*
 * A Button subclass that adds three dependency properties (a Button, a MenuButton and a
 * PlacementMode) for templates, styles or bindings to read. The class has no logic of its own, so
 * how the parts are arranged depends entirely on whatever consumes these properties.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace RenreNor.Express
{
    public class SplitButton : Button
    {
        #region Public Properties

        public static readonly DependencyProperty ButtonProperty =
            DependencyProperty.Register("Button", typeof(Button), typeof(SplitButton));
        public Button Button
        {
            get { return (Button)GetValue( ButtonProperty ); }
            set { SetValue( ButtonProperty, value ); }
        }


        public static readonly DependencyProperty MenuButtonProperty =
            DependencyProperty.Register("MenuButton", typeof(MenuButton), typeof(SplitButton));
        public MenuButton MenuButton
        {
            get { return (MenuButton)GetValue( MenuButtonProperty ); }
            set { SetValue( MenuButtonProperty, value ); }
        }


        /// <summary>
        /// No metadata is given, so WPF's default for the enum applies: its zero value,
        /// PlacementMode.Absolute.
        /// </summary>
        public static readonly DependencyProperty MainButtonLocationProperty =
            DependencyProperty.Register("MainButtonLocation", typeof(PlacementMode), typeof(SplitButton));
        public PlacementMode MainButtonLocation
        {
            get { return (PlacementMode)GetValue( MainButtonLocationProperty ); }
            set { SetValue( MainButtonLocationProperty, value ); }
        }

        #endregion
    }
}
