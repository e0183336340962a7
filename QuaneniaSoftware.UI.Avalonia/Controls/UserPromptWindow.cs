#pragma warning disable 1591    // Disabled missing XML comment warning temporarily

namespace QuaneniaSoftware.UI.Avalonia.Controls;

using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using QuaneniaSoftware.Logging;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;
using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.Input;

/// <summary>
/// Provides a specialized window version that is bound to a <see cref="UserPromptControl"/>.
/// </summary>
[ToolboxItem(false)]
public class UserPromptWindow : Window {

	// Fields
	private static readonly Logger logger = LoggerFactory.DefaultInstance.CreateLogger<UserPromptWindow>();
	/// <summary>
	/// Set only while the window is open, so that a result change arriving before opening or after
	/// closing does not call Close.
	/// </summary>
	private bool isMonitoringPromptCompletion;

	/// <summary>
	/// Initializes a new instance of the <see cref="UserPromptWindow"/> class.
	/// </summary>
	/// <param name="userPromptControl">The <see cref="UserPromptControl"/> to display.</param>
	internal UserPromptWindow(UserPromptControl userPromptControl) {
		if (userPromptControl is null)
			throw new ArgumentNullException(nameof(userPromptControl));

		this.UserPromptControl = userPromptControl;

		CanResize = false;
		SizeToContent = SizeToContent.WidthAndHeight;

		// On Linux, disable system decorations and use our own custom title bar
		if (OperatingSystem.IsLinux()) {
			WindowDecorations = WindowDecorations.None;
		}
		// On Windows, don't show the window in the taskbar
		else if (OperatingSystem.IsWindows()) {
			ShowInTaskbar = false;
		}

		UseLayoutRounding = true;
		WindowStartupLocation = WindowStartupLocation.CenterScreen;

		this.BindToProperty(TemplatedControl.BackgroundProperty, userPromptControl, TemplatedControl.BackgroundProperty, global::Avalonia.Data.BindingMode.OneWay);
		this.SetupTitleBarAndContent(userPromptControl);
	}

	/// <summary>
	/// Copies the title of the window to the clipboard.
	/// </summary>
	private void CopyTitleToClipboard() {
		this.UserPromptControl.CopyToClipboard(Title);
	}

	/// <summary>
	/// Disables monitoring of events related to the completion of the prompt.
	/// </summary>
	private void DisableMonitoringPromptCompletion() {
		// This clears the flag as well as unhooking the handler, so a late property change cannot
		// close a window that has already closed.
		isMonitoringPromptCompletion = false;
		this.UpdateMonitoringPromptCompletion(this.UserPromptControl, false);
	}

	/// <summary>
	/// Enables monitoring of events related to the completion of the prompt.
	/// </summary>
	private void EnableMonitoringPromptCompletion() {
		isMonitoringPromptCompletion = true;

		this.UpdateMonitoringPromptCompletion(this.UserPromptControl, true);
	}

	/// <summary>
	/// Shows the specified control within the window.
	/// </summary>
	/// <param name="userPromptControl">The <see cref="UserPromptControl"/> to display.</param>
	/// <param name="title">The title.</param>
	/// <param name="owner">The <see cref="Window"/> that owns the prompt.</param>
	/// <param name="initializeAction">An action to be performed to initialize the window before being shown.</param>
	/// <returns>A <see cref="Task{TResult}"/> that resolves when the prompt is closed.</returns>
	private static async Task<MessageBoxResult> InternalShowDialogAsync(UserPromptControl userPromptControl, string? title, Window? owner, Action<UserPromptWindow>? initializeAction) {
		var userPromptWindow = new UserPromptWindow(userPromptControl);
		userPromptWindow.Title = UserPromptBuilder.ResolveTitle(title, userPromptControl.StandardStatusImage);

		var ownerDefaulted = false;
		if (owner is null) {
			// Only a defaulted owner that is not null counts as defaulted, so a failure to set it
			// can be tolerated below.
			owner = GetDefaultOwner(userPromptWindow);
			ownerDefaulted = owner is not null;
		}

		// A window cannot own itself. GetDefaultOwner already excludes the target, but this check
		// keeps the assignment guarded anyway.
		if ((owner != userPromptWindow) && (owner is not null)) {
			try {
				userPromptWindow.Owner = owner;
			}
			catch (System.InvalidOperationException) {	// Cross-thread operation exceptions can occur if this is modal
				// A defaulted owner that throws is ignored and the dialog still shows with it. The
				// owner variable stays non-null, so the null check below does not fire.
				if (!ownerDefaulted) {
					throw;	// If an owner was explicitly specified, always fail
				}
			}
		}

		// This is reached when no owner was given and no active or main window exists, for example
		// in a non-desktop lifetime. ShowDialog needs a parent, so the call fails here.
		if (owner is null)
			throw new ArgumentNullException(nameof(owner), "A default owner could not be determined, so owner must be defined.");

		// Clear any result left from an earlier showing. Otherwise the stale value would be read
		// back as this prompt's answer.
		userPromptControl.Result = null;

		initializeAction?.Invoke(userPromptWindow);

		// True means a result was set and the window closed itself (Close(true)). False means Esc,
		// the title bar close button or a system close.
		var dialogResult = await userPromptWindow.ShowDialog<bool>(owner);
		// If the prompt was dismissed without choosing, fall back to CloseResult. When that is
		// null as well, the default MessageBoxResult value is returned.
		if (!dialogResult)
			return userPromptControl.CloseResult.GetValueOrDefault();

		return userPromptWindow.UserPromptResult ?? MessageBoxResult.None;
	}

	/// <summary>
	/// Gets the <see cref="UserPromptControl"/> for the window's content.
	/// </summary>
	/// <value>The <see cref="UserPromptControl"/> for the window's content; otherwise, <c>null</c>.</value>
	private UserPromptControl UserPromptControl {
		get;
		set;
	} = null!;

	/// <summary>
	/// Determines whether the result was resolved and retrieves the result if so.
	/// </summary>
	/// <value>A <see cref="MessageBoxResult"/> for the result if resolved; otherwise, <c>null</c>.</value>
	internal MessageBoxResult? UserPromptResult => this.UserPromptControl.ResultResolved;

	/// <summary>
	/// Returns a <see cref="UserPromptWindowAutomationPeer"/> for use by the UI Automation system.
	/// </summary>
	/// <returns>A <see cref="UserPromptWindowAutomationPeer"/> for use by the UI Automation system.</returns>
	protected override global::Avalonia.Automation.Peers.AutomationPeer OnCreateAutomationPeer() {
		return new UserPromptWindowAutomationPeer(this);
	}

	/// <summary>
	/// Decorates the user prompt content for display in a window.
	/// </summary>
	private void SetupTitleBarAndContent(UserPromptControl userPromptControl) {
		Control contentFinal;
		bool customTitleBarNeeded;
		// The Linux branch in the constructor sets WindowDecorations to None, so this condition
		// holds there too. Only platforms other than Windows and Linux keep the system title bar.
		if (OperatingSystem.IsWindows() || !WindowDecorations.HasFlag(WindowDecorations.Full)) {
			// We need to set up our own title bar if we are on Windows
			// or if we aren't showing any system decorations
			customTitleBarNeeded = true;
		} else {
			customTitleBarNeeded = false;
		}

		if (customTitleBarNeeded) {

			var titleText = new TextBlock() {
				IsHitTestVisible = false,
			};
			titleText.BindToProperty(TextBlock.TextProperty, this, TitleProperty, global::Avalonia.Data.BindingMode.OneWay);

			// The close button follows IsCloseAllowed, matching the Esc key handling in OnKeyDown.
			var titleBar = new ChromedTitleBar() {
				Content = titleText,
				IsMaximizeButtonAllowed = false,
				IsMinimizeButtonAllowed = false,
				IsCloseButtonAllowed = userPromptControl.IsCloseAllowed,
				ZIndex = 100,
			};
			titleBar.BindToProperty(TemplatedControl.BackgroundProperty, this, TemplatedControl.BackgroundProperty, global::Avalonia.Data.BindingMode.OneWay);
			// The title bar is added before the prompt so that DockPanel docks it at the top and
			// lets the prompt fill the remaining space.
			titleBar.SetValue(DockPanel.DockProperty, Dock.Top);

			var dockPanel = new DockPanel();
			dockPanel.Children.Add(titleBar);
			dockPanel.Children.Add(userPromptControl);

			contentFinal = dockPanel;
		} else {
			contentFinal = userPromptControl;
		}

		// Remove border, corner radius and shadow from user prompt content since window will have them
		userPromptControl.BorderThickness = new global::Avalonia.Thickness(0);
		userPromptControl.CornerRadius = new global::Avalonia.CornerRadius(0);
		userPromptControl.IsShadowEnabled = false;

		Content = contentFinal;
	}

	/// <summary>
	/// Gets the default owner of the user prompt.
	/// </summary>
	/// <param name="target">The target <see cref="Window"/> that is wrapping the user prompt.</param>
	/// <returns>A <see cref="Window"/> that identifies the default owner.</returns>
	internal static Window? GetDefaultOwner(Window target) {
		try {
			if (Application.Current?.ApplicationLifetime is global::Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime lifetime) {
				// Use the active window, otherwise the main window
				var focusedWindow = lifetime.Windows.FirstOrDefault((w) => (w != target) && (w.IsActive));
				focusedWindow ??= lifetime.MainWindow;
				// If the only candidate is this dialog itself, fall through and return null.
				if (focusedWindow != target)
					return focusedWindow;
			}
		}
		catch (Exception ex) {
			// Failures are logged and treated as no default owner. The caller then throws because
			// no owner is available.
			logger?.LogError(ex, "Exception getting default owner window.");
		}

		return null;
	}

	/// <summary>
	/// Called when any property value is changed on the <see cref="UserPromptControl"/>.
	/// </summary>
	/// <param name="sender">The event sender.</param>
	/// <param name="e">A <see cref="AvaloniaPropertyChangedEventArgs"/> that contains the event data.</param>
	private void OnUserPromptPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e) {
		// Ignore changes outside the window's open lifetime.
		if (!isMonitoringPromptCompletion)
			return;

		// Watch for a result to be set
		if (e.Property == UserPromptControl.ResultProperty) {
			// Only a real result closes the window. Clearing Result to null, as done before
			// showing, must not close it.
			if ((e.NewValue is not null) && (e.NewValue != global::Avalonia.AvaloniaProperty.UnsetValue))
				Close(true);
		}
	}

	/// <summary>
	/// Updates monitoring of events related to the completion of the prompt.
	/// </summary>
	/// <param name="userPromptControl">The <see cref="UserPromptControl"/> to update.</param>
	/// <param name="enabled"><see langword="true"/> to enable monitoring of events related to the completion of the prompt; otherwise, <see langword="false"/> to disable monitoring.</param>
	private void UpdateMonitoringPromptCompletion(UserPromptControl userPromptControl, bool enabled) {
		if (userPromptControl is null)
			return;

		if (enabled)
			userPromptControl.PropertyChanged += this.OnUserPromptPropertyChanged;
		else
			userPromptControl.PropertyChanged -= this.OnUserPromptPropertyChanged;
	}

	/// <inheritdoc />
	protected override void OnClosed(System.EventArgs eventArgs) {
		this.DisableMonitoringPromptCompletion();

		base.OnClosed(eventArgs);
	}

	/// <inheritdoc />
	protected override void OnKeyDown(global::Avalonia.Input.KeyEventArgs e) {
		var handled = false;

		var hotkeyConfiguration = Application.Current?.PlatformSettings?.HotkeyConfiguration;
		// The copy hotkey is checked before Esc and F1, so a key combination matching Copy never
		// reaches the switch below.
		if (hotkeyConfiguration?.Copy?.Any(g => g.Matches(e)) == true) {
			// Copy the title when the copy hotkey is pressed
			this.CopyTitleToClipboard();
			handled = true;
		}
		else {
			switch (e.Key) {
				case Key.Escape:
					// Close when Esc is pressed, if allowed
					if (UserPromptControl?.IsCloseAllowed == true)
						Close(false);
					// Esc is marked handled even when closing is not allowed, so it does not
					// bubble to base handling.
					handled = true;
					break;
				case Key.F1:
					// Execute the help command when F1 is pressed
					UserPromptControl?.HelpCommand?.Execute(UserPromptControl?.HelpCommandParameter);
					handled = true;
					break;
			}
		}

		if (handled)
			e.Handled = true;
		else
			base.OnKeyDown(e);
	}

	/// <inheritdoc />
	protected override void OnOpened(System.EventArgs eventArgs) {
		// Monitoring starts only once the window is open, so Close(true) is never called before
		// ShowDialog has shown the window.
		this.EnableMonitoringPromptCompletion();

		if (UserPromptControl is not null)
			UserPromptControl.DetectAndFocusDefaultButton();

		base.OnOpened(eventArgs);
	}

	/// <summary>
	/// Shows a <see cref="UserPromptControl"/> within a modal <see cref="UserPromptWindow"/> and awaits its resolution.
	/// </summary>
	/// <param name="userPromptControl">The <see cref="UserPromptControl"/> to display.</param>
	/// <returns>A <see cref="Task{TResult}"/> that resolves when the prompt is closed.</returns>
	public static Task<MessageBoxResult> ShowDialog(UserPromptControl userPromptControl) {
		return ShowDialog(userPromptControl, null, null);
	}

	/// <summary>
	/// Shows a <see cref="UserPromptControl"/> within a modal <see cref="UserPromptWindow"/> and awaits its resolution.
	/// </summary>
	/// <param name="userPromptControl">The <see cref="UserPromptControl"/> to display.</param>
	/// <param name="title">The title.</param>
	/// <returns>A <see cref="Task{TResult}"/> that resolves when the prompt is closed.</returns>
	public static Task<MessageBoxResult> ShowDialog(UserPromptControl userPromptControl, string? title) {
		return ShowDialog(userPromptControl, title, null);
	}

	/// <summary>
	/// Shows a <see cref="UserPromptControl"/> within a modal <see cref="UserPromptWindow"/> and awaits its resolution.
	/// </summary>
	/// <param name="userPromptControl">The <see cref="UserPromptControl"/> to display.</param>
	/// <param name="title">The title.</param>
	/// <param name="owner">The <see cref="Window"/> that owns the prompt.</param>
	/// <returns>A <see cref="Task{TResult}"/> that resolves when the prompt is closed.</returns>
	public static Task<MessageBoxResult> ShowDialog(UserPromptControl userPromptControl, string? title, Window? owner) {
		return InternalShowDialogAsync(userPromptControl, title, owner, null);
	}

	/// <summary>
	/// Shows a <see cref="UserPromptControl"/> within a modal <see cref="UserPromptWindow"/> and awaits its resolution.
	/// </summary>
	/// <param name="userPromptControl">The <see cref="UserPromptControl"/> to display.</param>
	/// <param name="title">The title.</param>
	/// <param name="owner">The <see cref="Window"/> that owns the prompt.</param>
	/// <param name="initializeAction">An action to be performed to initialize the window before being shown.</param>
	/// <returns>A <see cref="Task{TResult}"/> that resolves when the prompt is closed.</returns>
	public static Task<MessageBoxResult> ShowDialog(UserPromptControl userPromptControl, string? title, Window? owner, Action<UserPromptWindow>? initializeAction) {
		return InternalShowDialogAsync(userPromptControl, title, owner, initializeAction);
	}
}
