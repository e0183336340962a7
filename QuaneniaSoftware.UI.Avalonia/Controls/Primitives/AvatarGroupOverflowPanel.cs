using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Represents a panel for the <see cref="AvatarGroup"/> overflow area.
/// </summary>
/// <threadsafety static="true" instance="false"/>
public class AvatarGroupOverflowPanel : Panel, IOrientedElement
{

	/// <inheritdoc/>
	Orientation IOrientedElement.Orientation => Orientation.Horizontal;

	/// <summary>
	/// Falls back to the registered default so the panel can still measure and arrange when it is
	/// not templated by an AvatarGroup.
	/// </summary>
	private double ItemLength
		=> this.TemplatedParent is AvatarGroup avatarGroupControl ? avatarGroupControl.ItemLength : AvatarGroup.ItemLengthProperty.GetDefaultValue(typeof(AvatarGroup));

	/// <summary>
	/// Unlike the inline panel, this value is not clamped to 1, so a share above 1 makes each later
	/// child start before the end of the previous one.
	/// </summary>
	private double OverlapPercentage
		=> this.TemplatedParent is AvatarGroup avatarGroupControl ? avatarGroupControl.OverlapPercentage : AvatarGroup.OverlapPercentageProperty.GetDefaultValue(typeof(AvatarGroup));

	/// <summary>
	/// Returns the size that this object will assume during arrangement.
	/// </summary>
	/// <param name="finalSize">The size that this object determines it needs during layout, based on its calculations of child object allotted sizes.</param>
	/// <returns>
	/// The actual size that is used after the element is arranged in layout.
	/// </returns>
	protected override Size ArrangeOverride(Size finalSize)
	{
		double primaryOffset = 0;
		double secondaryArrangeSize = this.GetSizeAscent(finalSize);
		int childIndex = 0;
		foreach (var child in this.Children.Where(c => c.IsVisible))
		{
			// Each child's own desired extent is used here rather than the item length, so
			// children measured to different sizes still chain without gaps.
			double childPrimarySize = this.GetSizeExtent(child.DesiredSize);
			double childSecondarySize = this.GetSizeAscent(child.DesiredSize);
			if (childIndex > 0)
				primaryOffset -= childPrimarySize * this.OverlapPercentage;
			// Centred on the secondary axis within the final size.
			child.Arrange(this.CreateRect(primaryOffset, (secondaryArrangeSize - childSecondarySize) / 2, childPrimarySize, childSecondarySize));
			primaryOffset += childPrimarySize;
			childIndex++;
		}

		// The returned extent is the end of the last child, which matches what MeasureOverride
		// computed.
		return this.CreateSize(primaryOffset, secondaryArrangeSize);
	}

	/// <summary>
	/// Measures the child elements of a <see cref="Panel"/> in anticipation of arranging them during the <see cref="Layoutable.ArrangeCore(Rect)"/> pass.
	/// </summary>
	/// <param name="availableSize">The available size that the parent element can give to the child elements.</param>
	/// <returns>
	/// The desired size of the panel.
	/// </returns>
	protected override Size MeasureOverride(Size availableSize)
	{
		double primarySize = 0;
		double secondarySize = 0;

		var itemSize = this.ItemLength;
		var itemSpec = new Size(itemSize, itemSize);

		int childIndex = 0;
		foreach (var child in this.Children.Where(c => c.IsVisible).ToArray())
		{
			// Children are measured to a square of the item length, independent of the available
			// size.
			child.Measure(itemSpec);
			var childPrimarySize = this.GetSizeExtent(child.DesiredSize);
			if (childIndex > 0)
				primarySize -= childPrimarySize * this.OverlapPercentage;
			secondarySize = Math.Max(secondarySize, this.GetSizeAscent(child.DesiredSize));
			primarySize += childPrimarySize;
			childIndex++;
		}

		return this.CreateSize(primarySize, secondarySize);
	}

}
