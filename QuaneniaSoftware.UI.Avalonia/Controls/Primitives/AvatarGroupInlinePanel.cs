#pragma warning disable 1591    // Disabled missing XML comment warning temporarily

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

using System;
using System.Linq;
using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Layout;

/// <summary>
/// Arranges its children so that they have inline layout (e.g. append to the end horizontally in a row or vertically in a column) and have appropriate
/// baseline alignment.
/// </summary>
public class AvatarGroupInlinePanel : Panel, IOrientedElement {

	/// <inheritdoc />
	protected override Size ArrangeOverride(Size finalSize) {
		// At this point y holds the panel's cross-axis extent, which is the row height.
		double offset = 0, y = this.GetSizeAscent(finalSize);
		var children = this.Children.Where(c => c.IsVisible);
		foreach (var child in children) {
			var sizeExtent = this.GetSizeExtent(child.DesiredSize);

			var sizeAscent = this.GetSizeAscent(child.DesiredSize);
			// Each child is centered vertically, for example row 40 and child 24 gives a top of
			// (40 - 24) / 2 = 8. The rect height is the child's own height, not the row height.
			child.Arrange(this.CreateRect(offset, (y - sizeAscent) / 2, sizeExtent, sizeAscent));
			offset += sizeExtent;
		}

		return this.CreateSize(offset, y);
	}

	/// <inheritdoc />
	protected override Size MeasureOverride(Size availableSize) {
		double x = 0, y = 0;

		foreach (var child in this.Children.Where(c => c.IsVisible)) {
			child.Measure(availableSize);

			var sizeExtent = this.GetSizeExtent(child.DesiredSize);
			x += sizeExtent;

			var sizeAscent = this.GetSizeAscent(child.DesiredSize);
			// The row height is the tallest visible child, and widths are summed, for example
			// children 24 and 32 wide and 24 and 40 tall give 56 by 40.
			y = Math.Max(y, sizeAscent);
		}

		return this.CreateSize(x, y);
	}

	/// <inheritdoc />
	Orientation IOrientedElement.Orientation => Orientation.Horizontal;
}
