using System.ComponentModel;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Provides data for the <see cref="UserPromptControl.Responding"/> event, which a handler can cancel.
/// </summary>
public class UserPromptResponseEventArgs : CancelEventArgs {

	/// <summary>
	/// Gets or sets the response.
	/// </summary>
	public object? Response { get; set; }
}
