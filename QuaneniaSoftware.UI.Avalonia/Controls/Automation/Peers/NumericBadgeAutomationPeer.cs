#nullable disable
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using System;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Exposes <see cref="NumericBadge"/> automation type information.
/// </summary>
public class NumericBadgeAutomationPeer : BadgeAutomationPeer, IValueProvider {
  /// <summary>
  /// Initializes a new instance of the <see cref="NumericBadgeAutomationPeer"/> class.
  /// </summary>
  /// <param name="owner">The owner <see cref="NumericBadge"/> of this automation peer.</param>
  public NumericBadgeAutomationPeer(NumericBadge owner) : base(owner) {
  }

  #region IValueProvider

  /// <summary>
  /// Gets a value that indicates whether the value of the control can be changed.
  /// </summary>
  /// <returns>A value that indicates whether the value of the control can be changed.</returns>
  public bool IsReadOnly => true;
  /// <summary>
  /// The badge count is derived from its Count property, so setting the value through automation is
  /// always rejected.
  /// </summary>
  void IValueProvider.SetValue(string value) { throw new InvalidOperationException(); }

  /// <summary>
  /// Gets the value of the element that is associated with the UI Automation peer.
  /// </summary>
  /// <returns>The value of the element that is associated with the UI Automation peer.</returns>
  public string Value => ((NumericBadge)Owner).Count.ToString();

  #endregion

  /// <summary>
  /// The reported Value comes from Count, for example a count of 5 gives "5".
  /// </summary>
  protected override string GetLocalizedControlTypeCore() => "numeric badge";
}
