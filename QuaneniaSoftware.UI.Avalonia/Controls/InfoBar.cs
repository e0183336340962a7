using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Metadata;
using Avalonia.Styling;
using QuaneniaSoftware.Properties.Fundamentals;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Media;
using QuaneniaSoftware.UI.Avalonia.Themes;

namespace QuaneniaSoftware.UI.Avalonia.Controls
{
	/// <summary>
	/// Represents a label that includes a title and message.
	/// </summary>
	[TemplatePart("PART_TitleElement", typeof(InputElement))]
	[TemplatePart("PART_MessageElement", typeof(InputElement))]
	[TemplatePart("PART_ActionPresenter", typeof(InputElement))]
	[TemplatePart("PART_IconPresenter", typeof(ContentPresenter))]
	[TemplatePart("PART_ContentPresenter", typeof(ContentPresenter))]
	[TemplatePart("PART_CloseButton", typeof(Button))]
	[PseudoClasses(":wrapped")]
	[PseudoClasses(":information", ":success", ":warning", ":error")]
	public class InfoBar : ContentControl
	{
		private bool hasAction;
		private bool hasContent;
		private bool hasMessage;
		private bool hasTitle;
		private bool isWrapped;
		private Button? closeButton;
		/// <summary>
		/// The field defaults to Programmatic and returns to it after every completed or cancelled
		/// close. A close is reported as CloseButton only while a close-button click is being
		/// processed.
		/// </summary>
		private InfoBarCloseReason closeReason = InfoBarCloseReason.Programmatic;

		/// <summary>
		/// Identifies the <see cref="Action"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<object?> ActionProperty = AvaloniaProperty.Register<InfoBar, object?>(
			nameof(Action));

		/// <summary>
		/// Identifies the <see cref="ActionTemplate"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<IDataTemplate?> ActionTemplateProperty = AvaloniaProperty.Register<InfoBar, IDataTemplate?>(
			nameof(ActionTemplate));

		/// <summary>
		/// Identifies the <see cref="CanClose"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<bool> CanCloseProperty = AvaloniaProperty.Register<InfoBar, bool>(
			nameof(CanClose),
			true);

		/// <summary>
		/// Identifies the <see cref="CloseButtonCommand"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<ICommand?> CloseButtonCommandProperty = AvaloniaProperty.Register<InfoBar, ICommand?>(
			nameof(CloseButtonCommand));

		/// <summary>
		/// Identifies the <see cref="CloseButtonCommandParameter"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<object?> CloseButtonCommandParameterProperty = AvaloniaProperty.Register<InfoBar, object?>(
			nameof(CloseButtonCommandParameter));

		/// <summary>
		/// Identifies the <see cref="CloseButtonTheme"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<ControlTheme?> CloseButtonThemeProperty = AvaloniaProperty.Register<InfoBar, ControlTheme?>(
			nameof(CloseButtonTheme));

		/// <summary>
		/// Identifies the <see cref="HasAction"/> avalonia property.
		/// </summary>
		public static readonly DirectProperty<InfoBar, bool> HasActionProperty = AvaloniaProperty.RegisterDirect<InfoBar, bool>(
			nameof(HasAction),
			c => c.HasAction);

		/// <summary>
		/// Identifies the <see cref="HasContent"/> avalonia property.
		/// </summary>
		public static readonly DirectProperty<InfoBar, bool> HasContentProperty = AvaloniaProperty.RegisterDirect<InfoBar, bool>(
			nameof(HasContent),
			c => c.HasContent);

		/// <summary>
		/// Identifies the <see cref="HasMessage"/> avalonia property.
		/// </summary>
		public static readonly DirectProperty<InfoBar, bool> HasMessageProperty = AvaloniaProperty.RegisterDirect<InfoBar, bool>(
			nameof(HasMessage),
			c => c.HasMessage);

		/// <summary>
		/// Identifies the <see cref="HasTitle"/> avalonia property.
		/// </summary>
		public static readonly DirectProperty<InfoBar, bool> HasTitleProperty = AvaloniaProperty.RegisterDirect<InfoBar, bool>(
			nameof(HasTitle),
			c => c.HasTitle);

		/// <summary>
		/// Identifies the <see cref="HorizontalSpacing"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<double> HorizontalSpacingProperty = AvaloniaProperty.Register<InfoBar, double>(
			nameof(HorizontalSpacing),
			10);

		/// <summary>
		/// Identifies the <see cref="Icon"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<object?> IconProperty = AvaloniaProperty.Register<InfoBar, object?>(
			nameof(Icon),
			coerce: OnCoerceIcon);

		/// <summary>
		/// Identifies the <see cref="IconTemplate"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<IDataTemplate?> IconTemplateProperty = AvaloniaProperty.Register<InfoBar, IDataTemplate?>(
			nameof(IconTemplate));

		/// <summary>
		/// Identifies the <see cref="IsAnimationEnabled"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<bool> IsAnimationEnabledProperty = ThemeProperties.IsAnimationEnabledProperty.AddOwner<InfoBar>();

		/// <summary>
		/// Identifies the <see cref="IsIconVisible"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<bool?> IsIconVisibleProperty = AvaloniaProperty.Register<InfoBar, bool?>(
			nameof(IsIconVisible),
			coerce: (obj, value) => (obj is InfoBar control && value is null) ? OnCoerceDefaultIsIconVisible(control.Icon) : value);

		/// <summary>
		/// Identifies the <see cref="IsOpen"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<bool> IsOpenProperty = AvaloniaProperty.Register<InfoBar, bool>(
			nameof(IsOpen),
			defaultValue: true,
			defaultBindingMode: BindingMode.TwoWay,
			coerce: OnCoerceIsOpen);

		/// <summary>
		/// Identifies the <see cref="IsWrapped"/> avalonia property.
		/// </summary>
		public static readonly DirectProperty<InfoBar, bool> IsWrappedProperty = AvaloniaProperty.RegisterDirect<InfoBar, bool>(
			nameof(IsWrapped),
			c => c.IsWrapped);

		/// <summary>
		/// Identifies the <see cref="Message"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<string?> MessageProperty = AvaloniaProperty.Register<InfoBar, string?>(
			nameof(Message));

		/// <summary>
		/// Identifies the <see cref="Severity"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<InfoBarSeverity> SeverityProperty = AvaloniaProperty.Register<InfoBar, InfoBarSeverity>(
			nameof(Severity),
			InfoBarSeverity.Information);

		/// <summary>
		/// Identifies the <see cref="Title"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<string?> TitleProperty = AvaloniaProperty.Register<InfoBar, string?>(
			nameof(Title));

		/// <summary>
		/// Identifies the <see cref="VerticalSpacing"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<double> VerticalSpacingProperty = AvaloniaProperty.Register<InfoBar, double>(
			nameof(VerticalSpacing),
			10);

		/// <summary>
		/// The name of the action presenter template part.
		/// </summary>
		internal const string ActionPresenterPartName = "PART_ActionPresenter";

		/// <summary>
		/// The name of the close button template part.
		/// </summary>
		internal const string CloseButtonPartName = "PART_CloseButton";

		/// <summary>
		/// The name of the content presenter template part.
		/// </summary>
		internal const string ContentPresenterPartName = "PART_ContentPresenter";

		/// <summary>
		/// The name of the icon presenter template part.
		/// </summary>
		internal const string IconPresenterPartName = "PART_IconPresenter";

		/// <summary>
		/// The name of the message element template part.
		/// </summary>
		internal const string MessageElementPartName = "PART_MessageElement";

		/// <summary>
		/// The name of the title element template part.
		/// </summary>
		internal const string TitleElementPartName = "PART_TitleElement";

		/// <summary>
		/// Occurs when the close button is clicked.
		/// </summary>
		public event EventHandler<RoutedEventArgs>? CloseButtonClick;

		/// <summary>
		/// Occurs when the control is closed.
		/// </summary>
		public event EventHandler<EventArgs>? Closed;

		/// <summary>
		/// Occurs when the control is closing.
		/// </summary>
		public event EventHandler<InfoBarClosingEventArgs>? Closing;

		/// <summary>
		/// Initializes static members of the <see cref="InfoBar"/> class.
		/// </summary>
		static InfoBar()
		{
			// Register property change handlers
			SeverityProperty.Changed.AddClassHandler<InfoBar>(
				(x, e) => x.OnSeverityChanged(e));
			// Message and Title count as present only when they are non-empty strings. Content
			// counts as present for any non-null value, including an empty string.
			MessageProperty.Changed.AddClassHandler<InfoBar>(
				(x, e) => x.HasMessage = HasContentValue(e.NewValue));
			ContentProperty.Changed.AddClassHandler<InfoBar>(
				(x, e) => x.HasContent = e.NewValue != null);
			ActionProperty.Changed.AddClassHandler<InfoBar>(
				(x, e) => x.OnActionChanged(e));
			TitleProperty.Changed.AddClassHandler<InfoBar>(
				(x, e) => x.HasTitle = HasContentValue(e.NewValue));
			IconProperty.Changed.AddClassHandler<InfoBar>(
				(x, e) => x.OnIconChanged(e));
			IsOpenProperty.Changed.AddClassHandler<InfoBar>(
				(x, e) => x.OnIsOpenChanged(e));
			// IsWrapped has a public setter, presumably so the template or layout can report
			// wrapping. Every change is mirrored into the :wrapped pseudo-class.
			IsWrappedProperty.Changed.AddClassHandler<InfoBar>(
				(x, e) => x.UpdatePseudoClasses());
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="InfoBar"/> class.
		/// </summary>
		public InfoBar()
		{
			AssemblyInfo.Instance.ValidateLicense(this);

			// Severity starts at Information through the property default, which raises no change
			// notification. The pseudo-classes are therefore set here so :information is present
			// from construction.
			UpdatePseudoClasses();
		}

		/// <summary>
		/// Gets or sets the <see cref="Button"/> that represents the close button.
		/// </summary>
		[SuppressMessage("CodeQuality", "IDE0052:Remove unread private members", Justification = "Coding convention.")]
		private Button? CloseButton
		{
			get => this.closeButton;
			set
			{
				// The handler is detached from the previous button so that reapplying the template
				// never leaves a discarded button closing the bar. It also prevents the same
				// button from being subscribed twice.
				if (this.closeButton != null)
					this.closeButton.Click -= OnCloseButtonClick;

				this.closeButton = value;

				if (this.closeButton != null)
					this.closeButton.Click += OnCloseButtonClick;
			}
		}

		/// <summary>
		/// Coerces <see cref="IsIconVisible"/> and <see cref="Icon"/>.
		/// </summary>
		private void OnAfterCoerceIcon()
		{
			// IsIconVisible is coerced first so a null value is derived from the current Icon.
			// Coercing Icon afterwards may swap in a severity default, and the Icon change handler
			// then coerces IsIconVisible again. This pass runs after the template is applied so
			// the default image is resolved against the live control.
			CoerceValue(IsIconVisibleProperty);
			CoerceValue(IconProperty);
		}

		/// <summary>
		/// Coerces the value of <see cref="Icon"/>, supplying a default image for the current severity when no icon is set.
		/// </summary>
		/// <param name="obj">The object whose property is coerced.</param>
		/// <param name="value">The value to coerce.</param>
		/// <returns>The icon object to apply.</returns>
		private static object? OnCoerceIcon(AvaloniaObject obj, object? value)
			=> obj is InfoBar control
				? value ?? (control.Severity switch
				{
					InfoBarSeverity.Information => ImageProvider.Default.GetImageSource("QuaneniaSharedImageSourceInfoBarInformation"),
					InfoBarSeverity.Success => ImageProvider.Default.GetImageSource("QuaneniaSharedImageSourceInfoBarSuccess"),
					InfoBarSeverity.Warning => ImageProvider.Default.GetImageSource("QuaneniaSharedImageSourceInfoBarWarning"),
					InfoBarSeverity.Error => ImageProvider.Default.GetImageSource("QuaneniaSharedImageSourceInfoBarError"),
					_ => null,
				})
				: value;

		/// <summary>
		/// Determines the default value of <see cref="IsIconVisible"/> based upon the value of <see cref="Icon"/>.
		/// </summary>
		/// <param name="newValue">The value of <see cref="Icon"/>.</param>
		/// <returns>The updated <see cref="IsIconVisible"/> value.</returns>
		private static bool? OnCoerceDefaultIsIconVisible(object? newValue)
			=> HasContentValue(newValue);

		/// <summary>
		/// Coerces the value of <see cref="IsOpen"/>, raising the <see cref="Closing"/> event when closing.
		/// </summary>
		/// <param name="obj">The object whose property is coerced.</param>
		/// <param name="value">The value to coerce.</param>
		/// <returns>The updated value.</returns>
		private static bool OnCoerceIsOpen(AvaloniaObject obj, bool value)
		{
			// A request to open always passes through unchanged, and so does any owner that is not
			// an InfoBar. Only a change to false raises Closing. When no handler cancels, the
			// false is kept. When a handler cancels, true is returned so the bar stays open, and
			// the reason is reset to Programmatic so a later close from code does not report a
			// stale CloseButton reason.
			if (value || obj is not InfoBar control)
				return value;

			// Raise the Closing event
			if (!control.OnClosing())
				return value;

			control.closeReason = InfoBarCloseReason.Programmatic;
			return true;
		}

		/// <summary>
		/// Determines whether the specified value has content.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="anyObject">A value indicating whether any non-null value, including a string, counts as content.</param>
		/// <returns>
		/// <c>true</c> if the specified value has content; otherwise, <c>false</c>.
		/// </returns>
		private static bool HasContentValue(object? value, bool anyObject = false)
			=> (!anyObject && value is string s)
				? !string.IsNullOrEmpty(s)
				: value != null;

		/// <summary>
		/// Handles when the <see cref="ActionProperty"/> property value is changed.
		/// </summary>
		/// <param name="e">The <see cref="AvaloniaPropertyChangedEventArgs"/> instance containing the event data.</param>
		private void OnActionChanged(AvaloniaPropertyChangedEventArgs e)
		{
			// A control given as Action is added to the logical tree so it receives styles,
			// resources and DataContext from the bar. The old value is removed first so that
			// swapping actions never leaves two registered children. Non-control values are only
			// tracked through HasAction.
			HasAction = (e.NewValue != null);

			// Unregister the existing action from the logical tree
			if (e.OldValue is ILogical oldAction)
				LogicalChildren.Remove(oldAction);

			// Register the new action in the logical tree
			if (e.NewValue is ILogical newAction)
				LogicalChildren.Add(newAction);
		}

		/// <summary>
		/// Handles the <see cref="CloseButton"/> <see cref="Button.Click"/> event.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">A <see cref="RoutedEventArgs"/> that contains the event data.</param>
		private void OnCloseButtonClick(object? sender, RoutedEventArgs e)
		{
			// Raise the CloseButtonClick event
			if (!e.Handled)
			{
				// The reason must be recorded before IsOpen is set to false below. The coercion of
				// IsOpen builds the Closing arguments from this field, so setting it later would
				// report the close as Programmatic. It is also set before CloseButtonClick runs,
				// so a handler that closes the bar from code still reports CloseButton.
				this.closeReason = InfoBarCloseReason.CloseButton;
				this.CloseButtonClick?.Invoke(this, e);
			}

			// Close the InfoBar if the CloseButtonCommand hasn't been set
			if (!e.Handled && CloseButtonCommand == null)
				IsOpen = false;
			else if (e.Handled)
				this.closeReason = InfoBarCloseReason.Programmatic;
		}

		/// <summary>
		/// Raises the <see cref="Closed"/> event.
		/// </summary>
		private void OnClosed()
			=> this.Closed?.Invoke(this, EventArgs.Empty);

		/// <summary>
		/// Raises the <see cref="Closing"/> event.
		/// </summary>
		/// <returns><c>true</c> if a handler cancelled closing; otherwise, <c>false</c>.</returns>
		private bool OnClosing()
		{
			var handler = this.Closing;
			if (handler == null)
				return false;

			// All handlers share one arguments instance, so the Cancel value left by the last
			// handler decides the result. With no handlers, closing is never cancelled.
			var e = new InfoBarClosingEventArgs(this.closeReason);

			handler(this, e);

			return e.Cancel;
		}

		/// <summary>
		/// Handles when the <see cref="SeverityProperty"/> property value is changed.
		/// </summary>
		/// <param name="e">The <see cref="AvaloniaPropertyChangedEventArgs"/> instance containing the event data.</param>
		private void OnSeverityChanged(AvaloniaPropertyChangedEventArgs e)
		{
			// The default image follows Severity. Without this re-coercion, a bar with no explicit
			// Icon would keep the image of its previous severity.
			CoerceValue(IconProperty);

			UpdatePseudoClasses();
		}

		/// <summary>
		/// Handles when the <see cref="IconProperty"/> property value is changed.
		/// </summary>
		/// <param name="e">The <see cref="AvaloniaPropertyChangedEventArgs"/> instance containing the event data.</param>
		private void OnIconChanged(AvaloniaPropertyChangedEventArgs e)
		{
			// Re-coercion is needed because IsIconVisible falls back to whether Icon has content
			// whenever its own value is null. An explicit true or false is left alone.
			CoerceValue(IsIconVisibleProperty);

			// Unregister the existing content from the logical tree
			if (e.OldValue is ILogical oldContent)
				LogicalChildren.Remove(oldContent);

			// Register the new content in the logical tree
			if (e.NewValue is ILogical newContent)
				LogicalChildren.Add(newContent);
		}

		/// <summary>
		/// Handles when the <see cref="IsOpenProperty"/> property value is changed.
		/// </summary>
		/// <param name="e">The <see cref="AvaloniaPropertyChangedEventArgs"/> instance containing the event data.</param>
		private void OnIsOpenChanged(AvaloniaPropertyChangedEventArgs e)
		{
			// Closed is raised only after the property has really become false. A cancelled close
			// is coerced back to true and never reaches this branch. The reason is reset after
			// Closed so the next close defaults to Programmatic unless the close button sets it
			// again.
			if (!e.GetNewValue<bool>())
			{
				OnClosed();
				this.closeReason = InfoBarCloseReason.Programmatic;
			}
		}

		/// <summary>
		/// Updates the visual state pseudo-classes.
		/// </summary>
		private void UpdatePseudoClasses()
		{
			// At most one severity pseudo-class is set at a time. A severity outside the four
			// known values sets none.
			PseudoClasses.Set(":information", (Severity == InfoBarSeverity.Information));
			PseudoClasses.Set(":success", (Severity == InfoBarSeverity.Success));
			PseudoClasses.Set(":warning", (Severity == InfoBarSeverity.Warning));
			PseudoClasses.Set(":error", (Severity == InfoBarSeverity.Error));
			PseudoClasses.Set(":wrapped", (IsWrapped));
		}

		/// <summary>
		/// Gets or sets the action content.
		/// </summary>
		[DependsOn("ActionTemplate")]
		public object? Action
		{
			get => GetValue(ActionProperty);
			set => SetValue(ActionProperty, value);
		}

		/// <summary>
		/// Gets or sets the custom <see cref="IDataTemplate"/> to apply to <see cref="Action"/>.
		/// </summary>
		/// <value>
		/// The custom <see cref="IDataTemplate"/> to apply to <see cref="Action"/>.
		/// The default is <c>null</c>.
		/// </value>
		public IDataTemplate? ActionTemplate
		{
			get => GetValue(ActionTemplateProperty);
			set => SetValue(ActionTemplateProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether a close button is displayed on the <see cref="InfoBar"/>.
		/// </summary>
		/// <value>
		/// <c>true</c> if a close button is enabled on the <see cref="InfoBar"/>; otherwise, <c>false</c>.
		/// The default is true.
		/// </value>
		public bool CanClose
		{
			get => GetValue(CanCloseProperty);
			set => SetValue(CanCloseProperty, value);
		}

		/// <summary>
		/// Gets or sets the command that is executed when the <see cref="CloseButton"/> is clicked.
		/// </summary>
		/// <value>
		/// The command to associate with the <see cref="CloseButton"/>.
		/// The default is <c>null</c>.
		/// </value>
		public ICommand? CloseButtonCommand
		{
			get => GetValue(CloseButtonCommandProperty);
			set => SetValue(CloseButtonCommandProperty, value);
		}

		/// <summary>
		/// Gets or sets the parameter to use when executing <see cref="CloseButtonCommand"/>.
		/// </summary>
		/// <value>
		/// The parameter to use when executing <see cref="CloseButtonCommand"/>.
		/// The default is <c>null</c>.
		/// </value>
		public object? CloseButtonCommandParameter
		{
			get => GetValue(CloseButtonCommandParameterProperty);
			set => SetValue(CloseButtonCommandParameterProperty, value);
		}

		/// <summary>
		/// Gets or sets the <see cref="ControlTheme"/> to apply to
		/// close button.
		/// </summary>
		/// <value>
		/// A <see cref="ControlTheme"/> which provides the theme applied to
		/// the close button. The default value is <c>null</c>.
		/// </value>
		public ControlTheme? CloseButtonTheme
		{
			get => GetValue(CloseButtonThemeProperty);
			set => SetValue(CloseButtonThemeProperty, value);
		}

		/// <summary>
		/// Gets whether <see cref="Action"/> has a value.
		/// </summary>
		/// <value>
		/// <c>true</c> if <see cref="Action"/> has a value; otherwise, <c>false</c>.
		/// </value>
		public bool HasAction
		{
			get => this.hasAction;
			private set => SetAndRaise(HasActionProperty, ref this.hasAction, value);
		}

		/// <summary>
		/// Gets whether <see cref="ContentControl.Content"/> has a value.
		/// </summary>
		/// <value>
		/// <c>true</c> if <see cref="ContentControl.Content"/> has a value; otherwise, <c>false</c>.
		/// </value>
		public bool HasContent
		{
			get => this.hasContent;
			private set => SetAndRaise(HasContentProperty, ref this.hasContent, value);
		}

		/// <summary>
		/// Gets whether <see cref="Message"/> has a value.
		/// </summary>
		/// <value>
		/// <c>true</c> if <see cref="Message"/> has a value; otherwise, <c>false</c>.
		/// </value>
		public bool HasMessage
		{
			get => this.hasMessage;
			private set => SetAndRaise(HasMessageProperty, ref this.hasMessage, value);
		}

		/// <summary>
		/// Gets whether <see cref="Title"/> has a value.
		/// </summary>
		/// <value>
		/// <c>true</c> if <see cref="Title"/> has a value; otherwise, <c>false</c>.
		/// </value>
		public bool HasTitle
		{
			get => this.hasTitle;
			private set => SetAndRaise(HasTitleProperty, ref this.hasTitle, value);
		}

		/// <summary>
		/// Gets or sets the horizontal space between the content of the <see cref="InfoBar"/>.
		/// </summary>
		/// <value>
		/// The horizontal space between the content of the <see cref="InfoBar"/>.
		/// The default is 10.
		/// </value>
		public double HorizontalSpacing
		{
			get => GetValue(HorizontalSpacingProperty);
			set => SetValue(HorizontalSpacingProperty, value);
		}

		/// <summary>
		/// Gets or sets the icon content.
		/// </summary>
		[DependsOn("IconTemplate")]
		public object? Icon
		{
			get => GetValue(IconProperty);
			set => SetValue(IconProperty, value);
		}

		/// <summary>
		/// Gets or sets a custom <see cref="IDataTemplate"/> for <see cref="Icon"/>.
		/// </summary>
		/// <value>
		/// A custom <see cref="IDataTemplate"/> for <see cref="Icon"/>.
		/// The default is <c>null</c>.
		/// </value>
		public IDataTemplate? IconTemplate
		{
			get => GetValue(IconTemplateProperty);
			set => SetValue(IconTemplateProperty, value);
		}

		/// <summary>
		/// Gets or sets whether animation is enabled.
		/// </summary>
		/// <value><c>true</c> if animation is enabled; otherwise, <c>false</c>.</value>
		public bool IsAnimationEnabled
		{
			get => GetValue(IsAnimationEnabledProperty);
			set => SetValue(IsAnimationEnabledProperty, value);
		}

		/// <summary>
		/// Gets whether the <see cref="Icon"/> is visible.
		/// </summary>
		/// <remarks>
		/// By default, the <see cref="IsIconVisible"/> is <c>true</c> except when
		/// <see cref="Icon"/> doesn't contain any content.
		/// </remarks>
		public bool? IsIconVisible
		{
			get => GetValue(IsIconVisibleProperty);
			set => SetValue(IsIconVisibleProperty, value);
		}

		/// <summary>
		/// Gets or sets whether the <see cref="InfoBar"/> is open.
		/// </summary>
		/// <value>
		/// <c>true</c> if the <see cref="InfoBar"/> is open; otherwise, <c>false</c>.
		/// The default is <c>true</c>.
		/// </value>
		public bool IsOpen
		{
			get => GetValue(IsOpenProperty);
			set => SetValue(IsOpenProperty, value);
		}

		/// <summary>
		/// Gets whether the content of the <see cref="InfoBar"/> is wrapped.
		/// </summary>
		/// <value>
		/// <c>true</c> if the content of the <see cref="InfoBar"/> is wrapped; otherwise, <c>false</c>.
		/// </value>
		public bool IsWrapped
		{
			get => this.isWrapped;
			set => SetAndRaise(IsWrappedProperty, ref this.isWrapped, value);
		}

		/// <summary>
		/// Gets or sets the message content.
		/// </summary>
		/// <value>
		/// The message content.
		/// The default is <c>null</c>.
		/// </value>
		public string? Message
		{
			get => GetValue(MessageProperty);
			set => SetValue(MessageProperty, value);
		}

		/// <inheritdoc/>
		protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
		{
			base.OnApplyTemplate(e);

			// Update the icon once the template has been applied
			OnAfterCoerceIcon();

			// The button is looked up only after the base template is applied. A template without
			// PART_CloseButton leaves the field null, which simply detaches the previous button.
			this.CloseButton = e.NameScope.Find<Button>(CloseButtonPartName);
		}

		/// <inheritdoc/>
		protected override AutomationPeer OnCreateAutomationPeer() => new InfoBarAutomationPeer(this);

		/// <inheritdoc/>
		protected override bool RegisterContentPresenter(ContentPresenter presenter)
		{
			// Returning true for the action and icon presenters keeps them from being taken as the
			// main content presenter. Only the remaining presenters, such as
			// PART_ContentPresenter, reach the base class registration.
			switch (presenter.Name)
			{
				case ActionPresenterPartName:
				case IconPresenterPartName:
					return true;
				default:
					return base.RegisterContentPresenter(presenter);
			}
		}

		/// <summary>
		/// Gets or sets the severity level of the <see cref="InfoBar"/>.
		/// </summary>
		/// <value>
		/// The severity level of the <see cref="InfoBar"/>.
		/// The default is <see cref="InfoBarSeverity.Information"/>.
		/// </value>
		public InfoBarSeverity Severity
		{
			get => GetValue(SeverityProperty);
			set => SetValue(SeverityProperty, value);
		}

		/// <summary>
		/// Gets or sets the title content.
		/// </summary>
		/// <value>
		/// The title content.
		/// The default is <c>null</c>.
		/// </value>
		public string? Title
		{
			get => GetValue(TitleProperty);
			set => SetValue(TitleProperty, value);
		}

		/// <inheritdoc/>
		public override string ToString()
			=> $"{this.GetType().FullName}[Title='{Title}']";

		/// <summary>
		/// Gets or sets the vertical space between the content of the <see cref="InfoBar"/>.
		/// </summary>
		/// <value>
		/// The vertical space between the content of the <see cref="InfoBar"/>.
		/// The default is 10.
		/// </value>
		public double VerticalSpacing
		{
			get => GetValue(VerticalSpacingProperty);
			set => SetValue(VerticalSpacingProperty, value);
		}
	}
}
