using System;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Themes;
using QuaneniaSoftware.UI.Avalonia;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Collections;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
namespace QuaneniaSoftware.UI.Avalonia.Controls
{
	/// <summary>
	/// Represents a collection of <see cref="Avatar"/> objects.
	/// </summary>
	[TemplatePart("PART_OverflowButton", typeof(Button))]
	[TemplatePart("PART_OverflowPanel", typeof(Panel))]
	public class AvatarGroup : ItemsControl, IOverflowingItemsControl
	{
		/// <summary>
		/// Cached backing value for the direct IsOverflowed property; it changes only through
		/// UpdateIsOverflowed, so it always equals CanOverflowItems() &amp;&amp;
		/// OverflowedItemCount &gt; 0.
		/// </summary>
		private bool _isOverflowed;
		/// <summary>
		/// Identifies the ItemLength dependency property.
		/// </summary>
		public static readonly StyledProperty<double> ItemLengthProperty = AvaloniaProperty.Register<AvatarGroup, double>(nameof(ItemLength), 40);

		/// <summary>
		/// Identifies the MaxInlineCount dependency property.
		/// </summary>
		public static readonly StyledProperty<int> MaxInlineCountProperty = AvaloniaProperty.Register<AvatarGroup, int>(nameof(MaxInlineCount), Int32.MaxValue);

		/// <summary>
		/// Identifies the IsOverflowed dependency property.
		/// </summary>
		public static readonly DirectProperty<AvatarGroup, bool> IsOverflowedProperty = AvaloniaProperty.RegisterDirect<AvatarGroup, bool>(
			nameof(IsOverflowed),
			o => o.IsOverflowed);

		/// <summary>
		/// Identifies the OverflowedItemCount dependency property.
		/// </summary>
		public static readonly StyledProperty<int> OverflowedItemCountProperty = OverflowingItemsControlPanelBase.OverflowedItemCountProperty.AddOwner<AvatarGroup>();

		/// <summary>
		/// Identifies the OverflowKind dependency property.
		/// </summary>
		public static readonly StyledProperty<AvatarGroupOverflowKind> OverflowKindProperty = AvaloniaProperty.Register<AvatarGroup, AvatarGroupOverflowKind>(nameof(OverflowKind), AvatarGroupOverflowKind.Popup);

		/// <summary>
		/// Identifies the OverflowStringFormat dependency property.
		/// </summary>
		public static readonly StyledProperty<string> OverflowStringFormatProperty = AvaloniaProperty.Register<AvatarGroup, string>(nameof(OverflowStringFormat), "+{0}");

		/// <summary>
		/// Identifies the OverlapPercentage dependency property.
		/// </summary>
		public static readonly StyledProperty<double> OverlapPercentageProperty = AvaloniaProperty.Register<AvatarGroup, double>(nameof(OverlapPercentage), 0.2);

		/// <summary>
		/// Set from the template's PART_OverflowPanel; stays null until a template is applied, and
		/// every use of it is null-conditional.
		/// </summary>
		private Panel? overflowPanel;

		static AvatarGroup()
		{
			// The layout inputs (length, inline limit, overlap) affect the items panel and the
			// overflow panel alike, so both are remeasured here rather than just this control.
			ItemLengthProperty.Changed.AddClassHandler<AvatarGroup>((x, e) => x.InvalidatePanels());
			MaxInlineCountProperty.Changed.AddClassHandler<AvatarGroup>((x, e) => x.InvalidatePanels());
			// OverflowedItemCount is written by the overflowing panel through the shared attached
			// property, so this handler is what keeps IsOverflowed in step with the panel's
			// result.
			OverflowedItemCountProperty.Changed.AddClassHandler<AvatarGroup>((x, e) => x.UpdateIsOverflowed());
			// A change of kind can turn overflow on or off with the count left unchanged, so
			// IsOverflowed must be recomputed here as well as the panels remeasured.
			OverflowKindProperty.Changed.AddClassHandler<AvatarGroup>((x, e) => x.OnOverflowKindChanged());
			OverlapPercentageProperty.Changed.AddClassHandler<AvatarGroup>((x, e) => x.InvalidatePanels());
		}

		/// <summary>
		/// Gets a value indicating whether this control that implements <see cref="IOverflowingItemsControl"/> can overflow items.
		/// </summary>
		/// <returns><see langword="true" /> if the control can overflow items; otherwise <see langword="false" />.</returns>
		bool IOverflowingItemsControl.CanOverflow
		{
			// The panels ask this to decide whether to move items into the overflow area; with
			// OverflowKind None nothing overflows, whatever MaxInlineCount is.
			get => CanOverflowItems();
		}

		/// <summary>
		/// Gets the <see cref="Panel" /> hosting the items, which can overflow.
		/// </summary>
		Panel? IOverflowingItemsControl.ItemsHostPanel
		{
			get => ItemsPanelRoot;
		}

		/// <summary>
		/// Gets the <see cref="Panel" /> hosting the items overflowed.
		/// </summary>
		Panel? IOverflowingItemsControl.OverflowPanel
		{
			get => OverflowPanelElement;
		}

		/// <summary>
		/// None is the only kind that disables overflow; every other kind permits it.
		/// </summary>
		private bool CanOverflowItems() => OverflowKind != AvatarGroupOverflowKind.None;

		/// <summary>
		/// Either panel may be null before the template is applied or before the items panel is
		/// created; invalidating measure then does nothing.
		/// </summary>
		private void InvalidatePanels()
		{
			ItemsPanelRoot?.InvalidateMeasure();
			
			overflowPanel?.InvalidateMeasure();
		}

		private void OnOverflowKindChanged()
		{
			InvalidatePanels();
			
			// Must follow the kind change: with kind None a nonzero OverflowedItemCount still
			// gives IsOverflowed false. For example, a count of 3 gives true under Popup and false
			// under None.
			UpdateIsOverflowed();
		}
		
		/// <summary>
		/// Gets or sets the overflow panel.
		/// </summary>
		private Panel? OverflowPanelElement { get => overflowPanel; set => overflowPanel = value; }

		/// <summary>
		/// Both conditions are required, so a panel that reports a stale count while overflow is
		/// disabled never raises the flag.
		/// </summary>
		private void UpdateIsOverflowed()
			=> IsOverflowed = CanOverflowItems() && OverflowedItemCount > 0;

		/// <summary>
		/// Clears the container for the specified item.
		/// </summary>
		/// <param name="container">The container element.</param>
		protected override void ClearContainerForItemOverride(Control container)
		{
			// Undoes the bindings made in PrepareContainerForItemOverride, so a recycled or
			// removed Avatar does not keep the group's ItemLength as its size.
			if (container is Avatar avatar)
			{
				avatar.ClearValue(WidthProperty);
				avatar.ClearValue(HeightProperty);
			}
			
			// Clearing runs before the base call, mirroring preparation, where the size bindings
			// are set before the base call.
			base.ClearContainerForItemOverride(container);
		}

		/// <summary>
		/// Returns a new <see cref="Avatar" />
		/// </summary>
		/// <param name="item">The item.</param>
		/// <param name="index">The item index.</param>
		/// <param name="recycleKey">The recycle key.</param>
		/// <returns></returns>
		protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey)
			=> new Avatar();

		/// <summary>
		/// Gets or sets a value indicating whether overflow is occuring.
		/// </summary>
		public bool IsOverflowed
		{
			get => _isOverflowed;
			// Read-only from outside; SetAndRaise raises a change only when the value actually
			// differs.
			private set => SetAndRaise(IsOverflowedProperty, ref _isOverflowed, value);
		}
		
		/// <summary>
		/// Gets or sets the length of items.
		/// </summary>
		public double ItemLength
		{
			get => GetValue(ItemLengthProperty);
			set => SetValue(ItemLengthProperty, value);
		}

		/// <summary>
		/// Gets or sets the maximum inline count of items.
		/// </summary>
		public int MaxInlineCount
		{
			get => GetValue(MaxInlineCountProperty);
			set => SetValue(MaxInlineCountProperty, value);
		}
		
		/// <summary>
		/// Returns a value indicating whether to use recycling.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <param name="index">The item index.</param>
		/// <param name="recycleKey">The recycle key.</param>
		/// <returns><see langword="true" /> if recycling is needed; otherwise, <see langword="false" />.</returns>
		protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey)
			=> NeedsContainer<Avatar>(item, out recycleKey);

		/// <summary>
		/// Called when the control is added to a rooted visual tree and the template is applied.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
		{
			base.OnApplyTemplate(e);
			
			// Get throws if the template has no PART_OverflowPanel, so a custom template must
			// provide a Panel with that name.
			OverflowPanelElement = e.NameScope.Get<Panel>("PART_OverflowPanel");
		}

		/// <summary>
		/// Creates the <see cref="AutomationPeer" /> for this control.
		/// </summary>
		/// <returns><see cref="QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers.AvatarGroupAutomationPeer" />.</returns>
		protected override AutomationPeer OnCreateAutomationPeer() => new QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers.AvatarGroupAutomationPeer(this);

		/// <summary>
		/// Gets or sets the number of overflowed items.
		/// </summary>
		public int OverflowedItemCount
		{
			get => GetValue(OverflowedItemCountProperty);
			// The setter is private, but the value is normally supplied by the panel through the
			// attached property that this property shares as owner.
			private set => SetValue(OverflowedItemCountProperty, value);
		}
		
		/// <summary>
		/// Gets or sets the overflow kind.
		/// </summary>
		public AvatarGroupOverflowKind OverflowKind
		{
			get => GetValue(OverflowKindProperty);
			set => SetValue(OverflowKindProperty, value);
		}

		/// <summary>
		/// Gets or sets the overflow string format.
		/// </summary>
		public string OverflowStringFormat
		{
			get => GetValue(OverflowStringFormatProperty);
			set => SetValue(OverflowStringFormatProperty, value);
		}
		
		/// <summary>
		/// Gets or sets the overlap percentage.
		/// </summary>
		public double OverlapPercentage
		{
			get => GetValue(OverlapPercentageProperty);
			set => SetValue(OverlapPercentageProperty, value);
		}

		/// <summary>
		/// Prepares the specified container for use as an <see cref="Avatar" />.
		/// </summary>
		/// <param name="container">The container element.</param>
		/// <param name="item">The item.</param>
		/// <param name="index">The item index.</param>
		protected override void PrepareContainerForItemOverride(Control container, object? item, int index)
		{
			if (container is Avatar avatar)
			{
				// Width and Height are both bound one-way to ItemLength, which keeps every avatar
				// square and the same size. For example, the default of 40 gives 40×40 items.
				avatar.BindToProperty(WidthProperty, this, ItemLengthProperty, BindingMode.OneWay);
				avatar.BindToProperty(HeightProperty, this, ItemLengthProperty, BindingMode.OneWay);
			}
			
			// The size bindings are applied before the base call, so any preparation done by the
			// base already sees the bound size.
			base.PrepareContainerForItemOverride(container, item, index);
		}
	}
}
