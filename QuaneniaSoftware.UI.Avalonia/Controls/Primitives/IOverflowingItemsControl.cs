namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Represents an items control whose items can overflow from its items panel into an overflow panel.
/// </summary>
public interface IOverflowingItemsControl {

	/// <summary>
	/// Gets whether items can overflow.
	/// </summary>
	bool CanOverflow { get; }

	/// <summary>
	/// Gets the panel hosting the items that do not overflow.
	/// </summary>
	Panel? ItemsHostPanel { get; }

	/// <summary>
	/// Gets the panel hosting the overflowed items.
	/// </summary>
	Panel? OverflowPanel { get; }
}
