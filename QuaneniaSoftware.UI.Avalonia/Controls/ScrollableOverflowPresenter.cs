namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents a presenter that scrolls its content when the content overflows.
/// </summary>
public class ScrollableOverflowPresenter : ScrollViewer {

	/// <summary>
	/// Occurs when the scroll offset has changed.
	/// </summary>
	public event EventHandler<RoutedEventArgs>? ScrollOffsetChanged;

	/// <inheritdoc/>
	protected override Type StyleKeyOverride => typeof(ScrollViewer);

	/// <inheritdoc/>
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change) {
		base.OnPropertyChanged(change);
		if (change.Property == OffsetProperty)
			this.ScrollOffsetChanged?.Invoke(this, new RoutedEventArgs());
	}
}
