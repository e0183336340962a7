namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Provides extension methods for the standard buttons and results of a prompt.
/// </summary>
public static class UserPromptExtensions {

	/// <summary>
	/// The results in the order their buttons appear.
	/// </summary>
	private static readonly MessageBoxResult[] buttonOrder = {
		MessageBoxResult.OK, MessageBoxResult.Yes, MessageBoxResult.No, MessageBoxResult.Abort, MessageBoxResult.Retry,
		MessageBoxResult.Ignore, MessageBoxResult.Cancel, MessageBoxResult.Close, MessageBoxResult.Help,
	};

	/// <summary>
	/// Returns the result of each standard button in the set, in the order the buttons appear.
	/// </summary>
	/// <param name="buttons">The standard buttons.</param>
	/// <returns>The results.</returns>
	public static IEnumerable<MessageBoxResult> ToResults(this MessageBoxButtons buttons)
		=> buttonOrder.Where(result => buttons.HasFlag((MessageBoxButtons)result));

	/// <summary>
	/// Returns the button text of a result, with an underscore before its access key.
	/// </summary>
	/// <param name="result">The result.</param>
	/// <returns>The text, empty for a result that has no standard button.</returns>
	public static string ToUIButtonText(this MessageBoxResult result)
		=> buttonOrder.Contains(result) ? "_" + result : string.Empty;
}
