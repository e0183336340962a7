#nullable disable
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Exposes <see cref="Card"/> automation type information.
/// </summary>
public class CardAutomationPeer : ButtonAutomationPeer {
  /// <summary>
  /// Initializes a new instance of the <see cref="CardAutomationPeer"/> class.
  /// </summary>
  /// <param name="owner">The owner <see cref="Card"/> of this automation peer.</param>
  public CardAutomationPeer(Card owner) : base(owner) {
  }

  /// <summary>
  /// Gets the control type for the element that is associated with the UI Automation peer.
  /// </summary>
  /// <returns>The control type.</returns>
  protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Group;

  /// <summary>
  /// The control type is reported as Group, but the button base still allows the card to be
  /// invoked.
  /// </summary>
  protected override string GetLocalizedControlTypeCore() => "card";
}
