/*
 * Exposes a UserPromptControl to UI automation as a Pane that can be toggled through IsChecked and
 * expanded or collapsed through IsExpanded. GetProviderCore hides each pattern when the control
 * lacks the matching feature, so clients see toggle support only with checkbox content and expand
 * support only when the control can expand.
 */
#nullable disable
using System;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

public class UserPromptControlAutomationPeer : ControlAutomationPeer, IExpandCollapseProvider, IToggleProvider {
  /// <summary>
  /// Initializes a new instance of the <see cref="UserPromptControlAutomationPeer"/> class.
  /// </summary>
  /// <param name="owner">The owner <see cref="UserPromptControl"/> of this automation peer.</param>
  public UserPromptControlAutomationPeer(UserPromptControl owner) : base(owner) {
  }

  #region IToggleProvider

  /// <summary>
  /// A disabled control throws ElementNotEnabledException and keeps its IsChecked value; otherwise
  /// the value is flipped.
  /// </summary>
  public void Toggle() {
    if (!IsEnabled())
      throw new ElementNotEnabledException();

    if (Owner is UserPromptControl userPromptControl)
      userPromptControl.IsChecked = !userPromptControl.IsChecked;
  }
  /// <summary>
  /// Indeterminate arises only if the owner is not a UserPromptControl.
  /// </summary>
  public ToggleState ToggleState =>
    Owner is UserPromptControl userPromptControl
      ? (userPromptControl.IsChecked ? ToggleState.On : ToggleState.Off)
      : ToggleState.Indeterminate;

  #endregion

  #region IExpandCollapseProvider

  /// <summary>
  /// CanExpand is not checked here; it only decides whether GetProviderCore offers this pattern.
  /// </summary>
  public void Collapse() {
    if (!IsEnabled())
      throw new ElementNotEnabledException();

    if (Owner is UserPromptControl userPromptControl)
      userPromptControl.IsExpanded = false;
  }
  public void Expand() {
    if (!IsEnabled())
      throw new ElementNotEnabledException();

    if (Owner is UserPromptControl userPromptControl)
      userPromptControl.IsExpanded = true;
  }
  public ExpandCollapseState ExpandCollapseState =>
    Owner is UserPromptControl userPromptControl && userPromptControl.IsExpanded ? ExpandCollapseState.Expanded :
      ExpandCollapseState.Collapsed;
  bool IExpandCollapseProvider.ShowsMenu => false;

  #endregion

  /// <summary>
  /// Gets the control type for the element that is associated with the UI Automation peer.
  /// </summary>
  /// <returns>The control type.</returns>
  protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Pane;

  protected override string GetClassNameCore() => Owner.GetType().Name;

  [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
  protected override string GetLocalizedControlTypeCore() => "user prompt control";

  /// <summary>
  /// Returning null hides a pattern this class implements; for example, with CanExpand false a
  /// request for IExpandCollapseProvider yields null, while other provider types fall through to
  /// the base lookup.
  /// </summary>
  protected override object? GetProviderCore(Type providerType) {
    if (Owner is not UserPromptControl userPromptControl)
      return base.GetProviderCore(providerType);

    if ((providerType == typeof(IToggleProvider)) && !userPromptControl.HasCheckBoxContent)
      return null;
    else if ((providerType == typeof(IExpandCollapseProvider)) && !userPromptControl.CanExpand)
      return null;

    return base.GetProviderCore(providerType);
  }
}
