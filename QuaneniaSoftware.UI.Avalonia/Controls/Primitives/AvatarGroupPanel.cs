using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Represents a panel for the <see cref="AvatarGroup"/>.
/// </summary>
/// <remarks>
/// The panel's <see cref="Orientation"/> is horizontal and cannot be changed.
/// </remarks>
/// <threadsafety static="true" instance="false"/>
public class AvatarGroupPanel : OverflowingItemsControlPanelBase, IOrientedElement
{

	/// <summary>
	/// Only visible realized containers take part in layout; a null result becomes an empty list so
	/// the loop simply does nothing.
	/// </summary>
	private IList<Control> RealizedIconControls
		=> this.GetRealizedContainers()?.Where(c => c.IsVisible).ToArray() ?? Array.Empty<Control>();

	private double ItemLength
		=> this.ItemsControl is AvatarGroup avatarGroupControl ? avatarGroupControl.ItemLength : AvatarGroup.ItemLengthProperty.GetDefaultValue(typeof(AvatarGroup));

	private int MaxInlineCount
		=> this.ItemsControl is AvatarGroup avatarGroupControl ? avatarGroupControl.MaxInlineCount : AvatarGroup.MaxInlineCountProperty.GetDefaultValue(typeof(AvatarGroup));

	/// <summary>
	/// Clamped to at most 1 so an overlap never moves an item back by more than one full item.
	/// </summary>
	private double OverlapPercentage
		=> Math.Min(1, this.ItemsControl is AvatarGroup avatarGroupControl ? avatarGroupControl.OverlapPercentage : AvatarGroup.OverlapPercentageProperty.GetDefaultValue(typeof(AvatarGroup)));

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
		var elementSize = this.ItemLength;
		var childIndex = 0;
		foreach (var child in this.Children.Where(c => c.IsVisible))
		{
			if (childIndex > 0)
				primaryOffset -= elementSize * this.OverlapPercentage;
			// Every item is laid out as a square of the item length, centred on the secondary
			// axis, whatever its own desired size.
			child.Arrange(this.CreateRect(primaryOffset, (secondaryArrangeSize - elementSize) / 2, elementSize, elementSize));
			primaryOffset += elementSize;
			childIndex++;
		}

		return this.CreateSize(primaryOffset, secondaryArrangeSize);
	}

	/// <summary>
	/// When overridden in a derived class, gets the next control in the specified direction.
	/// </summary>
	/// <param name="direction">The movement direction.</param>
	/// <param name="from">The control from which movement begins.</param>
	/// <param name="wrap">Whether to wrap around when the first or last item is reached.</param>
	/// <returns>The control.</returns>
	protected override IInputElement? GetControl(
		NavigationDirection direction,
		IInputElement? from,
		bool wrap)
	{
		var count = this.Children.Count;
		var control = from as Control;
		// Without a starting control only First can resolve a target.
		if (count == 0 || (control is null && direction != NavigationDirection.First))
			return null;
		bool isHorizontal = this.Orientation == Orientation.Horizontal;
		// An index beyond the last child is clamped to the last; a missing control gives -1.
		int startIndex = Math.Min(count - 1, control is not null ? this.IndexFromContainer(control) : -1);
		int index = startIndex;

		switch (direction)
		{
			case NavigationDirection.First:
				index = 0;
				break;

			case NavigationDirection.Last:
				index = count - 1;
				break;

			case NavigationDirection.Next:
				++index;
				break;

			case NavigationDirection.Previous:
				--index;
				break;

			case NavigationDirection.Left:
				if (isHorizontal)
					--index;
				break;

			case NavigationDirection.Right:
				if (isHorizontal)
					++index;
				break;

			case NavigationDirection.Up:
				if (!isHorizontal)
					--index;
				break;

			case NavigationDirection.Down:
				if (!isHorizontal)
					++index;
				break;

			default:
				return null;
		}

		// Directions that do not apply to the horizontal orientation leave the index unchanged and
		// keep focus where it is.
		if (startIndex == index)
			return from;
		// Without wrap, an out-of-range index is passed on unchanged.
		if (wrap)
		{
			if (index < 0)
				index = count - 1;
			else if (index >= count)
				index = 0;
		}


		return this.ScrollIntoView(index);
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
		double secondarySize = this.ItemLength;

		var itemSize = this.ItemLength;
		var itemSpec = new Size(itemSize, itemSize);
		var inlineOverlapOffset = itemSize * this.OverlapPercentage;
		var availablePrimarySize = this.GetSizeExtent(availableSize);

		// All containers must exist before the loop so each can be assigned to this panel or to
		// the overflow panel.
		this.RealizeAllContainers();

		bool isOverflowSupported = this.IsOverflowSupported;
		// When a single item is wider than the available space, every item goes to overflow.
		bool wrapInlineExceeded = isOverflowSupported && itemSize > availablePrimarySize;
		var inlineMaxCount = this.MaxInlineCount;
		var inlineChildIndex = 0;
		var overflownChildIndex = 0;

		var realizedChildren = this.RealizedIconControls;
		for (var index = 0; index < realizedChildren.Count; index++)
		{
			var realizedChild = realizedChildren[index];
			realizedChild.Measure(itemSpec);

			// Once one item overflows, every later item overflows too, so inline items always stay
			// a leading run.
			if (wrapInlineExceeded == false)
			{
				var exceededMaxCount = index >= inlineMaxCount;
				// Overlap is subtracted only from the second item on, matching ArrangeOverride.
				var exceededAvailableSpace = (primarySize - (index > 0 ? inlineOverlapOffset : 0)) + itemSize > availablePrimarySize;
				// The maximum count always applies; the width limit applies only when overflow is
				// supported.
				wrapInlineExceeded = exceededMaxCount || (isOverflowSupported && exceededAvailableSpace);

				if (isOverflowSupported && wrapInlineExceeded == false)
				{
					//NOTE: The following checks whether moving the child to overflow will turn the overflow autobutton indicator on when it wouldn't have been on otherwise
					if ((primarySize - (index > 0 ? inlineOverlapOffset : 0))
						+ itemSize
						- inlineOverlapOffset
						+ itemSize > availablePrimarySize)
					{
						// The last item is exempt because nothing would follow it into overflow.
						if (index < realizedChildren.Count - 1)
							wrapInlineExceeded = true;
					}
				}

				if (wrapInlineExceeded == false)
				{
					this.MoveChildToThisPanel(inlineChildIndex++, realizedChild);
					// Example: with length 32 and share 0.25, three inline items take 32 + 24 + 24
					// = 80.
					primarySize += (index > 0 ? -inlineOverlapOffset : 0) + itemSize;
				}
			}

			if (wrapInlineExceeded == true)
			{
				this.MoveChildToOverflowPanel(overflownChildIndex++, realizedChild);
				continue;
			}
		}

		// When items overflowed, the width shrinks by one overlap, never below zero.
		if (isOverflowSupported && wrapInlineExceeded && primarySize > 0)
			primarySize = Math.Max(0, primarySize - inlineOverlapOffset);

		var itemsControl = this.ItemsControl;
		if (itemsControl is not null)
			OverflowingItemsControlPanelBase.SetOverflowedItemCount(itemsControl, overflownChildIndex);

		return this.CreateSize(primarySize, secondarySize);
	}

	/// <summary>
	/// Gets the orientation of the panel, which is always horizontal.
	/// </summary>
	/// <value>The orientation of the panel.</value>
	public Orientation Orientation => Orientation.Horizontal;
}
