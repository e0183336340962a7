/*
 * Lets UI automation clients expand and collapse a SettingsExpander by reading and writing its
 * IsExpanded property, and reports it as a Group. Expand and Collapse reject a disabled owner
 * before changing anything, and state reads fall back to Collapsed.
 */
#nullable disable
using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Exposes <see cref="SettingsExpander"/> automation type information.
/// </summary>
public class SettingsExpanderAutomationPeer : ItemsControlAutomationPeer, IExpandCollapseProvider {
  /// <summary>
  /// Initializes a new instance of the <see cref="SettingsExpanderAutomationPeer"/> class.
  /// </summary>
  /// <param name="owner">The owner <see cref="SettingsExpander"/> of this automation peer.</param>
  public SettingsExpanderAutomationPeer(SettingsExpander owner) : base(owner) {
  }

  #region IExpandCollapseProvider

  /// <summary>
  /// A disabled expander throws ElementNotEnabledException and keeps its state; if the owner is not
  /// a SettingsExpander the write is skipped silently.
  /// </summary>
  public void Collapse() {
    if (!IsEnabled())
      throw new ElementNotEnabledException();

    if (Owner is SettingsExpander settingsExpander)
      settingsExpander.IsExpanded = false;
  }
  public void Expand() {
    if (!IsEnabled())
      throw new ElementNotEnabledException();

    if (Owner is SettingsExpander settingsExpander)
      settingsExpander.IsExpanded = true;
  }
  /// <summary>
  /// IsExpanded true maps to Expanded and false to Collapsed; no other state is ever reported.
  /// </summary>
  public ExpandCollapseState ExpandCollapseState {
    get {
      if (Owner is SettingsExpander settingsExpander)
        return settingsExpander.IsExpanded ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed;

      return ExpandCollapseState.Collapsed;
    }
  }
  bool IExpandCollapseProvider.ShowsMenu => false;

  #endregion

  protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Group;

  protected override string GetLocalizedControlTypeCore() => "settings expander";
}
