namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Represents the overlay layer of a window.
/// </summary>
public interface IWindowOverlay {

	/// <summary>
	/// Gets the controls shown in the overlay layer.
	/// </summary>
	IEnumerable<Control> Overlays { get; }
}
