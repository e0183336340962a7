#nullable disable
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Exposes <see cref="AvatarGroup"/> automation type information.
/// </summary>
public class AvatarGroupAutomationPeer : ItemsControlAutomationPeer {
  /// <summary>
  /// Initializes a new instance of the <see cref="AvatarGroupAutomationPeer"/> class.
  /// </summary>
  /// <param name="owner">The owner <see cref="AvatarGroup"/> of this automation peer.</param>
  public AvatarGroupAutomationPeer(AvatarGroup owner) : base(owner) {
  }

  /// <summary>
  /// The items are exposed through the items-control base, and only the type name shown to
  /// assistive tools is changed.
  /// </summary>
  protected override string GetLocalizedControlTypeCore() => "avatar group";
}
