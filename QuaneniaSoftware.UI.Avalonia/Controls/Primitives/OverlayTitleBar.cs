namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Represents the title bar of content shown in an overlay, whose close button runs an action.
/// </summary>
public class OverlayTitleBar : ChromedTitleBar {

	private readonly Action? closeAction;

	/// <summary>
	/// Initializes a new instance of the <see cref="OverlayTitleBar"/> class.
	/// </summary>
	/// <param name="closeAction">The action of the close button; <c>null</c> for no close button.</param>
	public OverlayTitleBar(Action? closeAction) {
		this.closeAction = closeAction;
		this.IsCloseButtonAllowed = closeAction != null;
		this.IsMaximizeButtonAllowed = false;
		this.IsMinimizeButtonAllowed = false;
	}

	/// <inheritdoc/>
	protected override void OnCloseRequested() => closeAction?.Invoke();

	/// <inheritdoc/>
	protected override void OnPointerPressed(global::Avalonia.Input.PointerPressedEventArgs e) {
		// An overlay lies inside its window, so dragging its title bar does not move the window.
	}
}
