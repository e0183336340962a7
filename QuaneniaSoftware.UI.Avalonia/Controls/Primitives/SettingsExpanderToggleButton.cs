using Avalonia.Controls.Primitives;
using Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives
{
    /// <summary>
    /// Represents a <see cref="T:Avalonia.Controls.Primitives.ToggleButton" /> control used within a <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.SettingsExpanderItem" />.
    /// </summary>
    public class SettingsExpanderToggleButton : ToggleButton
    {        
        /// <summary>
        /// Raises the <see cref="E:Avalonia.Controls.Control.KeyDown" /> event.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Key presses are forwarded to the toggle logic only while this button itself has
            // focus. Keys bubbling from focused descendants are ignored.
            if (!this.IsFocused)
                return;
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Raises the <see cref="E:Avalonia.Controls.Control.KeyUp" /> event.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (!this.IsFocused)
                return;
            base.OnKeyUp(e);
        }
    }
}
