using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using QuaneniaSoftware.Properties.Fundamentals;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.Metadata;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

[TemplatePart(Name = "PART_ActionIconPresenter", Type = typeof(ContentPresenter))]
[TemplatePart(Name = "PART_ContentPresenter", Type = typeof(ContentPresenter))]
[TemplatePart(Name = "PART_DescriptionPresenter", Type = typeof(ContentPresenter))]
[TemplatePart(Name = "PART_HeaderIconPresenter", Type = typeof(ContentPresenter))]
[TemplatePart(Name = "PART_HeaderPresenter", Type = typeof(ContentPresenter))]
[PseudoClasses(":wrapped")]
public class SettingsCard : Button {
  /// <summary>Identifies the <see cref="ActionIconProperty" /> StyledProperty.</summary>
  public static readonly StyledProperty<object?> ActionIconProperty = AvaloniaProperty.Register<SettingsCard, object?>(nameof(ActionIcon));

  /// <summary>Identifies the <see cref="ActionIconTemplateProperty" /> StyledProperty.</summary>
  public static readonly StyledProperty<IDataTemplate?> ActionIconTemplateProperty = AvaloniaProperty.Register<SettingsCard, IDataTemplate?>(nameof(ActionIconTemplate));

  /// <summary>Identifies the <see cref="DescriptionProperty" /> StyledProperty.</summary>
  public static readonly StyledProperty<object?> DescriptionProperty = AvaloniaProperty.Register<SettingsCard, object?>(nameof(Description));

  /// <summary>Identifies the <see cref="DescriptionTemplateProperty" /> StyledProperty.</summary>
  public static readonly StyledProperty<IDataTemplate?> DescriptionTemplateProperty = AvaloniaProperty.Register<SettingsCard, IDataTemplate?>(nameof(DescriptionTemplate));

  /// <summary>Identifies the <see cref="HasContentProperty" /> DirectProperty.</summary>
  public static readonly DirectProperty<SettingsCard, bool> HasContentProperty = AvaloniaProperty.RegisterDirect<SettingsCard, bool>(nameof(HasContent), (x) => x.HasContent);

  /// <summary>Identifies the <see cref="HeaderProperty" /> StyledProperty.</summary>
  public static readonly StyledProperty<object?> HeaderProperty = AvaloniaProperty.Register<SettingsCard, object?>(nameof(Header));

  /// <summary>Identifies the <see cref="HeaderIconProperty" /> StyledProperty.</summary>
  public static readonly StyledProperty<object?> HeaderIconProperty = AvaloniaProperty.Register<SettingsCard, object?>(nameof(HeaderIcon));

  /// <summary>Identifies the <see cref="HeaderIconTemplateProperty" /> StyledProperty.</summary>
  public static readonly StyledProperty<IDataTemplate?> HeaderIconTemplateProperty = AvaloniaProperty.Register<SettingsCard, IDataTemplate?>(nameof(HeaderIconTemplate));

  /// <summary>Identifies the <see cref="HeaderTemplateProperty" /> StyledProperty.</summary>
  public static readonly StyledProperty<IDataTemplate?> HeaderTemplateProperty = AvaloniaProperty.Register<SettingsCard, IDataTemplate?>(nameof(HeaderTemplate));

  /// <summary>Identifies the <see cref="IsActionIconVisibleProperty" /> StyledProperty.</summary>
  public static readonly StyledProperty<bool?> IsActionIconVisibleProperty = AvaloniaProperty.Register<SettingsCard, bool?>(nameof(IsActionIconVisible),
    coerce: (obj, value) => value ?? (obj is SettingsCard card ? HasValue(card.ActionIcon) : value));

  /// <summary>Identifies the <see cref="IsClickEnabledProperty" /> StyledProperty.</summary>
  public static readonly StyledProperty<bool> IsClickEnabledProperty = AvaloniaProperty.Register<SettingsCard, bool>(nameof(IsClickEnabled), coerce: (obj, value) => (obj is SettingsCard card && card.Command is not null) || value);

  /// <summary>Identifies the <see cref="IsDescriptionVisibleProperty" /> StyledProperty.</summary>
  public static readonly StyledProperty<bool?> IsDescriptionVisibleProperty = AvaloniaProperty.Register<SettingsCard, bool?>(nameof(IsDescriptionVisible),
    coerce: (obj, value) => value ?? (obj is SettingsCard card ? HasValue(card.Description) : value));

  /// <summary>Identifies the <see cref="IsHeaderIconVisibleProperty" /> StyledProperty.</summary>
  public static readonly StyledProperty<bool?> IsHeaderIconVisibleProperty = AvaloniaProperty.Register<SettingsCard, bool?>(nameof(IsHeaderIconVisible),
    coerce: (obj, value) => value ?? (obj is SettingsCard card ? HasValue(card.HeaderIcon) : value));

  /// <summary>Identifies the <see cref="IsHeaderVisibleProperty" /> StyledProperty.</summary>
  public static readonly StyledProperty<bool?> IsHeaderVisibleProperty = AvaloniaProperty.Register<SettingsCard, bool?>(nameof(IsHeaderVisible),
    coerce: (obj, value) => value ?? (obj is SettingsCard card ? HasValue(card.Header) : value));

  /// <summary>Identifies the <see cref="IsWrappedProperty" /> StyledProperty.</summary>
  public static readonly StyledProperty<bool?> IsWrappedProperty = AvaloniaProperty.Register<SettingsCard, bool?>(nameof(IsWrapped), defaultBindingMode: BindingMode.TwoWay,
    coerce: (obj, value) => value ?? (obj is SettingsCard card ? card.Bounds.Width <= card.WrapThreshold : value));

  /// <summary>Identifies the <see cref="WrapThresholdProperty" /> StyledProperty.</summary>
  public static readonly StyledProperty<double> WrapThresholdProperty = AvaloniaProperty.Register<SettingsCard, double>(nameof(WrapThreshold), 470d);

  /// <summary>
  /// Tracks registered presenters by part name. There is at most one per name, and each has this
  /// card's handler attached.
  /// </summary>
  private readonly Dictionary<string, ContentPresenter> contentPresenters = new();
  private bool hasContent;

  static SettingsCard() {
    // The card is not focusable by default, so the key handlers below pass nothing on until a
    // caller makes it focusable.
    FocusableProperty.OverrideDefaultValue<SettingsCard>(false);
    // Each content change re-coerces its matching visibility flag, so automatic flags follow the
    // content. Explicit flags are left alone.
    ActionIconProperty.Changed.AddClassHandler<SettingsCard>((control, _) => control.CoerceValue(IsActionIconVisibleProperty));
    // IsClickEnabled depends on Command, so it is re-evaluated whenever the command changes.
    CommandProperty.Changed.AddClassHandler<SettingsCard>((control, _) => control.CoerceValue(IsClickEnabledProperty));
    // HasContent follows Content. Any non-null value, even an empty string, counts as content
    // here, unlike the HasValue rule.
    ContentProperty.Changed.AddClassHandler<SettingsCard>((control, args) => control.HasContent = args.NewValue is not null);
    DescriptionProperty.Changed.AddClassHandler<SettingsCard>((control, _) => control.CoerceValue(IsDescriptionVisibleProperty));
    HeaderIconProperty.Changed.AddClassHandler<SettingsCard>((control, _) => control.CoerceValue(IsHeaderIconVisibleProperty));
    HeaderProperty.Changed.AddClassHandler<SettingsCard>((control, _) => control.CoerceValue(IsHeaderVisibleProperty));
    // The :wrapped pseudo-class mirrors the effective IsWrapped value for styles.
    IsWrappedProperty.Changed.AddClassHandler<SettingsCard>((control, _) => control.UpdatePseudoClasses());
    // A new threshold takes effect at the current width without waiting for a resize.
    WrapThresholdProperty.Changed.AddClassHandler<SettingsCard>((control, _) => control.CoerceValue(IsWrappedProperty));
  }

  /// <summary>Initializes a new instance of the <see cref="SettingsCard" /> class.</summary>
  public SettingsCard() {
    AssemblyInfo.Instance.ValidateLicense(this);
    this.UpdatePseudoClasses();
  }

  /// <summary>
  /// Re-runs every coercion after a template is applied. A flag left null resolves from the current
  /// values, and an explicit true or false is kept as set.
  /// </summary>
  private void CoerceProperties() {
    CoerceValue(IsActionIconVisibleProperty);
    CoerceValue(IsClickEnabledProperty);
    CoerceValue(IsDescriptionVisibleProperty);
    CoerceValue(IsHeaderIconVisibleProperty);
    CoerceValue(IsHeaderVisibleProperty);
    CoerceValue(IsWrappedProperty);
  }

  /// <summary>
  /// Releases the presenter earlier recorded under this name: its child leaves the logical tree and
  /// the handler is detached. This runs before the new part is looked up, so reapplying a template
  /// leaves no stale logical children and adds no duplicate handlers. If the new template lacks the
  /// part, nothing is tracked under that name.
  /// </summary>
  private void RegisterContentPart(INameScope scope, string name) {
    if (this.contentPresenters.TryGetValue(name, out ContentPresenter? presenter)) {
      ILogical? oldChild = presenter.Child;
      if (oldChild is not null)
        LogicalChildren.Remove(oldChild);
      presenter.PropertyChanged -= this.PresenterPropertyChanged;
      this.contentPresenters.Remove(name);
    }

    var current = scope.Find<ContentPresenter>(name);
    if (current is null)
      return;
    // The presenter's child joins this card's logical tree, so resource and data context lookups
    // from the templated content resolve through the card.
    ILogical? child = current.Child;
    if (child is not null)
      LogicalChildren.Add(child);
    current.PropertyChanged += this.PresenterPropertyChanged;
    this.contentPresenters[name] = current;
  }

  /// <summary>
  /// With allowEmpty false, an empty string counts as no value, so a Header of "" leaves the header
  /// hidden. Any non-string object counts as a value, even one that renders as nothing.
  /// </summary>
  private static bool HasValue(object? value, bool allowEmpty = false) {
    if (value is string s)
      return allowEmpty ? value != null : !string.IsNullOrEmpty(s);
    return value != null;
  }
  
  /// <summary>
  /// Keeps the logical tree in step when a tracked presenter swaps its child. The old child is
  /// removed before the new one is added.
  /// </summary>
  private void PresenterPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e) {
    if (ReferenceEquals(e.Property, ContentPresenter.ChildProperty)) {
      if (e.OldValue is ILogical oldValue)
        LogicalChildren.Remove(oldValue);
      if (e.NewValue is ILogical newValue)
        LogicalChildren.Add(newValue);
    }
  }

  private void UpdatePseudoClasses() {
    // Only a resolved true sets the class, so a null value leaves the card unwrapped in styles.
    PseudoClasses.Set(":wrapped", IsWrapped == true);
  }

  /// <summary>
  /// Gets or sets the action icon.
  /// </summary>
  /// <value>The content displayed on the action button, normally right of the header and description.</value>
  [DependsOn(nameof(ActionIconTemplate))]
  public object? ActionIcon {
    get => GetValue(ActionIconProperty);
    set => SetValue(ActionIconProperty, value);
  }

  /// <summary>
  /// Gets or sets the action icon data template.
  /// </summary>
  /// <value>
  /// The data template used to display the content on the action button.
  /// </value>
  public IDataTemplate? ActionIconTemplate {
    get => GetValue(ActionIconTemplateProperty);
    set => SetValue(ActionIconTemplateProperty, value);
  }

  /// <summary>
  /// Gets or sets the description.
  /// </summary>
  /// <value>The content displayed below the header and larger than the header, but smaller than the content area.</value>
  [DependsOn(nameof(DescriptionTemplate))]
  public object? Description {
    get => GetValue(DescriptionProperty);
    set => SetValue(DescriptionProperty, value);
  }

  /// <summary>
  /// Gets or sets the description data template.
  /// </summary>
  /// <value>
  /// The data template used to display the description of the control.
  /// </value>
  public IDataTemplate? DescriptionTemplate {
    get => GetValue(DescriptionTemplateProperty);
    set => SetValue(DescriptionTemplateProperty, value);
  }

  /// <summary>
  /// Gets a value indicating whether there is Content set.
  /// </summary>
  internal bool HasContent {
    get => this.hasContent;
    // Raises the change through the direct property, so template bindings on HasContent update.
    private set => SetAndRaise(HasContentProperty, ref this.hasContent, value);
  }

  /// <summary>
  /// Gets or sets the header.
  /// </summary>
  /// <value>The content displayed at the top of the control in a larger font.</value>
  [DependsOn(nameof(HeaderTemplate))]
  public object? Header {
    get => GetValue(HeaderProperty);
    set => SetValue(HeaderProperty, value);
  }

  /// <summary>
  /// Gets or sets the header icon, which is displayed to the left of the Header text.
  /// </summary>
  [DependsOn(nameof(HeaderIconTemplate))]
  public object? HeaderIcon {
    get => GetValue(HeaderIconProperty);
    set => SetValue(HeaderIconProperty, value);
  }

  /// <summary>
  /// Gets or sets the header icon data template.
  /// </summary>
  /// <value>
  /// The data template used to display the header icon of the control.
  /// </value>
  public IDataTemplate? HeaderIconTemplate {
    get => GetValue(HeaderIconTemplateProperty);
    set => SetValue(HeaderIconTemplateProperty, value);
  }

  /// <summary>
  /// Gets or sets the header data template.
  /// </summary>
  /// <value>
  /// The data template used to display the header of the control.
  /// </value>
  public IDataTemplate? HeaderTemplate {
    get => GetValue(HeaderTemplateProperty);
    set => SetValue(HeaderTemplateProperty, value);
  }

  /// <summary>
  /// Gets or sets whether the action icon is visible.
  /// </summary>
  /// <value>
  /// True to show the action icon; false to hide it.
  /// </value>
  public bool? IsActionIconVisible {
    get => GetValue(IsActionIconVisibleProperty);
    set => SetValue(IsActionIconVisibleProperty, value);
  }

  /// <summary>
  /// Gets or sets whether the control responds to click events.
  /// </summary>
  /// <value>
  /// True to enable clicking; false to disable it.
  /// </value>
  public bool IsClickEnabled {
    get => GetValue(IsClickEnabledProperty);
    set => SetValue(IsClickEnabledProperty, value);
  }

  /// <summary>
  /// Gets or sets whether the description is visible.
  /// </summary>
  /// <value>
  /// True to show the description; false to hide it.
  /// </value>
  public bool? IsDescriptionVisible {
    get => GetValue(IsDescriptionVisibleProperty);
    set => SetValue(IsDescriptionVisibleProperty, value);
  }

  /// <summary>
  /// Gets or sets whether the header icon is visible.
  /// </summary>
  /// <value>
  /// True to show the header icon; false to hide it.
  /// </value>
  public bool? IsHeaderIconVisible {
    get => GetValue(IsHeaderIconVisibleProperty);
    set => SetValue(IsHeaderIconVisibleProperty, value);
  }

  /// <summary>
  /// Gets or sets whether the header is visible.
  /// </summary>
  /// <value>
  /// True to show the header; false to hide it.
  /// </value>
  public bool? IsHeaderVisible {
    get => GetValue(IsHeaderVisibleProperty);
    set => SetValue(IsHeaderVisibleProperty, value);
  }

  /// <summary>
  /// Gets or sets whether the control is currently wrapping.
  /// </summary>
  public bool? IsWrapped {
    get => GetValue(IsWrappedProperty);
    set => SetValue(IsWrappedProperty, value);
  }

  protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
    base.OnApplyTemplate(e);
    // Coercion runs before the parts are registered, so the new template sees resolved visibility
    // and wrap values.
    this.CoerceProperties();
    this.RegisterContentPart(e.NameScope, "PART_ActionIconPresenter");
    this.RegisterContentPart(e.NameScope, "PART_DescriptionPresenter");
    this.RegisterContentPart(e.NameScope, "PART_HeaderPresenter");
    this.RegisterContentPart(e.NameScope, "PART_HeaderIconPresenter");
  }

  /// <summary>
  /// Clicks reach the base Button only while IsClickEnabled is true. Once a command is bound, that
  /// is always the case.
  /// </summary>
  protected override void OnClick() {
    if (IsClickEnabled)
      base.OnClick();
  }

  protected override AutomationPeer OnCreateAutomationPeer() {
    return new QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers.SettingsCardAutomationPeer(this);
  }

  /// <summary>
  /// Keys are handled only while focused, so key events bubbling up from child controls do not
  /// activate the card.
  /// </summary>
  protected override void OnKeyDown(KeyEventArgs e) {
    if (IsFocused)
      base.OnKeyDown(e);
  }

  protected override void OnKeyUp(KeyEventArgs e) {
    if (IsFocused)
      base.OnKeyUp(e);
  }

  /// <summary>
  /// The automatic wrap state is re-evaluated on every size change. An explicit IsWrapped value is
  /// kept.
  /// </summary>
  protected override void OnSizeChanged(SizeChangedEventArgs e) {
    base.OnSizeChanged(e);
    this.CoerceValue(IsWrappedProperty);
  }

  /// <summary>
  /// The header is embedded as text for easier identification. A null header yields empty quotes.
  /// </summary>
  public override string ToString() {
    return this.GetType().FullName + "[Header='" + this.Header?.ToString() + "']";
  }
  
  /// <summary>
  /// Gets or sets a value that determines at what control's width to wrap controls.
  /// </summary>
  /// <value>The size of the control that causes content to wrap into a stacked position.</value>
  public double WrapThreshold {
    get => GetValue(WrapThresholdProperty);
    set => SetValue(WrapThresholdProperty, value);
  }
}
