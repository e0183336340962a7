using Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents a button that shows its content as a card, in the appearance that the theme definition picks.
/// </summary>
public class Card : Button {

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new CardAutomationPeer(this);
}
