using Avalonia.Controls.Presenters;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Layout;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents a title bar drawn by the application, with minimize, maximize and close buttons, that
/// moves its window when dragged.
/// </summary>
public class ChromedTitleBar : ContentControl {

	/// <summary>
	/// Identifies the IsCloseButtonAllowed property.
	/// </summary>
	public static readonly StyledProperty<bool> IsCloseButtonAllowedProperty = AvaloniaProperty.Register<ChromedTitleBar, bool>(nameof(IsCloseButtonAllowed), true);

	/// <summary>
	/// Identifies the IsMaximizeButtonAllowed property.
	/// </summary>
	public static readonly StyledProperty<bool> IsMaximizeButtonAllowedProperty = AvaloniaProperty.Register<ChromedTitleBar, bool>(nameof(IsMaximizeButtonAllowed), true);

	/// <summary>
	/// Identifies the IsMinimizeButtonAllowed property.
	/// </summary>
	public static readonly StyledProperty<bool> IsMinimizeButtonAllowedProperty = AvaloniaProperty.Register<ChromedTitleBar, bool>(nameof(IsMinimizeButtonAllowed), true);

	/// <summary>
	/// Initializes a new instance of the <see cref="ChromedTitleBar"/> class.
	/// </summary>
	public ChromedTitleBar() {
		this.Template = new FuncControlTemplate<ChromedTitleBar>((bar, _) => {
			var buttons = new StackPanel { Orientation = Orientation.Horizontal, [DockPanel.DockProperty] = Dock.Right };
			buttons.Children.Add(bar.CreateButton("\u2013", IsMinimizeButtonAllowedProperty, () => bar.SetWindowState(WindowState.Minimized)));
			buttons.Children.Add(bar.CreateButton("\u25a1", IsMaximizeButtonAllowedProperty, () => bar.SetWindowState(WindowState.Maximized)));
			buttons.Children.Add(bar.CreateButton("\u2715", IsCloseButtonAllowedProperty, bar.OnCloseRequested));
			return new Border {
				[!Border.BackgroundProperty] = bar[!BackgroundProperty],
				Child = new DockPanel {
					Children = {
						buttons,
						new ContentPresenter { Margin = new Thickness(8, 4), VerticalAlignment = VerticalAlignment.Center, [!ContentPresenter.ContentProperty] = bar[!ContentProperty] },
					},
				},
			};
		});
	}

	/// <summary>
	/// Gets or sets whether the close button shows.
	/// </summary>
	public bool IsCloseButtonAllowed {
		get => GetValue(IsCloseButtonAllowedProperty);
		set => SetValue(IsCloseButtonAllowedProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the maximize button shows.
	/// </summary>
	public bool IsMaximizeButtonAllowed {
		get => GetValue(IsMaximizeButtonAllowedProperty);
		set => SetValue(IsMaximizeButtonAllowedProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the minimize button shows.
	/// </summary>
	public bool IsMinimizeButtonAllowed {
		get => GetValue(IsMinimizeButtonAllowedProperty);
		set => SetValue(IsMinimizeButtonAllowedProperty, value);
	}

	private Button CreateButton(string text, StyledProperty<bool> isAllowedProperty, Action action) {
		var button = new Button { Content = text, [!IsVisibleProperty] = this[!isAllowedProperty] };
		button.Click += (_, _) => action();
		return button;
	}

	/// <summary>
	/// Called when the close button is clicked; closes the window.
	/// </summary>
	protected virtual void OnCloseRequested() => (TopLevel.GetTopLevel(this) as Window)?.Close();

	private void SetWindowState(WindowState state) {
		if (TopLevel.GetTopLevel(this) is Window window)
			window.WindowState = window.WindowState == state ? WindowState.Normal : state;
	}

	/// <inheritdoc/>
	protected override void OnPointerPressed(PointerPressedEventArgs e) {
		base.OnPointerPressed(e);
		if (!e.Handled && TopLevel.GetTopLevel(this) is Window window)
			window.BeginMoveDrag(e);
	}
}
