#nullable disable
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Exposes <see cref="SettingsGroup"/> automation type information.
/// </summary>
public class SettingsGroupAutomationPeer : ItemsControlAutomationPeer {
  /// <summary>
  /// Initializes a new instance of the <see cref="SettingsGroupAutomationPeer"/> class.
  /// </summary>
  /// <param name="owner">The owner <see cref="SettingsGroup"/> of this automation peer.</param>
  public SettingsGroupAutomationPeer(SettingsGroup owner) : base(owner) {
  }

  /// <summary>
  /// Gets the control type for the element that is associated with the UI Automation peer.
  /// </summary>
  /// <returns>The control type.</returns>
  protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Group;

  /// <summary>
  /// Groups the setting items for assistive tools under a single named container.
  /// </summary>
  protected override string GetLocalizedControlTypeCore() => "settings group";
}
