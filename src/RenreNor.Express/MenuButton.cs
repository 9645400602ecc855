using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace RenreNor.Express
{
    /// <summary>
    /// The drop-down part of a SplitButton: a click opens its ContextMenu below it.
    /// </summary>
    public class MenuButton : Button
    {
        protected override void OnClick()
        {
            base.OnClick();
            if (ContextMenu != null)
            {
                ContextMenu.PlacementTarget = this;
                ContextMenu.Placement = PlacementMode.Bottom;
                ContextMenu.IsOpen = true;
            }
        }
    }
}
