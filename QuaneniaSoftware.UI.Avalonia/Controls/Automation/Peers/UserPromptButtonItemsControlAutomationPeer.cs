#nullable disable
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Exposes <see cref="UserPromptButtonItemsControl"/> automation type information.
/// </summary>
public class UserPromptButtonItemsControlAutomationPeer : ItemsControlAutomationPeer {
  /// <summary>
  /// Initializes a new instance of the <see cref="UserPromptButtonItemsControlAutomationPeer"/> class.
  /// </summary>
  /// <param name="owner">The owner <see cref="UserPromptButtonItemsControl"/> of this automation peer.</param>
  public UserPromptButtonItemsControlAutomationPeer(UserPromptButtonItemsControl owner) : base(owner) {
  }

  /// <summary>
  /// Describes the row of prompt buttons to assistive tools as "buttons".
  /// </summary>
  protected override string GetLocalizedControlTypeCore() => "buttons";
}
