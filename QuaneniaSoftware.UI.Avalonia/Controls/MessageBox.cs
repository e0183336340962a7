namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Provides methods for displaying messages and getting user input.
/// </summary>
public abstract class MessageBox
{
	/// <summary>
	/// Wraps the message in a wrapping text block so long text flows within the auto-sized width
	/// instead of widening the prompt.
	/// </summary>
	private static object GetContent(string message)
		=> new TextBlock
		{
			Margin = new Thickness(0, 0, 10, 0),
			Text = message,
			TextWrapping = global::Avalonia.Media.TextWrapping.Wrap,
		};

	/// <summary>
	/// Multicast delegate: each registration is appended and all registered callbacks run, in
	/// registration order, on every Show call.
	/// </summary>
	private static Action<UserPromptBuilder>? globalBuilderConfigureCallback;


	/// <summary>
	/// Shared by both public Show overloads; a null owner is passed straight to the builder.
	/// </summary>
	private static async Task<MessageBoxResult> InternalShow(
		TopLevel? owner,
		string message,
		string? caption,
		MessageBoxButtons button = MessageBoxButtons.OK,
		MessageBoxImage image = MessageBoxImage.None,
		MessageBoxResult defaultResult = MessageBoxResult.None,
		Action<UserPromptBuilder>? configure = null)
	{
		var builder = UserPromptBuilder.Configure();
		// Global callbacks run first, before the per-call settings below, so the fixed title,
		// content, buttons and default result chained after them replace anything they set for
		// those.
		globalBuilderConfigureCallback?.Invoke(builder);

		// The per-call configure delegate is handed to AfterInitialize rather than invoked here,
		// so it is deferred rather than applied at this point in the chain.
		return await builder.AfterInitialize(configure)
			.WithOwner(owner)
			.WithTitle(caption)
			.WithStatusImage(image)
			.WithContent(GetContent(message))
			.WithStandardButtons(button)
			.WithDefaultResult(defaultResult)
			.WithAutoSize(true, 400)
			.Show();
	}


	/// <summary>
	/// Registers a callback to be invoked when a builder is configured during <c>Show</c> calls.
	/// </summary>
	/// <param name="callback">The callback to register..</param>
	public static void RegisterGlobalBuilderConfigureCallback(Action<UserPromptBuilder> callback)
		=> globalBuilderConfigureCallback += callback;

	/// <summary>
	/// Displays a message box that has a message and that returns a result.
	/// </summary>
	/// <param name="messageBoxText">The text to display.</param>
	/// <param name="caption">The title bar caption to display.</param>
	/// <param name="button">The button or buttons to display.</param>
	/// <param name="image">The icon image to display.</param>
	/// <param name="defaultResult">The default result of the message box.</param>
	/// <param name="configure">The delegate used to configure the builder.</param>
	public static Task<MessageBoxResult> Show(
		string messageBoxText,
		string? caption = null,
		MessageBoxButtons button = MessageBoxButtons.OK,
		MessageBoxImage image = MessageBoxImage.None,
		MessageBoxResult defaultResult = MessageBoxResult.None,
		Action<UserPromptBuilder>? configure = null)
		=> InternalShow(null, messageBoxText, caption, button, image, defaultResult, configure);

	/// <summary>
	/// Displays a message box that has a message and that returns a result.
	/// </summary>
	/// <param name="owner">A window that will own the modal dialog box.</param>
	/// <param name="messageBoxText">The text to display.</param>
	/// <param name="caption">The title bar caption to display.</param>
	/// <param name="button">The button or buttons to display.</param>
	/// <param name="image">The icon image to display.</param>
	/// <param name="defaultResult">The default result of the message box.</param>
	/// <param name="configure">The delegate used to configure the builder.</param>
	public static Task<MessageBoxResult> Show(
		TopLevel? owner,
		string messageBoxText,
		string? caption = null,
		MessageBoxButtons button = MessageBoxButtons.OK,
		MessageBoxImage image = MessageBoxImage.None,
		MessageBoxResult defaultResult = MessageBoxResult.None,
		Action<UserPromptBuilder>? configure = null)
		=> InternalShow(owner, messageBoxText, caption, button, image, defaultResult, configure);
}
