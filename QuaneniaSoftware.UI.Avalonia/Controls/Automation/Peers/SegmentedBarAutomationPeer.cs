#nullable disable
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Exposes <see cref="SegmentedBar"/> automation type information.
/// </summary>
public class SegmentedBarAutomationPeer : SelectingItemsControlAutomationPeer {
  /// <summary>
  /// Initializes a new instance of the <see cref="SegmentedBarAutomationPeer"/> class.
  /// </summary>
  /// <param name="owner">The owner <see cref="SegmentedBar"/> of this automation peer.</param>
  public SegmentedBarAutomationPeer(SegmentedBar owner) : base(owner) {
  }

  /// <summary>
  /// Gets the control type for the element that is associated with the UI Automation peer.
  /// </summary>
  /// <returns>The control type.</returns>
  protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.List;

  /// <summary>
  /// Reported as a List so that its items, which report themselves as ListItem, appear as a choice
  /// among segments.
  /// </summary>
  protected override string GetLocalizedControlTypeCore() => "segmented bar";
}
