/*
 * Builds a plain-text copy of the prompt for the clipboard, moves keyboard focus to the default
 * button, and raises the Responding event. DetectAndFocusDefaultButton finds a position in
 * ButtonItems and queues FocusButton, which focuses the matching container from ButtonItemsControl
 * through TryFocusButton. RaiseResponding is called by CoerceResult, so that handlers can replace
 * or cancel a new Result before it is stored.
 */
namespace QuaneniaSoftware.UI.Avalonia.Controls
{
    using System;
    using System.Linq;
    using QuaneniaSoftware.Logging;
    using global::Avalonia.Controls;
    using global::Avalonia.Input;
    using global::Avalonia.Input.Platform;
    using global::Avalonia.Threading;

    /// <inheritdoc />
    public partial class UserPromptControl
    {
        #region Static

        private static readonly Logger Log = LogManager.GetLogger(typeof(UserPromptControl));

        #endregion

        #region Methods

        /// <summary>
        /// Copies the control details to the clipboard.
        /// </summary>
        /// <param name="title">The title text.</param>
        internal void CopyToClipboard(string title)
        {
            // A line of 27 dashes goes before each section of the copied text.
            var separator = new string('-', 27);
            var sb = new System.Text.StringBuilder()
                .AppendLine(separator)
                .AppendLine(title);

            // The header section is written only when a header is set, but the content and button
            // sections are always written.
            if (HasHeader)
                sb.AppendLine(separator).AppendLine(HeaderClipboardText);

            sb.AppendLine(separator).AppendLine(ContentClipboardText)
                .AppendLine(separator).AppendLine(ButtonItemsClipboardText);

            // The check box line begins with "[X]" when checked and "[ ]" otherwise.
            if (HasCheckBoxContent)
                sb.AppendLine(separator).Append($"[{(IsChecked ? "X" : " ")}]  ").AppendLine(CheckBoxContentClipboardText);

            if (HasFooter)
                sb.AppendLine(separator).AppendLine(FooterClipboardText);

            if (HasExpandedInformationContent)
                sb.AppendLine(separator).AppendLine(ExpandedInformationContentClipboardText);

            try
            {
                (global::Avalonia.Controls.TopLevel.GetTopLevel(this)?.Clipboard)?.SetTextAsync(sb.ToString());
            }
            catch (Exception ex)
            {
                Log?.LogError(ex, "Error copying text to the clipboard.");
            }
        }

        /// <summary>
        /// Detects and focuses on the default button.
        /// </summary>
        internal void DetectAndFocusDefaultButton()
        {
            int defaultButtonIndex = -1;
            var buttons = this.ButtonItems?.OfType<Button>();
            if (buttons != null)
            {
                // A button already marked IsDefault takes precedence over a match on
                // DefaultResult.
                Button defaultDialogButton = buttons.FirstOrDefault(x => x.IsDefault);
                if ((defaultDialogButton == null) && (this.DefaultResult != MessageBoxResult.None))
                    defaultDialogButton = buttons.FirstOrDefault(x => (GetButtonResult(x) == this.DefaultResult));

                // The index counts every item in ButtonItems, not just the Buttons.
                if ((defaultDialogButton != null) && (this.ButtonItems != null))
                    defaultButtonIndex = this.ButtonItems.OfType<object>().ToList().IndexOf(defaultDialogButton);
            }

            // When no default is found, -1 is passed as a non-exact index, so FocusButton clamps
            // it to 0 and tries the buttons in order.
            Dispatcher.UIThread.InvokeAsync(() => this.FocusButton(defaultButtonIndex, defaultButtonIndex != -1));
        }

        private void FocusButton(int buttonIndex = 0, bool isExactIndex = false)
        {
            using (Log?.BeginScope())
            {
                int buttonCount = this.ButtonItemsControl?.Items?.Count ?? 0;
                if (buttonCount <= 0)
                    return;

                // With 4 buttons, an exact index of 2 tries only button 2, and a non-exact -1
                // clamps to 0 and 7 clamps to 3.
                int startIndex = isExactIndex ? buttonIndex : Math.Min(Math.Max(0, buttonIndex), buttonCount - 1);
                if ((startIndex < 0) || (startIndex >= buttonCount))
                    return;

                bool isFocused = false;
                // The loop stops at the first focused button, or after one attempt when the index
                // is exact.
                for (int index = startIndex; index < buttonCount; ++index)
                {
                    isFocused = this.TryFocusButton(index);
                    if (isFocused || isExactIndex)
                        break;
                }

                if (isFocused || isExactIndex)
                    return;

                // The search wraps around to the buttons before the start index.
                for (int index = 0; index < startIndex; ++index)
                {
                    if (this.TryFocusButton(index))
                        return;
                }
            }
        }

        private bool TryFocusButton(int buttonIndex)
        {
            bool isFocused = false;
            InputElement inputElement = this.ButtonItemsControl?.ContainerFromIndex(buttonIndex);
            if ((inputElement != null) && inputElement.Focusable)
            {
                inputElement.Focus();
                // Success is read from IsFocused after the Focus call rather than assumed.
                isFocused = inputElement.IsFocused;
            }

            return isFocused;
        }

        private void RaiseResponding(ref object response, out bool cancel)
        {
            cancel = false;

            var handler = this.Responding;
            if (handler == null)
                return;

            var args = new UserPromptResponseEventArgs()
            {
                Response = response
            };
            handler(this, args);

            // If a handler cancels, the response stays unchanged and CoerceResult returns
            // UnsetValue.
            cancel = args.Cancel;
            if (!args.Cancel)
                response = args.Response;
        }

        #endregion
    }
}
