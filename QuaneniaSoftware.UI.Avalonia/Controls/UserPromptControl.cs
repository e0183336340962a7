namespace QuaneniaSoftware.UI.Avalonia.Controls
{
    using System;
    using System.Linq;
    using System.Windows.Input;
    using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;
    using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
    using QuaneniaSoftware.UI.Avalonia.Input;
    using global::Avalonia;
    using global::Avalonia.Automation.Peers;
    using global::Avalonia.Controls;
    using global::Avalonia.Controls.Metadata;
    using global::Avalonia.Controls.Primitives;

    /// <summary>
    /// Defines a control used to provide a user interface for performing a prompt when a message box is shown.
    /// </summary>
    [PseudoClasses(":checked")]
    [PseudoClasses(":expanded")]
    [TemplatePart("PART_ButtonItemsControl", typeof(UserPromptButtonItemsControl))]
    public partial class UserPromptControl : HeaderedContentControl
    {
        /// <summary>
        /// Identifies the <see cref="IsChecked"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<bool> IsCheckedProperty = AvaloniaProperty.Register<UserPromptControl, bool>(
            nameof(IsChecked)
        );

        /// <summary>
        /// Identifies the <see cref="IsExpanded"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<bool> IsExpandedProperty = AvaloniaProperty.Register<UserPromptControl, bool>(
            nameof(IsExpanded)
        );

        /// <summary>
        /// Identifies the <see cref="Result"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<object> ResultProperty = AvaloniaProperty.Register<UserPromptControl, object>(
            nameof(Result),
            coerce: CoerceResult
        );

        /// <summary>
        /// Built on first use and then reused, so bindings to SetResultCommand always get the same
        /// command instance.
        /// </summary>
        private ICommand _setResultCommand;
        /// <summary>
        /// Set by the first GotFocus and never cleared, so the default button is focused
        /// automatically at most once per instance.
        /// </summary>
        private bool _hasHandledFirstFocus;

        /// <summary>
        /// Occurs when the control is responding to a clicked button.
        /// </summary>
        public event EventHandler<UserPromptResponseEventArgs> Responding;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserPromptControl"/> class.
        /// </summary>
        public UserPromptControl()
        {
            // License validation runs before any handler or coercion, so an exception it throws
            // stops construction before the control is wired up.
            QuaneniaSoftware.Properties.Fundamentals.AssemblyInfo.Instance.ValidateLicense(this);

            // The handler removes itself after its first call, so only the first focus of the
            // control moves focus to the default button.
            this.GotFocus += OnGotFocus;

            // Coerced values are computed from other properties, so they have to be built once
            // here; otherwise ButtonItems stays null until a related property changes.
            this.CoerceValues();
        }

        /// <summary>
        /// Gets or sets the control that displays the button items.
        /// </summary>
        private UserPromptButtonItemsControl ButtonItemsControl
        {
            get => _buttonItemsControl;
            set => _buttonItemsControl = value;
        }

        /// <summary>
        /// Gets the resolved result.
        /// </summary>
        internal MessageBoxResult? ResultResolved
        {
            get
            {
                // A null Result means no answer has been chosen yet, which is different from an
                // answer of None.
                if (this.Result == null)
                    return null;

                if (this.Result is MessageBoxResult messageBoxResult)
                    return messageBoxResult;
                // An int is cast straight to the enum with no range check, so a number that
                // matches no member still comes back as that raw value.
                if (this.Result is int intValue)
                    return (MessageBoxResult)intValue;
                // This handles results given as text, such as a string command parameter like
                // "Yes" from markup; Enum.TryParse also accepts numeric strings.
                if (Enum.TryParse<MessageBoxResult>(this.Result.ToString(), out var parsed))
                    return parsed;

                // Any other type is treated as a set but unrecognised answer, and None is returned
                // rather than null.
                return MessageBoxResult.None;
            }
        }

        /// <summary>
        /// Gets the command that sets the result.
        /// </summary>
        internal ICommand SetResultCommand => _setResultCommand ??= new DelegateCommand<object>(
            param => this.Result = param,
            param => param != null
        );

        /// <summary>
        /// Gets a value indicating whether closing is allowed.
        /// </summary>
        internal bool IsCloseAllowed => (this.CloseResult.GetValueOrDefault() != MessageBoxResult.None) || (this.ButtonItems?.OfType<object>().Count() == 0);

        /// <summary>
        /// Coerces all properties whose values are resolved from other properties.
        /// </summary>
        private void CoerceValues()
        {
            // Each clipboard text is coerced before the property it reads from. That is safe only
            // because each clipboard coercion reads the current value at call time; a changed
            // source does not recoerce its clipboard text.
            this.CoerceValue(ButtonItemsClipboardTextProperty);
            // ButtonItems has to be coerced before CloseResult, because the close result is
            // inferred from the results of the generated buttons.
            this.CoerceValue(ButtonItemsProperty);
            this.CoerceValue(CloseResultProperty);
            this.CoerceValue(ContentClipboardTextProperty);
            this.CoerceValue(ExpandedInformationContentClipboardTextProperty);
            this.CoerceValue(ExpandedInformationContentProperty);
            this.CoerceValue(FooterClipboardTextProperty);
            this.CoerceValue(FooterProperty);
            this.CoerceValue(HeaderClipboardTextProperty);
            this.CoerceValue(HeaderProperty);
            this.CoerceValue(CheckBoxContentClipboardTextProperty);
            this.CoerceValue(CheckBoxContentProperty);
            this.CoerceValue(StatusImageSourceProperty);
        }

        /// <summary>
        /// Returns a value indicating the custom clipboard text for the button.
        /// </summary>
        /// <param name="obj">The <see cref="AvaloniaObject"/> for which the clipboard text is specified.</param>
        /// <returns>
        /// A <see cref="string"/> containing the custom clipboard text for the button.
        /// </returns>
        /// <remarks>
        /// If no custom clipboard text is specified, the clipboard text is resolved from the content or button result property.
        /// </remarks>
        public static string GetButtonClipboardText(AvaloniaObject obj)
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));
            return obj.GetValue(ButtonClipboardTextProperty);
        }

        /// <summary>
        /// Sets the custom clipboard text for the button.
        /// </summary>
        /// <param name="obj">The <see cref="AvaloniaObject"/> to which the custom clipboard text is specified.</param>
        /// <param name="value">A <see cref="string"/> containing the custom clipboard text for the button.</param>
        /// <remarks>
        /// If no custom clipboard text is specified, the clipboard text is resolved from the content or button result property.
        /// </remarks>
        public static void SetButtonClipboardText(AvaloniaObject obj, string value)
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));
            obj.SetValue(ButtonClipboardTextProperty, value);
        }

        /// <summary>
        /// Returns a value indicating the result that occurs when the button is selected.
        /// </summary>
        /// <param name="obj">The <see cref="AvaloniaObject"/> for which the button result is specified.</param>
        /// <returns>
        /// A <see cref="MessageBoxResult"/> member indicating the result that occurs when the button is selected.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="obj"/> is <see langword="null"/>.
        /// </exception>
        public static MessageBoxResult GetButtonResult(AvaloniaObject obj)
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));
            return obj.GetValue(ButtonResultProperty);
        }

        /// <summary>
        /// Sets the result that occurs when the button is selected.
        /// </summary>
        /// <param name="obj">The <see cref="AvaloniaObject"/> to which the button result is specified.</param>
        /// <param name="value">A <see cref="MessageBoxResult"/> member indicating the result that occurs when the button is selected.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="obj"/> is <see langword="null"/>.
        /// </exception>
        public static void SetButtonResult(AvaloniaObject obj, MessageBoxResult value)
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));
            obj.SetValue(ButtonResultProperty, value);
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new UserPromptControlAutomationPeer(this);
        }

        /// <inheritdoc />
        protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
        {
            base.OnApplyTemplate(e);

            // NameScope.Get throws when the part is missing, so the null check that follows does
            // not make the part optional.
            this.ButtonItemsControl = e.NameScope.Get<UserPromptButtonItemsControl>("PART_ButtonItemsControl");
            if (this.ButtonItemsControl != null)
                this.LogicalChildren.Add(this.ButtonItemsControl);

            // Coerced again after templating so that values depending on the template, such as
            // image resources, are resolved against the applied template.
            this.CoerceValues();
        }
    }
}
