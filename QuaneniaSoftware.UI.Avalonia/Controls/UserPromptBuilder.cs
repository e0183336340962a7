using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.Logging;
using QuaneniaSoftware.Properties.Shared;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Provides a builder pattern allowing a <see cref="UserPromptControl"/> to be built.
/// </summary>
public sealed class UserPromptBuilder
{
  // Private fields
  private static readonly Logger? _logger = LoggerFactory.DefaultInstance?.CreateLogger<UserPromptBuilder>();
  /// <summary>
  /// Each entry is a factory that is invoked once, at build time, and the factory's own builder is
  /// configured at that moment. Factories that return null are dropped. Each WithButton call adds a
  /// new delegate instance, so repeated calls add separate buttons.
  /// </summary>
  private readonly HashSet<Func<Button>> _buttonsFactories = [];
  /// <summary>
  /// This flag controls whether the control's Responding event is subscribed to at all.
  /// </summary>
  private bool _hasResponding;
  /// <summary>
  /// This is the default lower bound, in device-independent units, for auto-sized width. The
  /// owner's or screen's width can still cap it lower.
  /// </summary>
  private double _autoSizeMinimumWidth = 500;

  /// <summary>
  /// Initializes a new instance of the <see cref="UserPromptBuilder"/> class.
  /// </summary>
  private UserPromptBuilder()
  {
  }

  /// <summary>
  /// Configures a <see cref="UserPromptControl"/> to be built.
  /// </summary>
  /// <returns>
  /// An instance of <see cref="UserPromptBuilder"/> configured with the per-control and global configuration.
  /// </returns>
  public static UserPromptBuilder Configure()
  {
    // The global callbacks run on the new builder before the caller's fluent calls, so any
    // per-prompt call made afterwards overrides what the global configuration set.
    UserPromptBuilder builder = new();

    // Invoke the global configuration callbacks
    _globalConfigureCallback?.Invoke(builder);

    return builder;
  }

  #region Callbacks

  private Action<UserPromptBuilder>? _afterBuildCallback;

  /// <summary>
  /// Registers a callback to be invoked after <see cref="BuildWithoutShowing"/> is executed.
  /// </summary>
  /// <param name="callback">
  /// The callback to be invoked.
  /// </param>
  /// <returns>
  /// The same <see cref="UserPromptBuilder"/> instance to allow fluent invocation chaining.
  /// </returns>
  /// <remarks>
  /// The <see cref="Instance"/> property can be accessed by the <paramref name="callback"/>.  To alter the state
  /// of the window based on the result, use the <see cref="AfterInitializeWindow"/> or <see cref="AfterShow"/> methods.
  /// </remarks>
  public UserPromptBuilder AfterBuild(Action<UserPromptBuilder> callback)
  {
    // Callbacks are combined, so every registered callback runs, in registration order.
    _afterBuildCallback += callback;
    return this;
  }

  private Action<UserPromptBuilder>? _afterInitializeCallback;

  /// <summary>
  /// Registers a callback to be invoked after the <see cref="Instance"/> is created and before the builder
  /// configuration is applied to it.
  /// </summary>
  /// <param name="callback">
  /// The callback to be invoked.
  /// </param>
  /// <returns>
  /// The same <see cref="UserPromptBuilder"/> instance to allow fluent invocation chaining.
  /// </returns>
  /// <remarks>
  /// The <see cref="Instance"/> property can be accessed by the <paramref name="callback"/>.  To alter the state
  /// of the window based on the result, use the <see cref="AfterInitializeWindow"/> or <see cref="AfterShow"/> methods.
  /// </remarks>
  public UserPromptBuilder AfterInitialize(Action<UserPromptBuilder> callback)
  {
    _afterInitializeCallback += callback;
    return this;
  }

  private Action<UserPromptWindow>? _afterInitializeWindowCallback;

  /// <summary>
  /// Registers a callback to be invoked after the <see cref="Instance"/> is configured and before a dialog is
  /// displayed.
  /// </summary>
  /// <param name="callback">
  /// The callback to be invoked.
  /// </param>
  /// <returns>
  /// The same <see cref="UserPromptBuilder"/> instance to allow fluent invocation chaining.
  /// </returns>
  /// <remarks>
  /// The <see cref="Instance"/> property can be accessed by the <paramref name="callback"/>.
  /// </remarks>
  public UserPromptBuilder AfterInitializeWindow(Action<UserPromptWindow> callback)
  {
    _afterInitializeWindowCallback += callback;
    return this;
  }

  private Action<UserPromptBuilder, MessageBoxResult>? _afterShowCallback;

  /// <summary>
  /// Registers a callback to be invoked after <see cref="Show"/> is executed.
  /// </summary>
  /// <param name="callback">
  /// The callback to be invoked.
  /// </param>
  /// <returns>
  /// The same <see cref="UserPromptBuilder"/> instance to allow fluent invocation chaining.
  /// </returns>
  /// <remarks>
  /// The <see cref="Instance"/> property can be accessed by the <paramref name="callback"/>.
  /// </remarks>
  public UserPromptBuilder AfterShow(Action<UserPromptBuilder, MessageBoxResult> callback)
  {
    _afterShowCallback += callback;
    return this;
  }

  private Action<UserPromptBuilder>? _beforeShowCallback;

  /// <summary>
  /// Registers a callback to be invoked before <see cref="Show"/> is executed.
  /// </summary>
  /// <param name="callback">
  /// The callback to be invoked.
  /// </param>
  /// <returns>
  /// The same <see cref="UserPromptBuilder"/> instance to allow fluent invocation chaining.
  /// </returns>
  /// <remarks>
  /// The <see cref="Instance"/> property can be accessed by the <paramref name="callback"/>.  To alter the state
  /// of the window based on the result, use the <see cref="AfterInitializeWindow"/> or <see cref="AfterShow"/>
  /// methods.
  /// </remarks>
  public UserPromptBuilder BeforeShow(Action<UserPromptBuilder> callback)
  {
    _beforeShowCallback += callback;
    return this;
  }

  private Action<UserPromptBuilder, UserPromptResponseEventArgs>? _respondingCallback;

  /// <summary>
  /// Registers a callback to be invoked in response to the <see cref="UserPromptControl.Responding"/> event.
  /// </summary>
  /// <param name="callback">
  /// The callback to be invoked.
  /// </param>
  /// <returns>
  /// The same <see cref="UserPromptBuilder"/> instance to allow fluent invocation chaining.
  /// </returns>
  /// <remarks>
  /// The <see cref="Instance"/> property can be accessed by the <paramref name="callback"/>.
  /// </remarks>
  public UserPromptBuilder OnResponding(Action<UserPromptBuilder, UserPromptResponseEventArgs> callback)
  {
    // The flag only ever becomes true. Registering null later does not clear it, and null adds
    // nothing to the delegate.
    _hasResponding |= callback != null;
    _respondingCallback += callback;
    return this;
  }

  /// <summary>
  /// Handles the <see cref="UserPromptControl.Responding"/> event of the window.
  /// </summary>
  /// <param name="sender">The sender.</param>
  /// <param name="e">The event arguments.</param>
  private void OnInstanceResponding(object? sender, UserPromptResponseEventArgs e)
  {
    _respondingCallback?.Invoke(this, e);
  }

  #endregion Callbacks

  #region Helper APIs

  /// <summary>
  /// Builds the <see cref="UserPromptControl"/> without showing it.
  /// </summary>
  /// <returns>
  /// A <see cref="UserPromptControl"/>.
  /// </returns>
  /// <remarks>
  /// This method is useful when hosting the control within your own custom window.
  /// </remarks>
  public UserPromptControl BuildWithoutShowing()
  {
    BuildInternal();
    return Instance!;
  }

  /// <summary>
  /// Shows the user prompt asynchronously.
  /// </summary>
  public async Task<MessageBoxResult> Show()
  {
    BuildInternal();

    // Only the classic desktop lifetime can host separate windows. On single-view platforms this
    // is false.
    var inWindowHost = Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime;
    var displayMode = RequestedDisplayMode ?? DefaultDisplayMode;
    // A strict Dialog request throws where there is no desktop lifetime. Overlay never uses a
    // window. Every other mode, such as DialogPreferred, uses a dialog only when windows are
    // available.
    var useDialog = displayMode switch
    {
      UserPromptDisplayMode.Dialog  => inWindowHost ? true : throw new PlatformNotSupportedException("Dialogs are not supported on this platform. Use DialogPreferred to fallback to overlays when dialogs are not supported."),
      UserPromptDisplayMode.Overlay => false,
      _                             => inWindowHost
    };
    
    var owner = ResolveOwner();
    // A prompt whose owner is itself a prompt window opens as a dialog even when an overlay was
    // chosen, as long as windows are available. Otherwise, when the owner already hosts a prompt
    // overlay, a new dialog request becomes an overlay so it stacks in that same host.
    if (!useDialog && owner is UserPromptWindow)
      useDialog = inWindowHost;
    else if (useDialog)
      if (WindowOverlayManager.TryFind(owner, out var windowOverlay))
        if (windowOverlay.Overlays.Any(x => x is UserPromptOverlayHost))
          useDialog = false;

    // This is set before BeforeShow runs and before the control is attached, because the attach
    // handler reads it to pick the startup location.
    ActualDisplayMode = useDialog
      ? UserPromptDisplayMode.Dialog
      : UserPromptDisplayMode.Overlay;

    _beforeShowCallback?.Invoke(this);

    var result = useDialog
      ? await ShowDialogInternal()
      : await ShowOverlayInternal();

    _afterShowCallback?.Invoke(this, result);
    return result;
  }

  /// <summary>
  /// Internally builds the <see cref="UserPromptControl"/>.
  /// </summary>
  private void BuildInternal()
  {
    // A builder produces at most one control. Calling Show or BuildWithoutShowing a second time,
    // or calling Show after BuildWithoutShowing, throws.
    if (Instance != null)
      throw new InvalidOperationException("The same builder cannot be used to create more than one instance, and an instance has already been built.");
    
    using var scope = _logger?.BeginScope();

    Instance = new UserPromptControl();

    // This runs before any builder value is applied, so a builder value that is set later
    // overwrites what the callback assigned to the same property.
    _afterInitializeCallback?.Invoke(this);

    // Clipboard text
    if (this.ButtonItemsClipboardText != null)
      Instance.ButtonItemsClipboardText = this.ButtonItemsClipboardText;

    // Horizontal alignment
    if (this.ButtonItemsHorizontalAlignment is { } buttonItemsHorizontalAlignment)
      Instance.ButtonItemsHorizontalAlignment = buttonItemsHorizontalAlignment;

    // Clipboard text
    if (this.ContentClipboardText != null)
      Instance.ContentClipboardText = this.ContentClipboardText;

    if (this.StandardButtons != null)
      Instance.StandardButtons = this.StandardButtons.Value;

    if (this.StandardStatusImage != null)
      Instance.StandardStatusImage = this.StandardStatusImage.Value;

    if (this.StatusImage != null)
      Instance.StatusImageSource = this.StatusImage;

    if (this.ButtonTheme != null)
      Instance.ButtonTheme = this.ButtonTheme;

    if (this.DefaultButtonClasses != null)
      Instance.DefaultButtonClasses = this.DefaultButtonClasses;

    if (this.HelpCommand != null)
    {
      Instance.HelpCommand = this.HelpCommand;
      if (this.HelpCommandParameter != null)
        Instance.HelpCommandParameter = this.HelpCommandParameter;
    }
    
    var autoSize = this.AutoSize;
    // Content may already have been assigned by an AfterInitialize callback. In that case the
    // content factory is skipped, and string content does not switch auto-sizing on.
    if (Instance.Content is null)
    {
      // A missing factory, or a factory that returns null, is an error. A prompt is never built
      // without content.
      if (this.ContentFactory?.Invoke(Instance) is not { } contentResult)
        throw new InvalidOperationException("No content configured.");
      
      // Only string content turns auto-sizing on implicitly, and only when AutoSize was left null.
      // An explicit false stays false.
      if (contentResult is string)
        autoSize = autoSize ?? true; // Automatically turn on auto-sizing when string content is used
      
      Instance.Content = contentResult;
    }

    // Auto-sizing waits until the control is attached, because measuring needs the visual tree and
    // ActualDisplayMode. A startup location is honoured this way only when auto-sizing is off.
    // With auto-sizing on, the attach handler picks the location itself.
    if (autoSize == true)
    {
      Instance.AttachedToVisualTree += this.OnInstanceAttachedToVisualTree;
    }
    else if (this.WindowStartupLocation is { } startupLocation)
    {
      // This registration is added during the build, after any caller-registered window callbacks,
      // so it runs after them and its startup location wins.
      this.AfterInitializeWindow(this.OnAfterInitializeWindow);
    }

    // Configure header
    if (StandardContentToVisual(this.HeaderFactory?.Invoke(Instance)) is { } header)
      Instance.Header = header;

    if (this.HeaderClipboardText != null)
      Instance.HeaderClipboardText = this.HeaderClipboardText;

    if (this.HeaderBackground != null)
      Instance.HeaderBackground = this.HeaderBackground;

    if (this.HeaderBorderBrush != null)
      Instance.HeaderBorderBrush = this.HeaderBorderBrush;

    if (this.HeaderBorderThickness != null)
      Instance.HeaderBorderThickness = this.HeaderBorderThickness.Value;

    if (this.HeaderFontSize != null)
      Instance.HeaderFontSize = this.HeaderFontSize.Value;

    if (this.HeaderForeground != null)
      Instance.HeaderForeground = this.HeaderForeground;

    if (this.HeaderTemplate != null)
      Instance.HeaderTemplate = this.HeaderTemplate;

    if (this.HorizontalScrollBarVisibility != null)
      Instance.HorizontalScrollBarVisibility = this.HorizontalScrollBarVisibility.Value;

    if (this.VerticalScrollBarVisibility != null)
      Instance.VerticalScrollBarVisibility = this.VerticalScrollBarVisibility.Value;

    if (this.Tag != null)
      Instance.Tag = this.Tag;

    // If a close result was specified
    var buttons = _buttonsFactories.Select(factory => factory()).Where(button => button != null).ToList();
    // An explicit close result rewrites IsCancel on every custom button. Only buttons whose result
    // matches become cancel buttons, and all others are cleared. Without an explicit close result,
    // the first button already flagged IsCancel supplies it.
    if (this.CloseResult != null)
    {
      foreach (var button in buttons)
        button.IsCancel = UserPromptControl.GetButtonResult(button) == this.CloseResult.Value;

      Instance.CloseResult = this.CloseResult.Value;
    }
    else if (buttons.FirstOrDefault(button => button.IsCancel) is { } buttonForCancel)
    {
      Instance.CloseResult = UserPromptControl.GetButtonResult(buttonForCancel);
    }

    // If a default button was specified
    if (buttons.FirstOrDefault(button => button.IsDefault) is { } buttonForDefault)
      Instance.DefaultResult = UserPromptControl.GetButtonResult(buttonForDefault);
    else if (this.DefaultResult != null)
    {
      // DefaultResult is used only when no custom button is already flagged IsDefault. A button's
      // own IsDefault flag wins, and the first such button decides the result.
      foreach (var button in buttons)
        button.IsDefault = UserPromptControl.GetButtonResult(button) == this.DefaultResult.Value;

      Instance.DefaultResult = this.DefaultResult.Value;
    }

    // If there's a help command but no help button, try to create one
    if (this.HelpCommand != null)
    {
      // The Help flag is always added to the standard buttons. An extra Help button is created
      // only when custom buttons exist and none of them yields Help, because otherwise the
      // standard buttons are what appear.
      Instance.StandardButtons |= MessageBoxButtons.Help;
      var buttonForHelp = buttons.FirstOrDefault(button => UserPromptControl.GetButtonResult(button) == MessageBoxResult.Help);
      if (buttonForHelp == null && buttons.Any())
      {
        buttonForHelp = UserPromptButtonBuilder.Configure()
          .WithResult(MessageBoxResult.Help)
          .WithCommand(this.HelpCommand, this.HelpCommandParameter)
          .Build(this);
        // The generated Help button goes at the end of the custom buttons and uses the builder's
        // help command and parameter.
        buttons.Add(buttonForHelp);
      }
    }

    // When there are no custom buttons, ButtonItems is left untouched, so the control keeps its
    // own value.
    if (buttons.Any())
      Instance.ButtonItems = buttons;

    // Only check box strings are wrapped in AccessText, so underscores there act as access keys.
    // Header, expanded information and footer strings are passed through unchanged.
    if (StandardContentToVisual(this.CheckBoxContentFactory?.Invoke(Instance), true) is { } checkBoxContent)
      Instance.CheckBoxContent = checkBoxContent;

    if (this.CheckBoxContentClipboardText != null)
      Instance.CheckBoxContentClipboardText = this.CheckBoxContentClipboardText;

    if (this.CheckBoxContentTemplate != null)
      Instance.CheckBoxContentTemplate = this.CheckBoxContentTemplate;

    if (this.IsChecked != null)
      Instance.IsChecked = this.IsChecked.Value;

    // Configure expanded information
    if (StandardContentToVisual(this.ExpandedInformationContentFactory?.Invoke(Instance)) is { } expandedInformationContent)
      Instance.ExpandedInformationContent = expandedInformationContent;

    if (this.ExpandedInformationCollapsedHeaderText != null)
      Instance.ExpandedInformationCollapsedHeaderText = this.ExpandedInformationCollapsedHeaderText;

    if (this.ExpandedInformationExpandedHeaderText != null)
      Instance.ExpandedInformationExpandedHeaderText = this.ExpandedInformationExpandedHeaderText;

    if (this.ExpandedInformationContentClipboardText != null)
      Instance.ExpandedInformationContentClipboardText = this.ExpandedInformationContentClipboardText;

    if (this.ExpandedInformationContentTemplate != null)
      Instance.ExpandedInformationContentTemplate = this.ExpandedInformationContentTemplate;

    if (this.IsExpanded != null)
      Instance.IsExpanded = this.IsExpanded.Value;

    // Configure footer
    if (StandardContentToVisual(this.FooterContentFactory?.Invoke(Instance)) is { } footer)
      Instance.Footer = footer;

    if (this.FooterClipboardText != null)
      Instance.FooterClipboardText = this.FooterClipboardText;

    if (this.FooterTemplate != null)
      Instance.FooterTemplate = this.FooterTemplate;

    if (this.FooterImage != null)
      Instance.FooterImageSource = this.FooterImage;

    // The handler is attached only when at least one non-null responding callback was registered.
    if (_hasResponding)
      Instance.Responding += OnInstanceResponding;

    // This runs last, after every builder value and button has been applied to the control.
    _afterBuildCallback?.Invoke(this);
  }

  #endregion Helper APIs

  #region Window Control Handling

  private async Task<MessageBoxResult> ShowDialogInternal()
  {
    if (Instance == null)
      throw new InvalidOperationException();

    // This passes the explicit Owner only when it is a Window, and null otherwise. The resolved
    // owner used to pick the display mode is not passed here.
    return await UserPromptWindow.ShowDialog(
      Instance,
      Title,
      Owner as Window,
      _afterInitializeWindowCallback);
  }

  private async Task<MessageBoxResult> ShowOverlayInternal()
  {
    if (Instance is not { } instance)
      throw new InvalidOperationException();
    
    // An overlay needs a TopLevel to attach to. The explicit owner is preferred, then the
    // application's main view or default window.
    var topLevel = ResolveOwner() ?? throw new InvalidOperationException("Overlay cannot be shown when TopLevel cannot be resolved.");
    var titleMode = OverlayTitleMode ?? DefaultOverlayTitleMode;
    // AlwaysShow falls back to a single space, so a title area is still shown when no title
    // resolves. ShowWhenNoHeader shows a title only when the control has no header.
    var overlayTitle = titleMode switch
    {
      UserPromptOverlayTitleMode.AlwaysHide     => null,
      UserPromptOverlayTitleMode.ShowWhenNoHeader => this.Instance.HasHeader
        ? null
        : ResolveTitle(this.Title, this.Instance.StandardStatusImage),
      UserPromptOverlayTitleMode.AlwaysShow => ResolveTitle(this.Title, this.Instance.StandardStatusImage) ?? " ",
      _ => null
    };

    // Overlay the prompt above the main content.
    var userPromptOverlayHost = new UserPromptOverlayHost(instance, overlayTitle);
    MessageBoxResult? result = null;

    // A cancelled response leaves the overlay open and the result unset. The response is parsed by
    // enum name, and anything that does not parse becomes None.
    void SanitizeResult(object? sender, UserPromptResponseEventArgs e)
    {
      if (e.Cancel)
        return;

      result = Enum.TryParse<MessageBoxResult>(e.Response?.ToString(), out var res) ? res : MessageBoxResult.None;
      // Hiding the overlay here, in the same handler that sets the result, ties closing the
      // overlay to having a result.
      WindowOverlayManager.Hide(topLevel, userPromptOverlayHost);
    }

    instance.Responding += SanitizeResult;
    WindowOverlayManager.Show(topLevel, userPromptOverlayHost);

    // Wait for the overlay to close to simulate a dialog.
    await Task.Run(async () =>
    {
      // This checks every 250 ms for a result set by the response handler. Show completes only
      // after a non-cancelled response arrives.
      do
        await Task.Delay(250);
      while (result == null);
    });

    // The loop exits only once a result is set, so the None fallback only satisfies the nullable
    // type.
    return result ?? MessageBoxResult.None;
  }

  #endregion Window Control Handling

  #region Global Configuration Callbacks

  private static Action<UserPromptBuilder>? _globalConfigureCallback;

  /// <summary>
  /// Registers a callback to be invoked when a configuration effects a builder with built in support for global
  /// configuration.
  /// </summary>
  /// <param name="callback">
  /// The callback to be invoked.
  /// </param>
  /// <remarks>
  /// This callback is invoked by the <see cref="Configure"/> method for every new builder.
  /// </remarks>
  public static void RegisterGlobalConfigureCallback(Action<UserPromptBuilder> callback)
  {
    // Global callbacks accumulate for the life of the process and apply to every builder created
    // afterwards by Configure.
    _globalConfigureCallback += callback;
  }

  #endregion Global Configuration Callbacks

  #region Value Property: AutoSize (bool?)

  /// <summary>Gets whether to automatically size the prompt where the width appears within 
  /// the specified range of the owner.</summary>
  public bool? AutoSize { get; private set; }

  /// <summary>
  /// Allows setting user prompt auto sizing.
  /// </summary>
  /// <param name="autoSize">
  /// Allows setting user prompt auto sizing.
  /// </param>
  /// <param name="minimumWidth">
  /// The minimum width to apply auto-sizing on even when the owner window is below this width. Default value is 500.
  /// </param>
  /// <returns>
  /// The same <see cref="UserPromptBuilder"/> instance to allow fluent invocation chaining.
  /// </returns>
  public UserPromptBuilder WithAutoSize(bool? autoSize, double? minimumWidth = null)
  {
    // Passing a null minimum width keeps the current value. Passing null for autoSize restores the
    // implicit behaviour for string content.
    AutoSize = autoSize;
    if (minimumWidth != null)
      AutoSizeMinimumWidth = minimumWidth.Value;
    return this;
  }

  /// <summary>Gets the minimum width to apply auto-sizing on even when the owner window is below this width.</summary>
  public double AutoSizeMinimumWidth
  {
    get => _autoSizeMinimumWidth;
    private set
    {
      _autoSizeMinimumWidth = value;
    }
  }

  #endregion AutoSize Property: bool?

  #region Value Property: ActualDisplayMode (UserPromptDisplayMode?)

  /// <summary>The display mode actually used to display the prompt.</summary>
  public UserPromptDisplayMode? ActualDisplayMode { get; private set; }
  
  #endregion ActualDisplayMode Property

  #region Buttons

  /// <summary>
  /// Adds a button that is configured by the specified callback.
  /// </summary>
  /// <param name="configure">The callback that configures the button builder.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithButton(Action<UserPromptButtonBuilder> configure)
  {
    if (configure == null)
      throw new ArgumentNullException(nameof(configure));

    // The configure callback runs at build time, not here, so it sees the builder's final state.
    // It runs once per build.
    _buttonsFactories.Add(() =>
    {
      var buttonBuilder = UserPromptButtonBuilder.Configure();
      configure(buttonBuilder);
      return buttonBuilder.Build(this);
    });
    return this;
  }

  /// <summary>
  /// Adds a button built by the specified button builder.
  /// </summary>
  /// <param name="buttonBuilder">The button builder.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithButton(UserPromptButtonBuilder buttonBuilder)
  {
    if (buttonBuilder == null)
      throw new ArgumentNullException(nameof(buttonBuilder));

    // The same button builder is built at build time. Changes made to it after this call still
    // take effect.
    _buttonsFactories.Add(() => buttonBuilder.Build(this));
    return this;
  }

  /// <summary>
  /// Adds a button for the specified result.
  /// </summary>
  /// <param name="result">The result the button generates.</param>
  /// <param name="command">The optional command to invoke.</param>
  /// <param name="commandParameter">The optional command parameter.</param>
  /// <param name="label">The optional label of the button.</param>
  /// <param name="afterInitialize">The optional callback invoked after the button builder is initialized.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithButton(MessageBoxResult result, ICommand? command = null, object? commandParameter = null, string? label = null, Action<UserPromptButtonBuilder>? afterInitialize = null)
  {
    return WithButton(builder =>
    {
      // The result is set before the caller's after-initialize callback runs, so that callback can
      // override it.
      builder.WithResult(result).AfterInitialize(afterInitialize);

      if (label != null)
      {
        // The label keeps its access-key underscores for display, while the clipboard text strips
        // them. For example, "_Save" copies as "Save", and "A__B" copies as "A_B".
        builder.WithContent(label);

        // Remove mnemonic underscores while keeping escaped double underscores as a single underscore
        builder.WithContentClipboardText(label.Replace("__", "<<ESCAPED>>").Replace("_", string.Empty).Replace("<<ESCAPED>>", "_"));
      }

      if (command != null)
        builder.WithCommand(command, commandParameter);
    });
  }

  #endregion Buttons

  #region Value Property: ButtonItemsClipboardText (string)

  /// <summary>Gets the <see cref="UserPromptControl.ButtonItemsClipboardText"/>.</summary>
  public string? ButtonItemsClipboardText { get; private set; }

  /// <summary>
  /// Configures the <see cref="UserPromptControl.ButtonItemsClipboardText"/> property.
  /// </summary>
  /// <param name="text">The text.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithButtonItemsClipboardText(string? text)
  {
    this.ButtonItemsClipboardText = text;
    return this;
  }

  #endregion ButtonItemsClipboardText Property: string

  #region Value Property: ButtonItemsHorizontalAlignment (HorizontalAlignment?)

  /// <summary>Gets the button item horizontal alignment to configure on the built control.</summary>
  public HorizontalAlignment? ButtonItemsHorizontalAlignment { get; private set; }

  /// <summary>
  /// Configures the button item horizontal alignment to configure on the built control.
  /// </summary>
  /// <param name="alignment">The alignment.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithButtonItemsHorizontalAlignment(HorizontalAlignment? alignment)
  {
    this.ButtonItemsHorizontalAlignment = alignment;
    return this;
  }

  #endregion ButtonItemsHorizontalAlignment Property

  #region Button Theme

  /// <summary>
  /// Gets the button theme to configure on the built control.
  /// </summary>
  public ControlTheme? ButtonTheme { get; private set; }

  /// <summary>
  /// Configures the button theme to configure on the built control.
  /// </summary>
  /// <param name="buttonTheme">The button theme.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithButtonTheme(ControlTheme buttonTheme)
  {
    this.ButtonTheme = buttonTheme;
    return this;
  }

  #endregion Button Theme

  #region Value Property: CheckBoxContentClipboardText (string)

  /// <summary>Gets the <see cref="UserPromptControl.CheckBoxContentClipboardText"/>.</summary>
  public string? CheckBoxContentClipboardText { get; private set; }

  /// <summary>
  /// Configures the <see cref="UserPromptControl.CheckBoxContentClipboardText"/> property.
  /// </summary>
  /// <param name="text">The text.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithCheckBoxContentClipboardText(string? text)
  {
    this.CheckBoxContentClipboardText = text;
    return this;
  }

  #endregion CheckBoxContentClipboardText Property: string

  #region Value Property: CheckBoxContentTemplate (IDataTemplate)

  /// <summary>Gets the <see cref="UserPromptControl.CheckBoxContentTemplate"/>.</summary>
  public IDataTemplate? CheckBoxContentTemplate { get; private set; }

  /// <summary>
  /// Configures the <see cref="UserPromptControl.CheckBoxContentTemplate"/> property.
  /// </summary>
  /// <param name="contentTemplate">The content template.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithCheckBoxContentTemplate(IDataTemplate contentTemplate)
  {
    this.CheckBoxContentTemplate = contentTemplate;
    return this;
  }

  #endregion CheckBoxContentTemplate Property: IDataTemplate

  #region Builder Property: CheckBoxContentFactory

  /// <summary>
  /// Gets the function that supplies the <see cref="UserPromptControl.CheckBoxContent"/> using the built user
  /// prompt the callback argument.
  /// </summary>
  public Func<UserPromptControl, object?>? CheckBoxContentFactory { get; private set; }

  /// <summary>
  /// Configures the <see cref="UserPromptControl.CheckBoxContent"/>.
  /// </summary>
  /// <param name="content">The content.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithCheckBoxContent([AllowNull] object content) => WithCheckBoxContent(_ => content);

  /// <summary>
  /// Configures the <see cref="UserPromptControl.CheckBoxContent"/>.
  /// </summary>
  /// <param name="contentFactory">The factory that creates the content.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithCheckBoxContent(Func<object?> contentFactory)
  {
    // A null factory clears any check box content configured earlier, instead of storing a wrapper
    // that would throw.
    CheckBoxContentFactory = contentFactory == null ? null : _ => contentFactory();
    return this;
  }

  /// <summary>
  /// Configures the <see cref="UserPromptControl.CheckBoxContent"/>.
  /// </summary>
  /// <param name="contentFactory">The factory that creates the content.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithCheckBoxContent(Func<UserPromptControl, object?>? contentFactory)
  {
    CheckBoxContentFactory = contentFactory;
    return this;
  }

  #endregion CheckBoxContentFactory Property

  #region Additional Helper APIs

  /// <summary>
  /// Configures the <see cref="UserPromptControl.CheckBoxContent"/> and <see cref="UserPromptControl.IsChecked"/>
  /// state.
  /// </summary>
  /// <param name="content">The content.</param>
  /// <param name="isChecked">The initial check state.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithCheckBox(object? content, bool isChecked = false)
  {
    return WithCheckBoxContent(content)
      .WithIsChecked(isChecked);
  }

  #endregion Additional Helper APIs

  #region Value Property: CloseResult (MessageBoxResult?)

  /// <summary>Gets the result clicking the Close button will generate.</summary>
  public MessageBoxResult? CloseResult { get; private set; }

  /// <summary>
  /// Configures the result clicking the Close button will generate.
  /// </summary>
  /// <param name="result">The result.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithCloseResult(MessageBoxResult? result)
  {
    this.CloseResult = result;
    return this;
  }

  #endregion CloseResult Property: MessageBoxResult?

  #region Builder Property: ContentFactory

  /// <summary>
  /// Gets the function that supplies the <see cref="UserPromptControl.Content"/> using the built user prompt
  /// the callback argument.
  /// </summary>
  public Func<UserPromptControl, object?>? ContentFactory { get; private set; }

  /// <summary>
  /// Configures the <see cref="UserPromptControl.Content"/>.
  /// </summary>
  /// <param name="content">The content.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithContent([AllowNull] object content) => WithContent(_ => content);

  /// <summary>
  /// Configures the <see cref="UserPromptControl.Content"/>.
  /// </summary>
  /// <param name="contentFactory">The factory that creates the content.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithContent(Func<object?> contentFactory)
  {
    ContentFactory = contentFactory == null ? null : _ => contentFactory();
    return this;
  }

  /// <summary>
  /// Configures the <see cref="UserPromptControl.Content"/>.
  /// </summary>
  /// <param name="contentFactory">The factory that creates the content.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithContent(Func<UserPromptControl, object?>? contentFactory)
  {
    ContentFactory = contentFactory;
    return this;
  }

  #endregion Builder Property: ContentFactory

  #region Value Property: ContentClipboardText (string)

  /// <summary>Gets the <see cref="UserPromptControl.ContentClipboardText"/>.</summary>
  public string? ContentClipboardText { get; private set; }

  /// <summary>
  /// Configures the <see cref="UserPromptControl.ContentClipboardText"/> property.
  /// </summary>
  /// <param name="text">The text.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithContentClipboardText(string? text)
  {
    this.ContentClipboardText = text;
    return this;
  }

  #endregion ContentClipboardText Property: string

  #region Value Property: DefaultButtonClasses (string)

  /// <summary>
  /// Gets the default button classes to configure on the built control.
  /// </summary>
  public string? DefaultButtonClasses { get; private set; }

  /// <summary>
  /// Configures the default button classes to configure on the built control.
  /// </summary>
  /// <param name="classes">The classes.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithDefaultButtonClasses(string classes)
  {
    this.DefaultButtonClasses = classes;
    return this;
  }

  #endregion Default Button Classes

  #region Value Property: DefaultResult (MessageBoxResult?)

  /// <summary>Gets the default button result when pressing <c>Enter</c>.</summary>
  public MessageBoxResult? DefaultResult { get; private set; }

  /// <summary>
  /// Configures the default button result when pressing <c>Enter</c>.
  /// </summary>
  /// <param name="result">The result.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithDefaultResult(MessageBoxResult? result)
  {
    this.DefaultResult = result;
    return this;
  }

  #endregion DefaultResult Property: MessageBoxResult?

  #region Value Property: DefaultDisplayMode (UserPromptDisplayMode)

  /// <summary>
  /// Gets or sets the display mode to use when no <see cref="RequestedDisplayMode"/> is specified.
  /// </summary>
  /// <value>
  /// The display mode to use when no <see cref="RequestedDisplayMode"/> is specified.  The initial value is
  /// <see cref="UserPromptDisplayMode.DialogPreferred"/>.
  /// </value>
  /// <remarks>Changes to this value will not affect existing instances.</remarks>
  public static UserPromptDisplayMode DefaultDisplayMode { get; set; } = UserPromptDisplayMode.DialogPreferred;

  #endregion Value Property: DefaultDisplayMode (UserPromptDisplayMode)

  #region Value Property: DefaultOverlayTitleMode (UserPromptOverlayTitleMode)

  /// <summary>Gets or sets the <see cref="UserPromptOverlayTitleMode"/> mode behavior to use by default.</summary>
  public static UserPromptOverlayTitleMode DefaultOverlayTitleMode { get; set; } = UserPromptOverlayTitleMode.ShowWhenNoHeader;

  #endregion Value Property: DefaultOverlayTitleMode (UserPromptOverlayTitleMode)

  #region Value Property: ExpandedInformationCollapsedHeaderText (string)

  /// <summary>Gets the <see cref="UserPromptControl.ExpandedInformationCollapsedHeaderText"/>.</summary>
  public string? ExpandedInformationCollapsedHeaderText { get; private set; }

  #endregion ExpandedInformationCollapsedHeaderText Property: string

  #region Value Property: ExpandedInformationContentClipboardText (string)

  /// <summary>Gets the <see cref="UserPromptControl.ExpandedInformationContentClipboardText"/>.</summary>
  public string? ExpandedInformationContentClipboardText { get; private set; }

  /// <summary>
  /// Configures the <see cref="UserPromptControl.ExpandedInformationContentClipboardText"/> property.
  /// </summary>
  /// <param name="text">The text.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithExpandedInformationContentClipboardText(string? text)
  {
    this.ExpandedInformationContentClipboardText = text;
    return this;
  }

  #endregion ExpandedInformationContentClipboardText Property: string

  #region Value Property: ExpandedInformationContentTemplate (IDataTemplate)

  /// <summary>Gets the <see cref="UserPromptControl.ExpandedInformationContentTemplate"/>.</summary>
  public IDataTemplate? ExpandedInformationContentTemplate { get; private set; }

  /// <summary>
  /// Configures the <see cref="UserPromptControl.ExpandedInformationContentTemplate"/> property.
  /// </summary>
  /// <param name="contentTemplate">The content template.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithExpandedInformationContentTemplate(IDataTemplate contentTemplate)
  {
    this.ExpandedInformationContentTemplate = contentTemplate;
    return this;
  }

  #endregion ExpandedInformationContentTemplate Property: IDataTemplate

  #region Value Property: ExpandedInformationExpandedHeaderText (string)

  /// <summary>Gets the <see cref="UserPromptControl.ExpandedInformationExpandedHeaderText"/>.</summary>
  public string? ExpandedInformationExpandedHeaderText { get; private set; }

  #endregion ExpandedInformationExpandedHeaderText Property: string

  #region Builder Property: ExpandedInformationContentFactory

  /// <summary>Gets the expanded information content factory.</summary>
  public Func<UserPromptControl, object?>? ExpandedInformationContentFactory { get; private set; }

  /// <summary>
  /// Configures expanded information on the built user prompt.
  /// </summary>
  /// <param name="collapsedHeaderText">The collapsed header text.</param>
  /// <param name="expandedHeaderText">The expanded header text.</param>
  /// <param name="expandedContent">The expanded content.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithExpandedInformation(string? collapsedHeaderText, string? expandedHeaderText, [AllowNull] object expandedContent)
  {
    return WithExpandedInformationHeaderText(collapsedHeaderText, expandedHeaderText)
      .WithExpandedInformationContent(expandedContent);
  }

  /// <summary>
  /// Configures expanded information content on the built user prompt.
  /// </summary>
  /// <param name="content">The expanded content.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithExpandedInformationContent([AllowNull] object content)
  {
    ExpandedInformationContentFactory = _ => content;
    return this;
  }

  /// <summary>
  /// Configures expanded information content on the built user prompt.
  /// </summary>
  /// <param name="contentFactory">The factory that creates the content.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithExpandedInformationContent(Func<object?> contentFactory)
  {
    ExpandedInformationContentFactory = contentFactory == null ? null : _ => contentFactory();
    return this;
  }

  /// <summary>
  /// Configures expanded information content on the built user prompt.
  /// </summary>
  /// <param name="contentFactory">The factory that creates the content.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithExpandedInformationContent(Func<UserPromptControl, object?>? contentFactory)
  {
    ExpandedInformationContentFactory = contentFactory;
    return this;
  }

  /// <summary>
  /// Configures expanded information header text on the built user prompt.
  /// </summary>
  /// <param name="headerText">The text.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithExpandedInformationHeaderText(string? headerText)
  {
    this.ExpandedInformationCollapsedHeaderText = headerText;
    this.ExpandedInformationExpandedHeaderText = headerText;
    return this;
  }

  /// <summary>
  /// Configures expanded information header text on the built user prompt.
  /// </summary>
  /// <param name="collapsedHeaderText">The collapsed text.</param>
  /// <param name="expandedHeaderText">The expanded text.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithExpandedInformationHeaderText(string? collapsedHeaderText, string? expandedHeaderText)
  {
    this.ExpandedInformationCollapsedHeaderText = collapsedHeaderText;
    this.ExpandedInformationExpandedHeaderText = expandedHeaderText;
    return this;
  }

  #endregion Expanded Information Related APIs

  #region Value Property: IsChecked (bool?)

  /// <summary>Gets the whether the check box is checked.</summary>
  public bool? IsChecked { get; private set; }

  /// <summary>
  /// Configures whether the check box is checked.
  /// </summary>
  /// <param name="isChecked">The check state.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithIsChecked(bool? isChecked)
  {
    this.IsChecked = isChecked;
    return this;
  }

  /// <summary>
  /// Configures a two-way databinding style on the built user prompt allowing whether the check box is checked to be
  /// read and commited back to the source using callbacks.
  /// </summary>
  /// <param name="getter">The function that gets the check state.</param>
  /// <param name="setter">The function that commits the new check state to the source.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithIsChecked(Func<bool> getter, Action<bool> setter)
  {
    if (getter == null)
      throw new ArgumentNullException(nameof(getter));
    if (setter == null)
      throw new ArgumentNullException(nameof(setter));

    // The getter runs right after the control is created. A later value from WithIsChecked(bool?)
    // overrides it, because builder values are applied after that callback. The setter runs after
    // Show, with whatever state the user left.
    return this
      .AfterInitialize(builder =>
      {
        if (builder.Instance == null)
          return;

        builder.Instance.IsChecked = getter();
      })
      .AfterShow((builder, _) =>
      {
        if (builder.Instance == null)
          return;

        setter(builder.Instance.IsChecked);
      });
  }

  #endregion IsChecked Property

  #region Value Property: IsExpanded (bool?)

  /// <summary>Gets the whether the expanded information is expanded.</summary>
  public bool? IsExpanded { get; private set; }

  /// <summary>
  /// Configures whether the expanded information is expanded.
  /// </summary>
  /// <param name="isExpanded">The expanded state.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithIsExpanded(bool? isExpanded)
  {
    this.IsExpanded = isExpanded;
    return this;
  }

  #endregion IsExpanded Property

  #region Value Property: FooterClipboardText (string)

  /// <summary>Gets the <see cref="UserPromptControl.FooterClipboardText"/>.</summary>
  public string? FooterClipboardText { get; private set; }

  /// <summary>
  /// Configures the <see cref="UserPromptControl.FooterClipboardText"/> property.
  /// </summary>
  /// <param name="text">The text.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithFooterClipboardText(string? text)
  {
    this.FooterClipboardText = text;
    return this;
  }

  #endregion FooterClipboardText Property: string

  #region Builder Property: FooterContentFactory

  /// <summary>
  /// Gets the function that supplies the <see cref="UserPromptControl.Footer"/> using the built user prompt
  /// the callback argument.
  /// </summary>
  public Func<UserPromptControl, object?>? FooterContentFactory { get; private set; }

  /// <summary>
  /// Configures the <see cref="UserPromptControl.Footer"/>.
  /// </summary>
  /// <param name="content">The content.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithFooterContent([AllowNull] object content)
  {
    FooterContentFactory = _ => content;
    return this;
  }

  /// <summary>
  /// Configures the <see cref="UserPromptControl.Footer"/>.
  /// </summary>
  /// <param name="contentFactory">The factory that creates the content.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithFooterContent(Func<object?> contentFactory)
  {
    FooterContentFactory = contentFactory == null ? null : _ => contentFactory();
    return this;
  }

  /// <summary>
  /// Configures the <see cref="UserPromptControl.Footer"/>.
  /// </summary>
  /// <param name="contentFactory">The factory that creates the content.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithFooterContent(Func<UserPromptControl, object?>? contentFactory)
  {
    FooterContentFactory = contentFactory;
    return this;
  }

  #endregion Builder Property: FooterContentFactory

  #region Value Property: FooterTemplate (IDataTemplate)

  /// <summary>Gets the <see cref="UserPromptControl.FooterTemplate"/>.</summary>
  public IDataTemplate? FooterTemplate { get; private set; }

  /// <summary>
  /// Configures the <see cref="UserPromptControl.FooterTemplate"/> property.
  /// </summary>
  /// <param name="contentTemplate">The content template.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithFooterTemplate(IDataTemplate contentTemplate)
  {
    this.FooterTemplate = contentTemplate;
    return this;
  }

  #endregion FooterTemplate Property: IDataTemplate

  #region Value Property: FooterImage (IImage)

  /// <summary>Gets the image to configure as the footer image of the built control.</summary>
  public IImage? FooterImage { get; private set; }

  /// <summary>
  /// Configures the image to use as the footer image of the built control.
  /// </summary>
  /// <param name="image">The image.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithFooterImage(IImage? image)
  {
    this.FooterImage = image;
    return this;
  }

  #endregion FooterImage Property: IImage

  #region Value Property: HeaderBackground (IBrush)

  /// <summary>Gets the header background brush to configure on the built control.</summary>
  public IBrush? HeaderBackground { get; private set; }

  /// <summary>
  /// Configures the header background brush to configure on the built control.
  /// </summary>
  /// <param name="brush">The brush.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithHeaderBackground(IBrush? brush)
  {
    this.HeaderBackground = brush;
    return this;
  }

  /// <summary>
  /// Configures the header background brush by color.
  /// </summary>
  /// <param name="color">The color.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithHeaderBackground(Color? color)
  {
    var brush = color == null ? null : new SolidColorBrush(color.Value);
    return WithHeaderBackground(brush);
  }

  #endregion HeaderBackground Property

  #region Value Property: HeaderBorderBrush (IBrush)

  /// <summary>Gets the header border brush to configure on the built control.</summary>
  public IBrush? HeaderBorderBrush { get; private set; }

  /// <summary>
  /// Configures the header border brush to configure on the built control.
  /// </summary>
  /// <param name="brush">The brush.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithHeaderBorderBrush(IBrush? brush)
  {
    this.HeaderBorderBrush = brush;
    return this;
  }

  /// <summary>
  /// Configures the header border brush by color.
  /// </summary>
  /// <param name="color">The color.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithHeaderBorderBrush(Color? color)
  {
    var brush = color == null ? null : new SolidColorBrush(color.Value);
    return WithHeaderBorderBrush(brush);
  }

  #endregion HeaderBorderBrush Property

  #region Value Property: HeaderBorderThickness (Thickness)

  /// <summary>
  /// Gets the header border thickness to configure on the built control.
  /// </summary>
  public Thickness? HeaderBorderThickness { get; private set; }

  /// <summary>
  /// Configures the header border thickness to configure on the built control.
  /// </summary>
  /// <param name="thickness">The thickness.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithHeaderBorderThickness(Thickness? thickness)
  {
    this.HeaderBorderThickness = thickness;
    return this;
  }

  #endregion Header Border Thickness

  #region Value Property: HeaderClipboardText (string)

  /// <summary>Gets the header clipboard text.</summary>
  public string? HeaderClipboardText { get; private set; }

  /// <summary>
  /// Configures the header clipboard text.
  /// </summary>
  /// <param name="text">The text.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithHeaderClipboardText(string? text)
  {
    this.HeaderClipboardText = text;
    return this;
  }

  #endregion HeaderClipboardText Property: string

  #region Builder Property: HeaderFactory

  /// <summary>
  /// Gets the function that supplies the <see cref="UserPromptControl.Header"/> using the built user prompt
  /// the callback argument.
  /// </summary>
  public Func<UserPromptControl, object?>? HeaderFactory { get; private set; }

  /// <summary>
  /// Configures the <see cref="UserPromptControl.Header"/>.
  /// </summary>
  /// <param name="content">The content.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithHeaderContent([AllowNull] object content)
  {
    HeaderFactory = _ => content;
    return this;
  }

  /// <summary>
  /// Configures the <see cref="UserPromptControl.Header"/>.
  /// </summary>
  /// <param name="contentFactory">The factory that creates the content.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithHeaderContent(Func<object?> contentFactory)
  {
    HeaderFactory = contentFactory == null ? null : _ => contentFactory();
    return this;
  }

  /// <summary>
  /// Configures the <see cref="UserPromptControl.Header"/>.
  /// </summary>
  /// <param name="contentFactory">The factory that creates the content.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithHeaderContent(Func<UserPromptControl, object?>? contentFactory)
  {
    HeaderFactory = contentFactory;
    return this;
  }

  #endregion Builder Property: HeaderFactory

  #region Value Property: HeaderFontSize (double?)

  /// <summary>Gets the header font size to configure on the built control.</summary>
  public double? HeaderFontSize { get; private set; }

  /// <summary>
  /// Configures the header font size to configure on the built control.
  /// </summary>
  /// <param name="fontSize">The font size.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithHeaderFontSize(double? fontSize)
  {
    this.HeaderFontSize = fontSize;
    return this;
  }

  #endregion HeaderFontSize Property

  #region Value Property: HeaderForeground (IBrush)

  /// <summary>Gets the header foreground brush to configure on the built control.</summary>
  public IBrush? HeaderForeground { get; private set; }

  /// <summary>
  /// Configures the header foreground brush to configure on the built control.
  /// </summary>
  /// <param name="brush">The brush.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithHeaderForeground(IBrush? brush)
  {
    this.HeaderForeground = brush;
    return this;
  }

  /// <summary>
  /// Configures the header foreground brush by color.
  /// </summary>
  /// <param name="color">The color.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithHeaderForeground(Color? color)
  {
    var brush = color == null ? null : new SolidColorBrush(color.Value);
    return WithHeaderForeground(brush);
  }

  #endregion HeaderForeground Property

  #region Value Property: HeaderTemplate (IDataTemplate)

  /// <summary>Gets the <see cref="UserPromptControl.HeaderTemplate"/>.</summary>
  public IDataTemplate? HeaderTemplate { get; private set; }

  /// <summary>
  /// Configures the <see cref="UserPromptControl.HeaderTemplate"/> property.
  /// </summary>
  /// <param name="contentTemplate">The content template.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithHeaderTemplate(IDataTemplate contentTemplate)
  {
    this.HeaderTemplate = contentTemplate;
    return this;
  }

  #endregion HeaderTemplate Property: IDataTemplate

  #region Value Property: HelpCommand (ICommand)

  /// <summary>Gets the help command to be invoked when help is requested.</summary>
  public ICommand? HelpCommand { get; private set; }

  /// <summary>
  /// Configures the action to invoke when help is requested.
  /// </summary>
  /// <param name="helpAction">
  /// The action to invoke, which is converted into a standard <see cref="ICommand"/>.
  /// </param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithHelpCommand(Action? helpAction)
  {
    if (helpAction is null)
    {
      HelpCommand = null;
    }
    else
    {
      // The action ignores any command parameter, which is why the stored parameter is cleared.
      HelpCommand = new DelegateCommand<object?>(_ => helpAction());
    }
    HelpCommandParameter = null;

    return this;
  }

  /// <summary>
  /// Configures the <see cref="ICommand"/> and optional <paramref name="helpCommandParameter"/> to use when help is
  /// requested.
  /// </summary>
  /// <param name="helpCommand">The command to invoke.</param>
  /// <param name="helpCommandParameter">The command parameter to pass.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithHelpCommand(ICommand helpCommand, object? helpCommandParameter = null)
  {
    HelpCommand = helpCommand;
    HelpCommandParameter = helpCommandParameter;
    return this;
  }

  /// <summary>Gets the command parameter to pass to the help command.</summary>
  public object? HelpCommandParameter { get; private set; }

  #endregion HelpCommand Property

  #region Value Property: HorizontalScrollBarVisibility (ScrollBarVisibility?)

  /// <summary>Gets the <see cref="ScrollBarVisibility"/> behavior of the horizontal scroller.</summary>
  public ScrollBarVisibility? HorizontalScrollBarVisibility { get; private set; }

  /// <summary>
  /// Configures the scrollbar visibility when a message can be completely displayed.
  /// </summary>
  /// <param name="visibility">The visibility.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithScrollBarVisibility(ScrollBarVisibility? visibility)
  {
    this.HorizontalScrollBarVisibility = visibility;
    this.VerticalScrollBarVisibility = visibility;
    return this;
  }

  #endregion HorizontalScrollBarVisibility

  /// <summary>
  /// Configures the scrollbar visibility when a message can be completely displayed.
  /// </summary>
  /// <param name="horizontal">The horizontal visibility.</param>
  /// <param name="vertical">The vertical visibility.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithScrollBarVisibility(ScrollBarVisibility? horizontal, ScrollBarVisibility? vertical)
  {
    this.HorizontalScrollBarVisibility = horizontal;
    this.VerticalScrollBarVisibility = vertical;
    return this;
  }

  #region Value Property: Instance (UserPromptControl)

  /// <summary>
  /// Gets the <see cref="UserPromptControl"/> instance built by this builder.
  /// </summary>
  public UserPromptControl? Instance { get; private set; }

  #endregion Instance Property

  #region Value Property: OverlayTitleMode (UserPromptOverlayTitleMode?)

  /// <summary>
  /// Gets the <see cref="UserPromptOverlayTitleMode"/> mode behavior.
  /// </summary>
  public UserPromptOverlayTitleMode? OverlayTitleMode { get; private set; }

  /// <summary>
  /// Configures the <see cref="UserPromptOverlayTitleMode"/> mode behavior used when shown as an overlay.
  /// </summary>
  /// <param name="overlayTitleMode">The overlay title mode.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithOverlayTitleMode(UserPromptOverlayTitleMode? overlayTitleMode)
  {
    this.OverlayTitleMode = overlayTitleMode;
    return this;
  }

  #endregion Value Property: OverlayTitleMode (UserPromptOverlayTitleMode)

  #region Value Property: Owner (TopLevel)

  /// <summary>Gets the owner to configure on the built window.</summary>
  public TopLevel? Owner { get; private set; }

  /// <summary>
  /// Configures the owner to configure on the built window.
  /// </summary>
  /// <param name="owner">The owner.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithOwner(TopLevel? owner)
  {
    this.Owner = owner;
    return this;
  }

  /// <summary>
  /// Resolves the owner of the built prompt instance.
  /// </summary>
  /// <returns>
  /// The <see cref="TopLevel"/> that was explicitly chosen, or the application overall if not explicitly chosen.
  /// </returns>
  private TopLevel? ResolveOwner() => Owner ?? (Application.Current?.ApplicationLifetime switch
  {
    ISingleViewApplicationLifetime lifetime          => TopLevel.GetTopLevel(lifetime.MainView),
    IClassicDesktopStyleApplicationLifetime lifetime => UserPromptWindow.GetDefaultOwner(null),
    _                                                => null
  });

  #endregion Owner

  #region Value Property: RequestedDisplayMode (UserPromptDisplayMode?)

  /// <summary>Gets the display mode to use.</summary>
  public UserPromptDisplayMode? RequestedDisplayMode { get; private set; }

  /// <summary>
  /// Configures the display mode to use for the built prompt.
  /// </summary>
  /// <param name="displayMode">The display mode.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithDisplayMode(UserPromptDisplayMode? displayMode)
  {
    this.RequestedDisplayMode = displayMode;
    return this;
  }

  #endregion RequestedDisplayMode Property

  #region Value Property: VerticalScrollBarVisibility (ScrollBarVisibility?)

  /// <summary>Gets the <see cref="ScrollBarVisibility"/> behavior of the vertical scroller.</summary>
  public ScrollBarVisibility? VerticalScrollBarVisibility { get; private set; }

  #endregion VerticalScrollBarVisibility Property

  #region Value Property: StandardButtons (MessageBoxButtons?)

  /// <summary>Gets the standard buttons built into the new user prompt instance.</summary>
  public MessageBoxButtons? StandardButtons { get; private set; }

  /// <summary>
  /// Configures the standard buttons built into the new user prompt instance.
  /// </summary>
  /// <param name="standardButtons">The buttons displayed, if any, on the built instance.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithStandardButtons(MessageBoxButtons? standardButtons)
  {
    this.StandardButtons = standardButtons;
    return this;
  }

  #endregion StandardButtons Property: MessageBoxButtons

  #region Value Property: StandardStatusImage (MessageBoxImage?)

  /// <summary>Gets the standard status image built into the new user prompt instance.</summary>
  public MessageBoxImage? StandardStatusImage { get; private set; }

  /// <summary>
  /// Configures the standard status image built into the new user prompt instance.
  /// </summary>
  /// <param name="image">The image displayed, if any, on the built instance.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithStatusImage(MessageBoxImage? image)
  {
    this.StandardStatusImage = image;
    return this;
  }

  #endregion Value Property: StandardStatusImage (MessageBoxImage?)

  #region Value Property: FallbackTitle (string?)

  /// <summary>Gets or sets the title to use if no explicit title was specified.</summary>
  public static string? FallbackTitle { get; set; }

  #endregion Value Property: FallbackTitle (string?)

  #region Value Property: StatusImage (IImage)

  /// <summary>Gets the status image to configure on the built control.</summary>
  public IImage? StatusImage { get; private set; }

  /// <summary>
  /// Configures the status image to configure on the built control.
  /// </summary>
  /// <param name="image">The image.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithStatusImage(IImage? image)
  {
    this.StatusImage = image;
    return this;
  }

  #endregion Status Image

  #region Value Property: Tag (object)

  /// <summary>Gets the tag to set on the built control.</summary>
  public object? Tag { get; private set; }

  /// <summary>
  /// Configures the tag to set on the built control.
  /// </summary>
  /// <param name="tag">The tag.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithTag(object? tag)
  {
    this.Tag = tag;
    return this;
  }

  #endregion Tag

  #region Value Property: Title (string)

  /// <summary>Gets the title to configure on the built window.</summary>
  public string? Title { get; private set; }

  /// <summary>
  /// Configures the title to configure on the built window.
  /// </summary>
  /// <param name="title">The title.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithTitle(string? title)
  {
    this.Title = title;
    return this;
  }

  /// <summary>
  /// Resolves the prompt title.
  /// </summary>
  /// <param name="explicitTitle">The explicitly provided title.</param>
  /// <param name="standardImage">The standard image, if any.</param>
  /// <returns>The resolved title, if any.</returns>
  internal static string? ResolveTitle(string? explicitTitle, MessageBoxImage? standardImage)
  {
    // The title falls back in this order: explicit title, a localized title for the status image,
    // FallbackTitle, then the entry assembly's title metadata. An empty string counts as missing
    // at every step.
    var title = explicitTitle;
    if (string.IsNullOrEmpty(title))
      title = GetTitleForImage(standardImage);
    
    if (string.IsNullOrEmpty(title))
      title = FallbackTitle;
    
    if (string.IsNullOrEmpty(title))
      title = System.Reflection.Assembly.GetEntryAssembly()?.GetTitleMetadata();

    return title;
  }

  /// <summary>
  /// Gets the title that should appear on the confirmation window based on the standard image.
  /// </summary>
  /// <param name="image">The <see cref="MessageBoxImage"/>.</param>
  /// <returns>The window title related to the image.</returns>
  private static string? GetTitleForImage(MessageBoxImage? image)
  {
    if (image == null)
      return null;

    // None and any unlisted image value both map to the Confirmation title.
    var returnValue = image switch
    {
      MessageBoxImage.Error       => SR.GetString(SRName.Error),
      MessageBoxImage.Information => SR.GetString(SRName.Information),
      MessageBoxImage.None        => SR.GetString(SRName.Confirmation),
      MessageBoxImage.Question    => SR.GetString(SRName.Question),
      MessageBoxImage.Warning     => SR.GetString(SRName.Warning),
      _                           => SR.GetString(SRName.Confirmation),
    };

    // An empty localized string is turned into null, so ResolveTitle keeps falling back.
    if (!string.IsNullOrEmpty(returnValue))
      return returnValue;

    return null;
  }

  #endregion Title

  #region Value Property: WindowStartupLocation (WindowStartupLocation?)

  /// <summary>Gets the window startup location.</summary>
  public WindowStartupLocation? WindowStartupLocation { get; private set; }

  /// <summary>
  /// Sets the window startup location value.
  /// </summary>
  /// <param name="startupLocation">The startup location.</param>
  /// <returns>The builder.</returns>
  public UserPromptBuilder WithWindowStartupLocation(WindowStartupLocation? startupLocation)
  {
    this.WindowStartupLocation = startupLocation;
    return this;
  }

  /// <summary>
  /// Enforces strict startup location when <see cref="AutoSize"/> is not <c>true</c>.
  /// </summary>
  /// <param name="window">The window hosting the prompt.</param>
  private void OnAfterInitializeWindow(UserPromptWindow window)
  {
    // This callback is registered only when WindowStartupLocation had a value at build time, which
    // is what makes the null-forgiving access hold.
    window.WindowStartupLocation = this.WindowStartupLocation!.Value;
  }

  /// <summary>
  /// Responds to the instance attached to the visual tree to auto-size if enabled.
  /// </summary>
  /// <param name="sender">The sender.</param>
  /// <param name="e">The event args.</param>
  private void OnInstanceAttachedToVisualTree(object? sender, VisualTreeAttachmentEventArgs e)
  {
    if (Instance == null)
      return;

    // An overlay is always treated as centered on its owner, so auto-sizing measures only against
    // the owner's client area.
    var startLocation = ActualDisplayMode == UserPromptDisplayMode.Overlay
      ? global::Avalonia.Controls.WindowStartupLocation.CenterOwner
      : this.WindowStartupLocation;

    // Immediately start calculating the minimum dimensions.
    var desiredWidth = TryAutoCalculateWidth(Instance, startLocation, out var calculatedStartupLocation);

    // Apply the minimum width
    if (desiredWidth is { } minWidth)
      Instance.Width = minWidth;

    // A location computed by auto-sizing wins over the preferred one. With neither, the window's
    // location is left as it is.
    var expectedStartupLocation = calculatedStartupLocation ?? startLocation;
    if (expectedStartupLocation == null)
      return;

    // A startup location can be applied only when the prompt is hosted directly in a prompt
    // window. For an overlay, the width is still set.
    if (TopLevel.GetTopLevel(Instance) is UserPromptWindow window)
      window.WindowStartupLocation = expectedStartupLocation.Value;
  }

  #endregion WindowStartupLocation Property

  #region AutoSize Calculation Handling

  private double? TryAutoCalculateWidth(UserPromptControl control, WindowStartupLocation? preferredStartupLocation, out WindowStartupLocation? startupLocation)
  {
    startupLocation = null;
    // With no preference, both the owner and screen attempts are allowed. CenterOwner allows only
    // the owner attempt, and any other location allows only the screen attempt.
    var isOwnerAttemptAllowed = preferredStartupLocation is null or global::Avalonia.Controls.WindowStartupLocation.CenterOwner;
    var isScreenAttemptAllowed = preferredStartupLocation is null or not global::Avalonia.Controls.WindowStartupLocation.CenterOwner;
    if (control is null || (!isOwnerAttemptAllowed && !isScreenAttemptAllowed))
      return null;

    var owner = ResolveOwner();
    if (TryGetScreenInfo(owner as Window, out var screenSize, out var scaling))
    {
      // The screen working area is in physical pixels and is divided by scaling to get
      // device-independent units. For example, 2880 wide at 1.5 scaling gives 1920.
      screenSize = new Size(screenSize.Width / scaling.X, screenSize.Height / scaling.Y);
    }
    else
    {
      // Without screen information, only the owner attempt can run. If there is no owner either,
      // no width is calculated.
      isScreenAttemptAllowed = false;
      isOwnerAttemptAllowed = true;
    }

    for (var attempt = 0; attempt < 2; ++attempt)
    {
      // Attempt 0 measures against the owner's client area. Attempt 1 measures against the
      // screen's working area.
      if (attempt == 0 && owner is null) continue;
      if (attempt == 0 && isOwnerAttemptAllowed == false) continue;
      if (attempt == 1 && isScreenAttemptAllowed == false) continue;

      var size = attempt == 0
        ? owner!.ClientSize
        : screenSize;

      // For example, an 800-wide owner with the default minimum gives candidate widths of 500, 600
      // and 700. The values 400 and 500 from the percentages are dropped because they do not
      // exceed the minimum. The height limit is 70% of the available height.
      var minWidth = Math.Min(AutoSizeMinimumWidth, size.Width);
      var maxHeight = size.Height * 0.7; // 70% of height
      var maxWidth = size.Width;

      var stepItems = new List<double>(5)
      {
        minWidth
      };

      // Calculation using percentages instead of binary search
      var percentages = new[] { 0.5, 0.625, 0.75, 0.875 };
      foreach (var percentage in percentages)
      {
        var width = maxWidth * percentage;
        if (width > minWidth && width < size.Width)
          stepItems.Add(width);
      }

      var desiredWidth = minWidth;
      // Widths are tried from narrowest to widest, and the first width whose measured height fits
      // under the limit is chosen. If none fits, the widest candidate is kept.
      foreach (var item in stepItems)
      {
        desiredWidth = item;
        control.Measure(new Size(item, double.PositiveInfinity));
        // An unbounded height result cannot be improved by a wider width, so the search stops
        // there.
        if (double.IsPositiveInfinity(control.DesiredSize.Height))
          break;

        if (control.DesiredSize.Height <= maxHeight)
          break;
      }

      if (attempt == 0)
      {
        // The owner attempt is accepted only if the final measurement fits inside the owner.
        // Otherwise the screen attempt runs, when it is allowed.
        if (control.DesiredSize.Width <= size.Width && control.DesiredSize.Height <= size.Height)
        {
          startupLocation = global::Avalonia.Controls.WindowStartupLocation.CenterOwner;
          return desiredWidth;
        }
      }

      if (attempt == 1)
      {
        // The screen attempt always returns its width, even when the content still overflows the
        // screen.
        startupLocation = global::Avalonia.Controls.WindowStartupLocation.CenterScreen;
        return desiredWidth;
      }
    }

    // This is reached when no attempt was allowed, or when the owner fit failed and the screen
    // attempt was not allowed.
    return null;
  }

  /// <summary>
  /// Tries to get the working area size and scaling of the screen that hosts a window.
  /// </summary>
  /// <param name="window">The window, if any.</param>
  /// <param name="size">The working area size of the screen.</param>
  /// <param name="scaling">The horizontal and vertical scaling of the screen.</param>
  /// <returns><c>true</c> if the screen could be resolved; otherwise, <c>false</c>.</returns>
  private static bool TryGetScreenInfo(Window? window, out Size size, out Point scaling)
  {
    // Screen information is available only for a Window owner, so any other TopLevel is measured
    // by its client size alone.
    var screen = window?.Screens.ScreenFromWindow(window);
    if (screen != null)
    {
      scaling = new Point(screen.Scaling, screen.Scaling);
      size = new Size(screen.WorkingArea.Width, screen.WorkingArea.Height);
      return true;
    }

    scaling = new Point(1, 1);
    // The size is meaningless when this returns false, and callers must not use it.
    size = default;
    return false;
  }

  #endregion AutoSize Calculation Handling

  #region Root Content Handling

  /// <summary>
  /// Handles a standard <see cref="object"/> for content, header, check box or expander content that may either be a
  /// visual or a string.
  /// </summary>
  /// <param name="content">The content object.</param>
  /// <param name="convertEscapes">Whether string content is wrapped in an <see cref="AccessText"/>.</param>
  /// <returns>the mutated content object, if any.</returns>
  private static object? StandardContentToVisual(object? content, bool convertEscapes = false)
  {
    // Visuals and other non-string objects pass through unchanged. A null result leaves the
    // control's property unset.
    if (content is not string text)
      return content;

    if (!convertEscapes)
      return text;

    // AccessText interprets underscores as access keys.
    return new AccessText { Text = text };
  }

  #endregion Root Content Handling
}
