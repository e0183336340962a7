using Avalonia.Automation.Peers;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Exposes <see cref="UserPromptWindow"/> automation type information.
/// </summary>
public class UserPromptWindowAutomationPeer : WindowAutomationPeer {
  /// <summary>
  /// Initializes a new instance of the <see cref="UserPromptWindowAutomationPeer"/> class.
  /// </summary>
  /// <param name="owner">The owner <see cref="UserPromptWindow"/> of this automation peer.</param>
  public UserPromptWindowAutomationPeer(UserPromptWindow owner) : base(owner) {
  }

  /// <summary>
  /// The runtime type name is used, so a subclass reports its own class name instead of the base
  /// window's.
  /// </summary>
  protected override string GetClassNameCore() => Owner.GetType().Name;
}
