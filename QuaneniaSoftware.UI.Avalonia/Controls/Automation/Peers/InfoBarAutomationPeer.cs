#nullable disable
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Exposes <see cref="InfoBar"/> automation type information.
/// </summary>
public class InfoBarAutomationPeer : ContentControlAutomationPeer {
  /// <summary>
  /// Initializes a new instance of the <see cref="InfoBarAutomationPeer"/> class.
  /// </summary>
  /// <param name="owner">The owner <see cref="InfoBar"/> of this automation peer.</param>
  public InfoBarAutomationPeer(InfoBar owner) : base(owner) {
  }

  /// <summary>
  /// Gets the control type for the element that is associated with the UI Automation peer.
  /// </summary>
  /// <returns>The control type.</returns>
  protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.StatusBar;

  /// <summary>
  /// The runtime type name is used, so a subclass reports its own class name.
  /// </summary>
  protected override string GetClassNameCore() => Owner.GetType().Name;

  /// <summary>
  /// A StatusBar control type lets assistive tools treat the bar as a status message area.
  /// </summary>
  protected override string GetLocalizedControlTypeCore() => "info bar";
}
