#nullable enable

using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;

using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Themes;

namespace QuaneniaSoftware.UI.Avalonia.Controls
{
	/// <summary>
	/// A single item within a <see cref="SegmentedBar"/>.
	/// </summary>
	[PseudoClasses(
		":selected")]
	public class SegmentedBarItem : ContentControl, ISelectable
	{
		// Property: IsSelected
		/// <summary>
		/// Identifies the <see cref="IsSelected"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<bool> IsSelectedProperty = SelectingItemsControl.IsSelectedProperty.AddOwner<SegmentedBarItem>();
		static SegmentedBarItem()
		{
			// Items take keyboard focus by default.
			FocusableProperty.OverrideDefaultValue<SegmentedBarItem>(true);
			// Keeps the :selected pseudo-class in step with every change of IsSelected, however it
			// is set.
			IsSelectedProperty.Changed.AddClassHandler<SegmentedBarItem>((x, e) => x.UpdatePseudoClasses());
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SegmentedBarItem"/> class.
		/// </summary>
		public SegmentedBarItem()
		{
			// Sets the initial :selected state, since the change handler does not run for the
			// default value.
			this.UpdatePseudoClasses();
		}

		/// <summary>
		/// Updates the control's pseudo-classes.
		/// </summary>
		private void UpdatePseudoClasses()
		{
			this.PseudoClasses.Set(":selected", this.IsSelected);
		}

		public bool IsSelected
		{
			get { return GetValue(IsSelectedProperty); }
			set { SetValue(IsSelectedProperty, value); }
		}

		/// <summary>
		/// Creates an AutomationPeer (<see cref="global::Avalonia.Automation.Peers.AutomationPeer"/>)
		/// for this <see cref="SegmentedBarItem"/>.
		/// </summary>
		/// <returns>A <see cref="SegmentedBarItemAutomationPeer"/> for this <see cref="SegmentedBarItem"/>.</returns>
		protected override AutomationPeer OnCreateAutomationPeer()
			=> new SegmentedBarItemAutomationPeer(this);

		/// <summary>
		/// Called before the <see cref="InputElement.PointerPressed"/> event occurs.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected override void OnPointerPressed(PointerPressedEventArgs e)
		{
			base.OnPointerPressed(e);

			// Cleared on every press so a stale point from an earlier press cannot select on a
			// later release.
			this.pressedPoint = null;

			if (
					!e.Handled &&
					ItemsControl.ItemsControlFromItemContainer(this) is SegmentedBar owner &&
					e.GetCurrentPoint(this) is PointerPoint point &&
					point.Properties.PointerUpdateKind is PointerUpdateKind updateKind && (updateKind == PointerUpdateKind.LeftButtonPressed || updateKind == PointerUpdateKind.RightButtonPressed))
			{
				// Update selection immediately since this is how the tab control works and feels the best
				if (point.Pointer.Type == PointerType.Mouse)
					e.Handled = owner.UpdateSelectionFromPointerEvent(this, e);
				else
				{
					// Track the press position to verify on release
					this.pressedPoint = point.Position;
				}
			}
		}

		/// <summary>
		/// Called before the <see cref="InputElement.PointerReleased"/> event occurs.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected override void OnPointerReleased(PointerReleasedEventArgs e)
		{
			base.OnPointerReleased(e);
			
			// Update selection if pressed and not elsewhere and within bounds
			if (!e.Handled && pressedPoint != null && ((e.InitialPressMouseButton is MouseButton.Left) || (e.InitialPressMouseButton is MouseButton.Right)))
			{
				// Verify released on the same item
				var point = e.GetCurrentPoint(this);
				// Falls back to a 4x4 tap size when the application has no platform
				// settings.
				var tapSize = Application.Current?.PlatformSettings?.GetTapSize(point.Pointer.Type) ?? new Size(4, 4);
				// A zero-size rect at the press point, grown by the tap size on each side; with
				// the 4x4 fallback, a press at (10,10) gives a 8x8 area from (6,6) to (14,14).
				var tapRect = new Rect(this.pressedPoint.Value, new Size()).Inflate(new Thickness(tapSize.Width, tapSize.Height));

				// Both tests are exclusive, so a release exactly on the item's edge or on the tap
				// area's edge does not select.
				if (new Rect(this.Bounds.Size).ContainsExclusive(point.Position) && tapRect.ContainsExclusive(point.Position))
				{
					if (ItemsControl.ItemsControlFromItemContainer(this) is SegmentedBar owner && owner.UpdateSelectionFromPointerEvent(this, e))
					{
						// Touch and pen releases are re-raised on the owner after selecting; mouse
						// presses never reach here because they select on press and leave the
						// press point null.
						if (e.Pointer.Type != PointerType.Mouse)
							owner.RaiseEvent(e);
						// Only marked handled when the owner accepted the selection change.
						e.Handled = true;
					}
				}
			}

			// Cleared on every release, whether or not selection happened.
			this.pressedPoint = null;
		}

		/// <summary>
		/// Called before the <see cref="Visual.SizeChanged"/> event occurs.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected override void OnSizeChanged(SizeChangedEventArgs e)
		{
			base.OnSizeChanged(e);
			
			// Notify owner to update the indicator bounds
			var owner = this.FindAncestorOfType<SegmentedBar>();
			// An item not yet inside a bar has nothing to notify.
			if (owner != null)
				owner.NotifySegmentedBarItemSizeChanged();
		}
		
		/// <summary>
		/// Returns a string representation of this object.
		/// </summary>
		/// <returns>
		/// A string representation of this object.
		/// </returns>
		public override string ToString()
			=> this.GetType().FullName ?? "";

		/// <summary>
		/// Gets or sets the point where the item was originally pressed.
		/// </summary>
		private Point? pressedPoint;
	}
}
