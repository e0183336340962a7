// ReSharper disable All

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents a builder of <see cref="Button"/> instances for user prompts.
/// </summary>
[PublicAPI]
public sealed class UserPromptButtonBuilder {
	private static readonly QuaneniaSoftware.Logging.Logger? Logger = QuaneniaSoftware.Logging.LoggerFactory.DefaultInstance?.CreateLogger<UserPromptButtonBuilder>();

	private Func<Button>? buttonFactory;
	/// <summary>
	/// The callback lists start as no-op delegates, so they can be invoked in Build without a null
	/// check, and each registration adds another delegate.
	/// </summary>
	private Action<UserPromptButtonBuilder> afterBuildActions = _ => { };
	private Action<UserPromptButtonBuilder> afterInitializeActions = _ => { };

	private Func<Button, object?>? contentFactory;

	private string? classes;
	private ICommand? command;
	private object? commandParameter;
	private string? contentClipboardText;
	private bool? isCancel;
	private bool? isDefault;
	private Button? instance;
	private MessageBoxResult result;
	private ControlTheme? theme;

	/// <summary>
	/// The constructor is private, so builders are made only through Configure.
	/// </summary>
	private UserPromptButtonBuilder() { }

	/// <summary>
	/// Configures the <see cref="Button"/> elements.
	/// </summary>
	/// <returns>A configured <see cref="UserPromptButtonBuilder"/> instance.</returns>
	public static UserPromptButtonBuilder Configure() {
		return Configure<Button>();
	}

	/// <summary>
	/// Configures the <see cref="Button"/> element.
	/// </summary>
	/// <returns>A configured <see cref="UserPromptButtonBuilder"/> instance.</returns>
	public static UserPromptButtonBuilder Configure<TButton>() where TButton : Button, new() {
		return new() {
			buttonFactory = () => new TButton()
		};
	}

	/// <summary>
	/// Configures the <see cref="Button"/> element.
	/// </summary>
	/// <param name="buttonFactory">A factory to use to create <typeparamref name="TButton"/> instances.</param>
	/// <returns>A configured <see cref="UserPromptButtonBuilder"/> instance.</returns>
	public static UserPromptButtonBuilder Configure<TButton>(Func<TButton> buttonFactory) where TButton : Button {
		// A null factory is rejected here rather than failing later in Build.
		return new() {
			buttonFactory = buttonFactory ?? throw new ArgumentNullException(nameof(buttonFactory))
		};
	}
	
	/// <inheritdoc cref="AfterBuild"/>
	private Action<UserPromptButtonBuilder> AfterBuildActions {
		get => afterBuildActions;
		set => afterBuildActions = value;
	}

	/// <inheritdoc cref="AfterInitialize"/>
	private Action<UserPromptButtonBuilder> AfterInitializeActions {
		get => afterInitializeActions;
		set => afterInitializeActions = value;
	}

	/// <inheritdoc cref="WithContent(System.Func{Avalonia.Controls.Button,object}?)"/>
	private Func<Button, object?>? ContentFactory {
		get => contentFactory;
		set => contentFactory = value;
	}

	/// <summary>
	/// Sets the <see cref="UserPromptButtonBuilder"/> to execute an action after building the button(s).
	/// </summary>
	/// <param name="callback">The callback to execute.</param>
	/// <returns>A configured <see cref="UserPromptButtonBuilder"/> instance.</returns>
	public UserPromptButtonBuilder AfterBuild(Action<UserPromptButtonBuilder> callback) {
		AfterBuildActions += callback;
		return this;
	}

	/// <summary>
	/// Sets the <see cref="UserPromptButtonBuilder"/> to execute an action after initializing the button(s).
	/// </summary>
	/// <param name="callback">The callback to execute.</param>
	/// <returns>A configured <see cref="UserPromptButtonBuilder"/> instance.</returns>
	public UserPromptButtonBuilder AfterInitialize(Action<UserPromptButtonBuilder> callback) {
		AfterInitializeActions += callback;
		return this;
	}

	/// <summary>
	/// Builds a <see cref="Button"/> element.
	/// </summary>
	/// <param name="parent">The parent <see cref="UserPromptBuilder" />.</param>
	/// <returns>A configured <see cref="Button"/> element.</returns>
	public Button Build(UserPromptBuilder parent) {
		using var logScope = Logger?.BeginScope();

		if (parent is null)
			throw new ArgumentNullException(nameof(parent));

		// buttonFactory is always set by one of the Configure methods, which are the only way to
		// get a builder. Each Build call creates a new button and replaces Instance.
		Instance = buttonFactory!();

		// AfterInitialize callbacks run once the button exists but before anything is applied to
		// it. Content they put on Instance stops the Result-based default caption from being used.
		AfterInitializeActions(this);

		object? content = ContentFactory?.Invoke(Instance);
		var clipboardText = ContentClipboardText;
		var isDefaultContent = false;
		var isDefaultClipboardText = false;

		// The caption comes from Result only when neither the content factory nor the button
		// itself supplied content, so a factory's own content always wins over the default.
		if (content is null &&
			Instance.Content is null) {
			isDefaultContent = true;
			content = Result.ToUIButtonText();
		}

		// Plain string content is wrapped in AccessText so that an underscore marks the access
		// key. Other content is used as it is and gets no clipboard text derived from it.
		if (content is string text) {
			content = new AccessText() {Text = text};
			if (clipboardText is null) {
				isDefaultClipboardText = true;
				// Underscores mark the access key, so they are stripped for the clipboard copy,
				// while a doubled underscore stands for a literal one. For example "Save __as
				// _file" becomes "Save _as file". The placeholder keeps a doubled underscore from
				// being removed by the single-underscore pass.
				clipboardText = text.Replace("__", "<<ESCAPED>>").Replace("_", string.Empty).Replace("<<ESCAPED>>", "_");
			}
		}

		if (content is not null) {
			// Default captions are set at style priority, so a style or theme can still replace
			// them. Content the caller supplied is set as a local value, which outranks styles.
			if (isDefaultContent)
				SetValue(ContentControl.ContentProperty, content);
			else
				Instance.Content = content;
		}

		if (clipboardText is not null) {
			// A clipboard text derived from a default caption is likewise only a style-priority
			// value. Text that was given explicitly, or derived from caller content, is attached
			// as a local value.
			if (isDefaultClipboardText)
				SetValue(UserPromptControl.ButtonClipboardTextProperty, clipboardText);
			else
				UserPromptControl.SetButtonClipboardText(Instance, clipboardText);
		}

		// The nullable role flags are copied only when they were set, so a button from a custom
		// factory keeps its own IsCancel and IsDefault otherwise. The builder methods can only set
		// them to true.
		if (IsCancel is not null)
			Instance.IsCancel = IsCancel.Value;

		if (IsDefault is not null)
			Instance.IsDefault = IsDefault.Value;

		if (Command is not null) {
			Instance.Command = Command;
			// The parameter is applied only together with a command, and a null parameter leaves
			// the button's existing value alone.
			if (CommandParameter is not null)
				Instance.CommandParameter = CommandParameter;
		}

		// Every button gets a class named after its result, for example "buttonresult-ok" for an
		// OK result, so styles can target buttons by result. This happens even when no classes
		// were configured.
		Instance.Classes.Add($"buttonresult-{Result.ToString().ToLowerInvariant()}");
		if (!string.IsNullOrWhiteSpace(Classes))
			Instance.Classes.AddRange(Classes.Split(' ', StringSplitOptions.RemoveEmptyEntries));

		if (Theme is not null)
			Instance.Theme = Theme;
		
		UserPromptControl.SetButtonResult(Instance, Result);

		// AfterBuild callbacks run last, when every setting, the result class and the ButtonResult
		// attached value are already on the button.
		AfterBuildActions(this);
		
		return Instance;
	}

	/// <summary>
	/// Sets the <see cref="Button"/> styling classes.
	/// </summary>
	public string? Classes {
		get => classes;
		private set => classes = value;
	}

	/// <summary>
	/// Sets the <see cref="Button"/> command.
	/// </summary>
	public ICommand? Command {
		get => command;
		private set => command = value;
	}

	/// <summary>
	/// Sets the <see cref="Button"/> command parameter.
	/// </summary>
	public object? CommandParameter {
		get => commandParameter;
		private set => commandParameter = value;
	}

	/// <summary>
	/// Sets the <see cref="Button"/> content clipboard text.
	/// </summary>
	public string? ContentClipboardText {
		get => contentClipboardText;
		private set => contentClipboardText = value;
	}

	/// <summary>
	/// Sets the <see cref="Button"/> to use the <see cref="Result"/> as the UI element close command.
	/// </summary>
	public bool? IsCancel {
		get => isCancel;
		private set => isCancel = value;
	}

	/// <summary>
	/// Sets the <see cref="Button"/> to use the <see cref="Result"/> as the UI element "commit" command.
	/// </summary>
	public bool? IsDefault {
		get => isDefault;
		private set => isDefault = value;
	}
	
	/// <summary>
	/// Gets the <see cref="Button"/>.
	/// </summary>
	public Button? Instance {
		get => instance;
		private set => instance = value;
	}

	/// <summary>
	/// Gets the <see cref="MessageBoxResult"/> for the button.
	/// </summary>
	public MessageBoxResult Result {
		get => result;
		private set => result = value;
	}

	/// <summary>
	/// Gets the <see cref="ControlTheme"/> for the button.
	/// </summary>
	public ControlTheme? Theme {
		get => theme;
		private set => theme = value;
	}

	/// <summary>
	/// Sets the <see cref="Button"/> to use its <see cref="Result" /> as the UI element close command.
	/// </summary>
	/// <returns>A configured <see cref="UserPromptButtonBuilder"/> instance.</returns>
	public UserPromptButtonBuilder UseAsCloseResult() {
		IsCancel = true;
		return this;
	}

	/// <summary>
	/// Sets the <see cref="Button"/> to use its <see cref="Result" /> as the UI element commit command.
	/// </summary>
	/// <returns>A configured <see cref="UserPromptButtonBuilder"/> instance.</returns>
	public UserPromptButtonBuilder UseAsDefaultResult() {
		IsDefault = true;
		return this;
	}

	/// <summary>
	/// Sets the <see cref="Button" /> element's styling class(es).
	/// </summary>
	/// <param name="classes">The styling class(es) to apply, separated by spaces.</param>
	/// <returns>A configured <see cref="UserPromptButtonBuilder"/> instance.</returns>
	public UserPromptButtonBuilder WithClasses(string? classes) {
		Classes = classes;
		return this;
	}

	/// <summary>
	/// Sets the <see cref="Button" /> element's command.
	/// </summary>
	/// <param name="command">The command.</param>
	/// <param name="commandParameter">An optional command parameter.</param>
	/// <returns>A configured <see cref="UserPromptButtonBuilder"/> instance.</returns>
	public UserPromptButtonBuilder WithCommand(ICommand command, object? commandParameter = default) {
		Command = command;
		CommandParameter = commandParameter;
		return this;
	}

	/// <summary>
	/// Sets the <see cref="Button"/> element's content.
	/// </summary>
	/// <param name="content">The content.</param>
	/// <returns>A configured <see cref="UserPromptButtonBuilder"/> instance.</returns>
	public UserPromptButtonBuilder WithContent(object? content) {
		// A null argument clears any content factory set before, which falls back to the button's
		// own content or the Result caption.
		ContentFactory = content is null
			? null
			: _ => content;
		return this;
	}

	/// <summary>
	/// Sets the <see cref="Button"/> element's content factory.
	/// </summary>
	/// <param name="contentFactory">The content factory.</param>
	/// <returns>A configured <see cref="UserPromptButtonBuilder"/> instance.</returns>
	public UserPromptButtonBuilder WithContent(Func<object?>? contentFactory) {
		// The factory is called again on every Build, so it can hand out new content each time.
		ContentFactory = contentFactory is null
			? null
			: _ => contentFactory();
		return this;
	}

	/// <summary>
	/// Sets the <see cref="Button"/> element's content factory.
	/// </summary>
	/// <param name="contentFactory">The content factory.</param>
	/// <returns>A configured <see cref="UserPromptButtonBuilder"/> instance.</returns>
	public UserPromptButtonBuilder WithContent(Func<Button, object?>? contentFactory) {
		ContentFactory = contentFactory;
		return this;
	}

	/// <summary>
	/// Sets the <see cref="Button" /> element's content clipboard text.
	/// </summary>
	/// <param name="text">The content clipboard text.</param>
	/// <returns>A configured <see cref="UserPromptButtonBuilder"/> instance.</returns>
	public UserPromptButtonBuilder WithContentClipboardText(string? text) {
		ContentClipboardText = text;
		return this;
	}

	/// <summary>
	/// Sets the <see cref="Button" /> element's <see cref="MessageBoxResult"/>.
	/// </summary>
	/// <param name="result">The <see cref="MessageBoxResult"/>.</param>
	/// <returns>A configured <see cref="UserPromptButtonBuilder"/> instance.</returns>
	public UserPromptButtonBuilder WithResult(MessageBoxResult result) {
		this.Result = result;
		return this;
	}

	/// <summary>
	/// Sets the <see cref="Button" /> element's theme.
	/// </summary>
	/// <param name="theme">The theme.</param>
	/// <returns>A configured <see cref="UserPromptButtonBuilder"/> instance.</returns>
	public UserPromptButtonBuilder WithTheme(ControlTheme theme) {
		Theme = theme;
		return this;
	}

	/// <summary>Sets a <see cref="Button"/> element property value at style priority.</summary>
	/// <param name="property">The property to set.</param>
	/// <param name="value">The value to set in the property.</param>
	private void SetValue(AvaloniaProperty property, object? value) {
		// Only Build calls this, after Instance has been assigned.
		Instance!.SetValue(property, value, BindingPriority.Style);
	}
}
