namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Provides event data for the <c>InfoBar.Closing</c> event.
/// </summary>
/// <param name="reason">An <see cref="InfoBarCloseReason"/> that specifies the reason the InfoBar is closing.</param>
public class InfoBarClosingEventArgs(InfoBarCloseReason reason) : CancelRoutedEventArgs()
{
	/// <summary>
	/// The reason is fixed at construction; handlers can cancel the close but cannot change why it
	/// happened.
	/// </summary>
	private readonly InfoBarCloseReason reason = reason;


	/// <summary>
	/// Gets a value that specifies the reason the InfoBar is closing.
	/// </summary>
	public InfoBarCloseReason Reason => this.reason;
}
