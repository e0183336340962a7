using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia;
using System;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Exposes <see cref="SegmentedBarItem"/> automation type information.
/// </summary>
public class SegmentedBarItemAutomationPeer : ContentControlAutomationPeer, ISelectionItemProvider {
  /// <summary>
  /// Initializes a new instance of the <see cref="SegmentedBarItemAutomationPeer"/> class.
  /// </summary>
  /// <param name="owner">The owner <see cref="SegmentedBarItem"/> of this automation peer.</param>
  public SegmentedBarItemAutomationPeer(SegmentedBarItem owner) : base(owner) {
  }

  #region ISelectionItemProvider

  /// <summary>
  /// Gets a value indicating whether an item is selected.
  /// </summary>
  /// <returns>A value indicating whether an item is selected.</returns>
  public bool IsSelected => Owner.GetValue(SegmentedBarItem.IsSelectedProperty);

  /// <summary>
  /// Gets the UI Automation provider that implements <see cref="ISelectionProvider"/> and acts as the container for the calling object.
  /// </summary>
  ISelectionProvider? ISelectionItemProvider.SelectionContainer {
    // The selection container is the parent's provider, and it is null when the parent is not a
    // Control or does not implement ISelectionProvider.
    get {
      if (Owner.Parent is Control control)
        return GetOrCreate(control).GetProvider<ISelectionProvider>();

      return default;
    }
  }
  /// <summary>
  /// Only single selection is supported, so this call succeeds only when the item is already
  /// selected.
  /// </summary>
  void ISelectionItemProvider.AddToSelection() {
    // Adding to selection for this provider isn't supported yet since only a single selection can be supported currently
    if (IsSelected != true) throw new InvalidOperationException();
  }
  /// <summary>
  /// Removal is rejected while the item is selected, because a selected segment cannot be cleared
  /// on its own.
  /// </summary>
  void ISelectionItemProvider.RemoveFromSelection() {
    // Removed from selection for this provider isn't supported yet since only a single selection can be supported currently
    if (IsSelected == true) throw new InvalidOperationException();
  }
  /// <summary>
  /// EnsureEnabled throws when the item is disabled, before the selection is changed.
  /// </summary>
  void ISelectionItemProvider.Select() {
    EnsureEnabled();

    if (Owner.Parent is SelectingItemsControl parent) {
      int index = parent.IndexFromContainer(Owner);
      // An index of -1 means the item is not a container of this parent, so the selection is left
      // unchanged.
      if (index != -1)
        parent.SelectedIndex = index;
    }
  }

  #endregion

  /// <summary>
  /// Gets the control type for the element that is associated with the UI Automation peer.
  /// </summary>
  /// <returns>The control type.</returns>
  protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.ListItem;

  protected override string GetClassNameCore() => Owner.GetType().Name;

  protected override string GetLocalizedControlTypeCore() => "segmented bar item";

  protected override bool IsContentElementCore() => true;

  protected override bool IsControlElementCore() => true;
}
