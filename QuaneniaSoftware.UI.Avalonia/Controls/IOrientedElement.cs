using Avalonia.Layout;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents an element laid out along an orientation.
/// </summary>
public interface IOrientedElement {

	/// <summary>
	/// Gets the orientation.
	/// </summary>
	Orientation Orientation { get; }
}
