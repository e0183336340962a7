#nullable disable
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Exposes <see cref="Badge"/> automation type information.
/// </summary>
public class BadgeAutomationPeer : ContentControlAutomationPeer {
  /// <summary>
  /// Initializes a new instance of the <see cref="BadgeAutomationPeer"/> class.
  /// </summary>
  /// <param name="owner">The owner <see cref="Badge"/> of this automation peer.</param>
  public BadgeAutomationPeer(Badge owner) : base(owner) {
  }

  /// <summary>
  /// Gets the control type for the element that is associated with the UI Automation peer.
  /// </summary>
  /// <returns>The control type.</returns>
  protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Custom;

  /// <summary>
  /// The runtime type name is used, so a subclass such as NumericBadge reports its own class name.
  /// </summary>
  protected override string GetClassNameCore() => Owner.GetType().Name;

  protected override string GetLocalizedControlTypeCore() => "badge";

  /// <summary>
  /// Both content and control views leave the badge out, so it does not appear as a separate
  /// element when the tree is browsed.
  /// </summary>
  protected override bool IsContentElementCore() => false;

  protected override bool IsControlElementCore() => false;
}
