using System.Collections.Specialized;
using Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// The base class for an items panel that realizes a container for every item and moves the
/// containers that do not fit into the overflow panel of its <see cref="IOverflowingItemsControl"/>.
/// </summary>
public abstract class OverflowingItemsControlPanelBase : VirtualizingPanel {

	/// <summary>
	/// Identifies the OverflowedItemCount attached property: how many items the panel moved to the overflow panel.
	/// </summary>
	public static readonly AttachedProperty<int> OverflowedItemCountProperty = AvaloniaProperty.RegisterAttached<OverflowingItemsControlPanelBase, Control, int>("OverflowedItemCount");

	/// <summary>
	/// The realized containers, by item index.
	/// </summary>
	private readonly List<Control> containers = new();

	/// <summary>
	/// Gets the number of overflowed items.
	/// </summary>
	public static int GetOverflowedItemCount(AvaloniaObject obj) => obj.GetValue(OverflowedItemCountProperty);

	/// <summary>
	/// Sets the number of overflowed items.
	/// </summary>
	public static void SetOverflowedItemCount(AvaloniaObject obj, int value) => obj.SetValue(OverflowedItemCountProperty, value);

	/// <summary>
	/// Gets whether items can move to an overflow panel.
	/// </summary>
	protected bool IsOverflowSupported => this.ItemsControl is IOverflowingItemsControl { CanOverflow: true, OverflowPanel: not null };

	private Panel? OverflowPanel => (this.ItemsControl as IOverflowingItemsControl)?.OverflowPanel;

	/// <summary>
	/// Creates the containers of the items that have none yet, in this panel.
	/// </summary>
	protected void RealizeAllContainers() {
		var generator = this.ItemContainerGenerator;
		if (generator is null)
			return;
		var items = this.Items;
		for (var index = containers.Count; index < items.Count; index++) {
			var item = items[index];
			var container = generator.NeedsContainer(item, index, out var recycleKey)
				? generator.CreateContainer(item, index, recycleKey)
				: (Control)item!;
			generator.PrepareItemContainer(container, item, index);
			containers.Add(container);
			this.AddInternalChild(container);
			generator.ItemContainerPrepared(container, item, index);
		}
	}

	/// <summary>
	/// Moves a container from the overflow panel into this panel, at the specified index.
	/// </summary>
	protected void MoveChildToThisPanel(int index, Control child) {
		if (this.Children.Contains(child))
			return;
		this.OverflowPanel?.Children.Remove(child);
		this.InsertInternalChild(Math.Min(index, this.Children.Count), child);
	}

	/// <summary>
	/// Moves a container from this panel into the overflow panel, at the specified index.
	/// </summary>
	protected void MoveChildToOverflowPanel(int index, Control child) {
		var overflowPanel = this.OverflowPanel;
		if (overflowPanel is null || overflowPanel.Children.Contains(child))
			return;
		this.RemoveInternalChild(child);
		overflowPanel.Children.Insert(Math.Min(index, overflowPanel.Children.Count), child);
	}

	/// <inheritdoc/>
	protected override void OnItemsChanged(IReadOnlyList<object?> items, NotifyCollectionChangedEventArgs e) {
		base.OnItemsChanged(items, e);
		// Every container is made again, so the indexes stay in step with the items.
		foreach (var container in containers) {
			if (!this.Children.Contains(container))
				this.OverflowPanel?.Children.Remove(container);
			else
				this.RemoveInternalChild(container);
			this.ItemContainerGenerator?.ClearItemContainer(container);
		}
		containers.Clear();
		this.InvalidateMeasure();
	}

	/// <inheritdoc/>
	protected override Control? ScrollIntoView(int index) {
		this.RealizeAllContainers();
		var container = this.ContainerFromIndex(index);
		container?.BringIntoView();
		return container;
	}

	/// <inheritdoc/>
	protected override Control? ContainerFromIndex(int index) => index >= 0 && index < containers.Count ? containers[index] : null;

	/// <inheritdoc/>
	protected override int IndexFromContainer(Control container) => containers.IndexOf(container);

	/// <inheritdoc/>
	protected override IEnumerable<Control>? GetRealizedContainers() => containers;
}
