#nullable disable
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Exposes <see cref="Avatar"/> automation type information.
/// </summary>
public class AvatarAutomationPeer : ButtonAutomationPeer {
  /// <summary>
  /// Initializes a new instance of the <see cref="AvatarAutomationPeer"/> class.
  /// </summary>
  /// <param name="owner">The owner <see cref="Avatar"/> of this automation peer.</param>
  public AvatarAutomationPeer(Avatar owner) : base(owner) {
  }

  /// <summary>
  /// Keeps the button behaviour from its base and reports only its own localized type name.
  /// </summary>
  protected override string GetLocalizedControlTypeCore() => "avatar";
}
