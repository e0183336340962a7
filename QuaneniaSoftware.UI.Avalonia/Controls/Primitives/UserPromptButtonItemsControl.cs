using System;
using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives
{
    /// <summary>
    /// Represents the internal items control for the <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptControl" />.
    /// </summary>
    [ToolboxItem(false)]
    public class UserPromptButtonItemsControl : ItemsControl
    {
        private void ClearItemStyledProperties(Control container, object item)
        {
            if (!(container is Button button))
                return;
            MessageBoxResult buttonResult;
            // Only a command assigned by InternalPrepareContainerForItem is removed. Commands a
            // user set on the button are left in place.
            if (!(this.TemplatedParent is UserPromptControl templatedParent) || button.Command != templatedParent.SetResultCommand)
                return;
            button.Command = null;
            // The parameter is cleared only when it still equals the button's own result. A
            // parameter the user set to something else survives recycling.
            if (!Enum.TryParse(button.CommandParameter?.ToString(), out buttonResult))
                return;
            if (buttonResult != UserPromptControl.GetButtonResult(button))
                return;
            button.CommandParameter = null;
        }

        private static Control InternalCreateContainerForItem()
        {
            return new Button();
        }

        private void InternalPrepareContainerForItem(Control container, object item)
        {
            if (!(container is Button button))
                return;
            // An existing command is never replaced, and nothing happens outside a
            // UserPromptControl template.
            if (button.Command != null || !(this.TemplatedParent is UserPromptControl templatedParent))
                return;
            // The result is taken from the button when no parameter was given. Clicking then
            // passes that result to SetResultCommand.
            if (button.CommandParameter == null)
                button.CommandParameter = UserPromptControl.GetButtonResult(button);
            button.Command = templatedParent.SetResultCommand;
        }

        /// <summary>
        /// Undoes the effects of the <see cref="M:Avalonia.Controls.ItemsControl.PrepareContainerForItemOverride(Avalonia.Controls.Control,System.Object,System.Int32)" /> method.
        /// </summary>
        /// <param name="container">The container to clear the item styled properties from.</param>
        protected override void ClearContainerForItemOverride(Control container)
        {
            // This runs before the base clear, while the container still holds the prepared
            // command.
            this.ClearItemStyledProperties(container, container.DataContext);
            base.ClearContainerForItemOverride(container);
        }

        /// <summary>
        /// Creates or identifies the element that is used to display the given item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="index">The index of the item.</param>
        /// <param name="recycleKey">A recycle key if one was provided by <see cref="M:Avalonia.Controls.ItemsControl.NeedsContainerOverride(System.Object,System.Object&)" />, otherwise null.</param>
        /// <returns>The element that can be used to represent the item.</returns>
        protected override Control CreateContainerForItemOverride(
          object item,
          int index,
          object recycleKey)
        {
            return UserPromptButtonItemsControl.InternalCreateContainerForItem();
        }

        /// <summary>
        /// Returns a value indicating whether the specified item needs a container to be displayed.
        /// </summary>
        /// <param name="item">The item to check.</param>
        /// <param name="index">The index of the item.</param>
        /// <param name="recycleKey">
        /// When the method returns, contains a recycle key for that item if a container is required to display it otherwise null.
        /// </param>
        /// <returns>
        /// True if a container is required for the item; otherwise, false.
        /// </returns>
        protected override bool NeedsContainerOverride(
          object item,
          int index,
          out object recycleKey)
        {
            // Items that are already Buttons are used as their own containers, and the prepare and
            // clear logic applies to them as well.
            return base.NeedsContainer<Button>(item, out recycleKey);
        }

        /// <summary>
        /// Returns class-specific <see cref="T:Avalonia.Automation.Peers.AutomationPeer" /> subclass to return in the <see cref="M:Avalonia.Controls.ItemsControl.OnCreateAutomationPeer" /> method.
        /// </summary>
        /// <returns>
        /// A class-specific <see cref="T:Avalonia.Automation.Peers.AutomationPeer" /> subclass that is associated with this <see cref="T:Avalonia.Controls.ItemsControl" />.
        /// </returns>
        protected override global::Avalonia.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
        {
            return new UserPromptButtonItemsControlAutomationPeer(this);
        }

        /// <summary>
        /// Prepares the specified element to display the specified item.
        /// </summary>
        /// <param name="container">The element that is used to display the given item.</param>
        /// <param name="item">The item to display.</param>
        /// <param name="index">The index of the item.</param>
        protected override void PrepareContainerForItemOverride(
          Control container,
          object item,
          int index)
        {
            this.InternalPrepareContainerForItem(container, item);
            base.PrepareContainerForItemOverride(container, item, index);
        }
    }
}
