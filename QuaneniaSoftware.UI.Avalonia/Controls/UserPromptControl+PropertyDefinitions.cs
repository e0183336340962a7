namespace QuaneniaSoftware.UI.Avalonia.Controls
{
    using System;
    using System.Collections;
    using System.Linq;
    using System.Windows.Input;
    using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
    using global::Avalonia;
    using global::Avalonia.Automation;
    using global::Avalonia.Controls;
    using global::Avalonia.Controls.Primitives;
    using global::Avalonia.Controls.Templates;
    using global::Avalonia.Input;
    using global::Avalonia.Layout;
    using global::Avalonia.LogicalTree;
    using global::Avalonia.Media;
    using global::Avalonia.Styling;

    public partial class UserPromptControl
    {
        #region Shared Fields

        /// <summary>
        /// Identifies the <see cref="GetButtonClipboardText"/> attached property.
        /// </summary>
        public static readonly AttachedProperty<string> ButtonClipboardTextProperty = AvaloniaProperty.RegisterAttached<UserPromptControl, Button, string>(
            "ButtonClipboardText");

        /// <summary>
        /// Identifies the <see cref="ButtonItems"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<IEnumerable> ButtonItemsProperty = AvaloniaProperty.Register<UserPromptControl, IEnumerable>(
            nameof(ButtonItems),
            coerce: CoerceButtonItems
        );

        /// <summary>
        /// Identifies the <see cref="ButtonItemsClipboardText"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<string> ButtonItemsClipboardTextProperty = AvaloniaProperty.Register<UserPromptControl, string>(
            nameof(ButtonItemsClipboardText),
            coerce: CoerceButtonItemsClipboardText
        );

        /// <summary>
        /// Identifies the <see cref="ButtonItemsHorizontalAlignment"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<HorizontalAlignment> ButtonItemsHorizontalAlignmentProperty = AvaloniaProperty.Register<UserPromptControl, HorizontalAlignment>(
            nameof(ButtonItemsHorizontalAlignment)
        );

        /// <summary>
        /// Identifies the <see cref="GetButtonResult"/> attached property.
        /// </summary>
        public static readonly AttachedProperty<MessageBoxResult> ButtonResultProperty = AvaloniaProperty.RegisterAttached<UserPromptControl, Button, MessageBoxResult>(
            "ButtonResult"
        );

        /// <summary>
        /// Identifies the <see cref="ButtonTheme"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<ControlTheme> ButtonThemeProperty = AvaloniaProperty.Register<UserPromptControl, ControlTheme>(
            nameof(ButtonTheme)
        );

        /// <summary>
        /// Identifies the <see cref="CanExpand"/> dependency property.
        /// </summary>
        public static readonly DirectProperty<UserPromptControl, bool> CanExpandProperty = AvaloniaProperty.RegisterDirect<UserPromptControl, bool>(
            nameof(CanExpand), o => o.CanExpand
        );

        /// <summary>
        /// Identifies the <see cref="ContentClipboardText"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<string> ContentClipboardTextProperty = AvaloniaProperty.Register<UserPromptControl, string>(
            nameof(ContentClipboardText),
            coerce: CoerceContentClipboardText
        );

        /// <summary>
        /// Identifies the <see cref="ContentMaxHeight"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<double> ContentMaxHeightProperty = AvaloniaProperty.Register<UserPromptControl, double>(
            nameof(ContentMaxHeight)
        );

        /// <summary>
        /// Identifies the <see cref="ContentMaxWidth"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<double> ContentMaxWidthProperty = AvaloniaProperty.Register<UserPromptControl, double>(
            nameof(ContentMaxWidth)
        );

        /// <summary>
        /// Identifies the <see cref="DefaultButtonClasses"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<string> DefaultButtonClassesProperty = AvaloniaProperty.Register<UserPromptControl, string>(
            nameof(DefaultButtonClasses));

        /// <summary>
        /// Identifies the <see cref="DefaultResult"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<MessageBoxResult> DefaultResultProperty = AvaloniaProperty.Register<UserPromptControl, MessageBoxResult>(
            nameof(DefaultResult)
        );

        /// <summary>
        /// Identifies the <see cref="Elevation"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<int> ElevationProperty = AvaloniaProperty.Register<UserPromptControl, int>(
            nameof(Elevation)
        );

        /// <summary>
        /// Identifies the <see cref="Footer"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<object> FooterProperty = AvaloniaProperty.Register<UserPromptControl, object>(
            nameof(Footer),
            coerce: CoerceContent
        );

        /// <summary>
        /// Identifies the <see cref="FooterClipboardText"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<string> FooterClipboardTextProperty = AvaloniaProperty.Register<UserPromptControl, string>(
            nameof(FooterClipboardText),
            coerce: CoerceFooterClipboardText
        );

        /// <summary>
        /// Identifies the <see cref="FooterImageSource"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<IImage> FooterImageSourceProperty = AvaloniaProperty.Register<UserPromptControl, IImage>(
            nameof(FooterImageSource)
        );

        /// <summary>
        /// Identifies the <see cref="FooterTemplate"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<IDataTemplate> FooterTemplateProperty = AvaloniaProperty.Register<UserPromptControl, IDataTemplate>(
            nameof(FooterTemplate)
        );

        /// <summary>
        /// Identifies the <see cref="HasAlignedHeader"/> dependency property.
        /// </summary>
        public static readonly DirectProperty<UserPromptControl, bool> HasAlignedHeaderProperty = AvaloniaProperty.RegisterDirect<UserPromptControl, bool>(
            nameof(HasAlignedHeader), o => o.HasAlignedHeader
        );

        /// <summary>
        /// Identifies the <see cref="HasCheckBoxContent"/> dependency property.
        /// </summary>
        public static readonly DirectProperty<UserPromptControl, bool> HasCheckBoxContentProperty = AvaloniaProperty.RegisterDirect<UserPromptControl, bool>(
            nameof(HasCheckBoxContent), o => o.HasCheckBoxContent
        );

        /// <summary>
        /// Identifies the <see cref="HasExpandedInformationContent"/> dependency property.
        /// </summary>
        public static readonly DirectProperty<UserPromptControl, bool> HasExpandedInformationContentProperty = AvaloniaProperty.RegisterDirect<UserPromptControl, bool>(
            nameof(HasExpandedInformationContent), o => o.HasExpandedInformationContent
        );

        /// <summary>
        /// Identifies the <see cref="HasFooterImage"/> dependency property.
        /// </summary>
        public static readonly DirectProperty<UserPromptControl, bool> HasFooterImageProperty = AvaloniaProperty.RegisterDirect<UserPromptControl, bool>(
            nameof(HasFooterImage), o => o.HasFooterImage
        );

        /// <summary>
        /// Identifies the <see cref="HasFooter"/> dependency property.
        /// </summary>
        public static readonly DirectProperty<UserPromptControl, bool> HasFooterProperty = AvaloniaProperty.RegisterDirect<UserPromptControl, bool>(
            nameof(HasFooter), o => o.HasFooter
        );

        /// <summary>
        /// Identifies the <see cref="HasHeader"/> dependency property.
        /// </summary>
        public static readonly DirectProperty<UserPromptControl, bool> HasHeaderProperty = AvaloniaProperty.RegisterDirect<UserPromptControl, bool>(
            nameof(HasHeader), o => o.HasHeader
        );

        /// <summary>
        /// Identifies the <see cref="HasStatusImage"/> dependency property.
        /// </summary>
        public static readonly DirectProperty<UserPromptControl, bool> HasStatusImageProperty = AvaloniaProperty.RegisterDirect<UserPromptControl, bool>(
            nameof(HasStatusImage), o => o.HasStatusImage
        );

        /// <summary>
        /// Identifies the <see cref="HeaderBackground"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<IBrush> HeaderBackgroundProperty = AvaloniaProperty.Register<UserPromptControl, IBrush>(
            nameof(HeaderBackground)
        );

        /// <summary>
        /// Identifies the <see cref="HeaderBorderBrush"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<IBrush> HeaderBorderBrushProperty = AvaloniaProperty.Register<UserPromptControl, IBrush>(
            nameof(HeaderBorderBrush)
        );

        /// <summary>
        /// Identifies the <see cref="HeaderBorderThickness"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<Thickness> HeaderBorderThicknessProperty = AvaloniaProperty.Register<UserPromptControl, Thickness>(
            nameof(HeaderBorderThickness)
        );

        /// <summary>
        /// Identifies the <see cref="HeaderClipboardText"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<string> HeaderClipboardTextProperty = AvaloniaProperty.Register<UserPromptControl, string>(
            nameof(HeaderClipboardText),
            coerce: CoerceHeaderClipboardText
        );

        /// <summary>
        /// Identifies the <see cref="HeaderFontSize"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<double> HeaderFontSizeProperty = AvaloniaProperty.Register<UserPromptControl, double>(
            nameof(HeaderFontSize)
        );

        /// <summary>
        /// Identifies the <see cref="HeaderForeground"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<IBrush> HeaderForegroundProperty = AvaloniaProperty.Register<UserPromptControl, IBrush>(
            nameof(HeaderForeground)
        );

        /// <summary>
        /// Identifies the <see cref="HelpCommand"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<ICommand> HelpCommandProperty = AvaloniaProperty.Register<UserPromptControl, ICommand>(
            nameof(HelpCommand)
        );

        /// <summary>
        /// Identifies the <see cref="HelpCommandParameter"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<object> HelpCommandParameterProperty = AvaloniaProperty.Register<UserPromptControl, object>(
            nameof(HelpCommandParameter)
        );

        /// <summary>
        /// Identifies the <see cref="HorizontalScrollBarVisibility"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<ScrollBarVisibility> HorizontalScrollBarVisibilityProperty = AvaloniaProperty.Register<UserPromptControl, ScrollBarVisibility>(
            nameof(HorizontalScrollBarVisibility)
        );

        /// <summary>
        /// Identifies the <see cref="IsAnimationEnabled"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<bool> IsAnimationEnabledProperty = AvaloniaProperty.Register<UserPromptControl, bool>(
            nameof(IsAnimationEnabled)
        );

        /// <summary>
        /// Identifies the <see cref="IsShadowEnabled"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<bool> IsShadowEnabledProperty = AvaloniaProperty.Register<UserPromptControl, bool>(
            nameof(IsShadowEnabled)
        );

        /// <summary>
        /// Identifies the <see cref="ShadowColor"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<Color> ShadowColorProperty = AvaloniaProperty.Register<UserPromptControl, Color>(
            nameof(ShadowColor)
        );

        /// <summary>
        /// Identifies the <see cref="ShadowOpacity"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<double> ShadowOpacityProperty = AvaloniaProperty.Register<UserPromptControl, double>(
            nameof(ShadowOpacity)
        );

        /// <summary>
        /// Identifies the <see cref="StandardButtons"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<MessageBoxButtons> StandardButtonsProperty = AvaloniaProperty.Register<UserPromptControl, MessageBoxButtons>(
            nameof(StandardButtons)
        );

        /// <summary>
        /// Identifies the <see cref="StandardStatusImage"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<MessageBoxImage> StandardStatusImageProperty = AvaloniaProperty.Register<UserPromptControl, MessageBoxImage>(
            nameof(StandardStatusImage)
        );

        /// <summary>
        /// Identifies the <see cref="StatusImageSource"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<IImage> StatusImageSourceProperty = AvaloniaProperty.Register<UserPromptControl, IImage>(
            nameof(StatusImageSource),
            coerce: CoerceStatusImageSource
        );
        
        /// <summary>
        /// Identifies the <see cref="TrayBackground"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<IBrush> TrayBackgroundProperty = AvaloniaProperty.Register<UserPromptControl, IBrush>(
            nameof(TrayBackground)
        );
        
        /// <summary>
        /// Identifies the <see cref="TrayForeground"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<IBrush> TrayForegroundProperty = AvaloniaProperty.Register<UserPromptControl, IBrush>(
            nameof(TrayForeground)
        );
        
        /// <summary>
        /// Identifies the <see cref="VerticalScrollBarVisibility"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<ScrollBarVisibility> VerticalScrollBarVisibilityProperty = AvaloniaProperty.Register<UserPromptControl, ScrollBarVisibility>(
            nameof(VerticalScrollBarVisibility)
        );

        /// <summary>
        /// Identifies the <see cref="CheckBoxContent"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<object> CheckBoxContentProperty = AvaloniaProperty.Register<UserPromptControl, object>(
            nameof(CheckBoxContent),
            coerce: CoerceContent
        );

        /// <summary>
        /// Identifies the <see cref="CheckBoxContentClipboardText"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<string> CheckBoxContentClipboardTextProperty = AvaloniaProperty.Register<UserPromptControl, string>(
            nameof(CheckBoxContentClipboardText),
            coerce: CoerceCheckBoxContentClipboardText
        );

        /// <summary>
        /// Identifies the <see cref="CheckBoxContentTemplate"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<IDataTemplate> CheckBoxContentTemplateProperty = AvaloniaProperty.Register<UserPromptControl, IDataTemplate>(
            nameof(CheckBoxContentTemplate)
        );

        /// <summary>
        /// Identifies the <see cref="CloseResult"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<MessageBoxResult?> CloseResultProperty = AvaloniaProperty.Register<UserPromptControl, MessageBoxResult?>(
            nameof(CloseResult),
            coerce: CoerceCloseResult
        );

        /// <summary>
        /// Identifies the <see cref="ExpandedInformationCollapsedHeaderText"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<string> ExpandedInformationCollapsedHeaderTextProperty = AvaloniaProperty.Register<UserPromptControl, string>(
            nameof(ExpandedInformationCollapsedHeaderText)
        );

        /// <summary>
        /// Identifies the <see cref="ExpandedInformationExpandedHeaderText"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<string> ExpandedInformationExpandedHeaderTextProperty = AvaloniaProperty.Register<UserPromptControl, string>(
            nameof(ExpandedInformationExpandedHeaderText)
        );

        /// <summary>
        /// Identifies the <see cref="ExpandedInformationContent"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<object> ExpandedInformationContentProperty = AvaloniaProperty.Register<UserPromptControl, object>(
            nameof(ExpandedInformationContent),
            coerce: CoerceContent
        );

        /// <summary>
        /// Identifies the <see cref="ExpandedInformationContentClipboardText"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<string> ExpandedInformationContentClipboardTextProperty = AvaloniaProperty.Register<UserPromptControl, string>(
            nameof(ExpandedInformationContentClipboardText),
            coerce: CoerceExpandedInformationContentClipboardText
        );

        /// <summary>
        /// Identifies the <see cref="ExpandedInformationContentTemplate"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<IDataTemplate> ExpandedInformationContentTemplateProperty = AvaloniaProperty.Register<UserPromptControl, IDataTemplate>(
            nameof(ExpandedInformationContentTemplate)
        );

        #endregion

        #region Members

        private UserPromptButtonItemsControl _buttonItemsControl;
        private bool _canExpand;
        private bool _hasAlignedHeader;
        private bool _hasCheckBoxContent;
        private bool _hasExpandedInformationContent;
        private bool _hasFooter;
        private bool _hasFooterImage;
        private bool _hasHeader;
        private bool _hasStatusImage;

        #endregion

        #region Static

        /// <summary>
        /// Initializes the <see cref="UserPromptControl"/> type.
        /// </summary>
        static UserPromptControl()
        {
            // This runs once per type, before any instance exists, so the shared initialisation is
            // done before the first constructor.
            BootstrapperFundamentals.Initialize();

            RegisterPropertyChangedHandlers();
        }

        /// <summary>
        /// Registers the class handlers for property changes.
        /// </summary>
        private static void RegisterPropertyChangedHandlers()
        {
            // The handler body is empty, so these registrations have no effect at present.
            CanExpandProperty.Changed.AddClassHandler<UserPromptControl>(OnStatePropertyChanged);
            HasCheckBoxContentProperty.Changed.AddClassHandler<UserPromptControl>(OnStatePropertyChanged);

            // A change to either header text recalculates CanExpand, which follows the content.
            ExpandedInformationCollapsedHeaderTextProperty.Changed.AddClassHandler<UserPromptControl>(OnExpandedChanged);
            ExpandedInformationExpandedHeaderTextProperty.Changed.AddClassHandler<UserPromptControl>(OnExpandedChanged);

            HeaderBackgroundProperty.Changed.AddClassHandler<UserPromptControl>(OnHeaderPropertyChanged);
            HeaderBorderBrushProperty.Changed.AddClassHandler<UserPromptControl>(OnHeaderPropertyChanged);
            HeaderForegroundProperty.Changed.AddClassHandler<UserPromptControl>(OnHeaderPropertyChanged);

            HelpCommandParameterProperty.Changed.AddClassHandler<UserPromptControl>(OnHelpCommandChanged);
            HelpCommandProperty.Changed.AddClassHandler<UserPromptControl>(OnHelpCommandChanged);

            // Changing the default result or the classes rebuilds the generated buttons, because
            // the default styling is applied only when a button is created.
            DefaultResultProperty.Changed.AddClassHandler<UserPromptControl>(OnButtonsChanged);
            DefaultButtonClassesProperty.Changed.AddClassHandler<UserPromptControl>(OnButtonsChanged);

            // Close inference reads the button results, so replacing the buttons has to recompute
            // CloseResult.
            ButtonItemsProperty.Changed.AddClassHandler<UserPromptControl>(OnButtonItemsChanged);

            CheckBoxContentProperty.Changed.AddClassHandler<UserPromptControl>(OnCheckBoxContentChanged);
            ExpandedInformationContentProperty.Changed.AddClassHandler<UserPromptControl>(OnExpandedInformationContentChanged);

            FooterImageSourceProperty.Changed.AddClassHandler<UserPromptControl>(OnFooterImageSourceChanged);
            FooterProperty.Changed.AddClassHandler<UserPromptControl>(OnFooterChanged);

            // The base Header property is hooked here because HasHeader and HasAlignedHeader are
            // derived from it.
            HeaderedContentControl.HeaderProperty.Changed.AddClassHandler<UserPromptControl>(OnHeaderChanged);
            StandardButtonsProperty.Changed.AddClassHandler<UserPromptControl>(OnStandardButtonsPropertyChanged);
            StandardStatusImageProperty.Changed.AddClassHandler<UserPromptControl>(OnStandardStatusImageChanged);
            StatusImageSourceProperty.Changed.AddClassHandler<UserPromptControl>(OnStatusImageSourceChanged);
            // The pseudo classes mirror the values so styles can select on ":checked" and
            // ":expanded".
            IsCheckedProperty.Changed.AddClassHandler<UserPromptControl>((x, e) => x.PseudoClasses.Set(":checked", e.GetNewValue<bool>()));
            IsExpandedProperty.Changed.AddClassHandler<UserPromptControl>((x, e) => x.PseudoClasses.Set(":expanded", e.GetNewValue<bool>()));
        }

        #endregion

        #region EventHandlers

        private void OnGotFocus(object sender, FocusChangedEventArgs e)
        {
            // This guard covers an event raised again before the unsubscribe on the next line
            // takes effect.
            if (_hasHandledFirstFocus)
                return;

            _hasHandledFirstFocus = true;
            this.GotFocus -= OnGotFocus;

            // If focus was placed by the pointer, such as on a button the user clicked, it is left
            // there instead of being moved to the default button.
            if (e.NavigationMethod == NavigationMethod.Pointer)
                return;

            this.DetectAndFocusDefaultButton();
        }

        private static void OnStatePropertyChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Coercion alone does not fire the Changed handlers of dependent properties, so
        /// CloseResult is recoerced explicitly here.
        /// </summary>
        private static void OnButtonItemsChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e)
        {
            obj.CoerceValue(CloseResultProperty);
        }

        private static void OnCheckBoxContentChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e)
        {
            // CoerceContent has already turned an empty string into null, so an empty check box
            // label counts as having no content.
            if (obj is UserPromptControl userPromptControl)
                userPromptControl.HasCheckBoxContent = (e.NewValue != null);

            OnLogicalContentChanged(obj, e);
        }

        /// <summary>
        /// This keeps the logical tree in step with content that is itself a control. The old child
        /// is removed before the new one is added, so a replaced value never leaves two children
        /// attached.
        /// </summary>
        private static void OnLogicalContentChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e)
        {
            if (obj is UserPromptControl userPromptControl)
            {
                if (e.OldValue is ILogical oldLogicalChild)
                    userPromptControl.LogicalChildren.Remove(oldLogicalChild);
                if (e.NewValue is ILogical logicalChild)
                    userPromptControl.LogicalChildren.Add(logicalChild);
            }
        }

        private static void OnExpandedInformationContentChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e)
        {
            if (obj is UserPromptControl userPromptControl)
                userPromptControl.HasExpandedInformationContent = (e.NewValue != null);

            // Content has to be recorded in HasExpandedInformationContent before CanExpand is
            // recalculated from it.
            OnExpandedChanged(obj, e);
            OnLogicalContentChanged(obj, e);
        }

        private static void OnExpandedChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e)
        {
            if (!(obj is UserPromptControl self))
                return;

            // Header text alone does not show the expander; without content there is nothing to
            // expand.
            self.CanExpand = self.HasExpandedInformationContent;
        }

        private static void OnFooterImageSourceChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e)
        {
            if (obj is UserPromptControl userPromptControl)
                userPromptControl.HasFooterImage = (e.NewValue != null);
        }

        private static void OnFooterChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e)
        {
            if (obj is UserPromptControl userPromptControl)
                userPromptControl.HasFooter = (e.NewValue != null);

            OnLogicalContentChanged(obj, e);
        }

        private static void OnHeaderPropertyChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e)
        {
            if (!(obj is UserPromptControl userPromptControl))
                return;

            // Recomputed from HasHeader and the header brushes on every change.
            userPromptControl.HasAlignedHeader = CalculateHasAlignedHeader(obj, userPromptControl.HasAlignedHeader);
        }

        private static bool CalculateHasAlignedHeader(AvaloniaObject obj, bool currentValue)
        {
            // The header is treated as aligned only when it is shown and has a background or
            // border to align.
            if (obj is UserPromptControl { HasHeader: true } userPromptControl)
            {
                return (
                    (userPromptControl.HeaderBackground != null) ||
                    (userPromptControl.HeaderBorderBrush != null));
            }

            // Without a header there is nothing to align.
            return false;
        }

        private static void OnHeaderChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e)
        {
            // An empty string header counts as no header, matching how CoerceContent treats empty
            // text.
            if (obj is UserPromptControl userPromptControl)
                userPromptControl.HasHeader = HasValue(e.NewValue, false);

            // HasAlignedHeader depends on HasHeader, so it is recalculated after HasHeader has
            // been updated.
            OnHeaderPropertyChanged(obj, e);
        }

        private static void OnHelpCommandChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e)
        {
            // Generated Help buttons copy the command when they are created, so a new command or
            // parameter rebuilds them.
            obj.CoerceValue(ButtonItemsProperty);
        }

        private static void OnButtonsChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e)
        {
            obj.CoerceValue(ButtonItemsProperty);
        }

        private static void OnStandardButtonsPropertyChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e)
        {
            // The generated buttons are rebuilt first, and CloseResult is then inferred from them.
            obj.CoerceValue(ButtonItemsProperty);
            obj.CoerceValue(CloseResultProperty);
        }

        private static void OnStandardStatusImageChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e)
        {
            obj.CoerceValue(StatusImageSourceProperty);
        }

        private static void OnStatusImageSourceChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e)
        {
            if (!(obj is UserPromptControl userPromptControl))
                return;

            userPromptControl.HasStatusImage = (e.NewValue != null);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether the control has a header.
        /// </summary>
        internal bool HasHeader
        {
            get => _hasHeader;
            private set => SetAndRaise(HasHeaderProperty, ref _hasHeader, value);
        }

        /// <summary>
        /// Gets or sets the collection of buttons to display.
        /// </summary>
        public IEnumerable ButtonItems
        {
            get => GetValue(ButtonItemsProperty);
            set => SetValue(ButtonItemsProperty, value);
        }

        /// <summary>
        /// Gets or sets the clipboard text for the button items.
        /// </summary>
        public string ButtonItemsClipboardText
        {
            get => GetValue(ButtonItemsClipboardTextProperty);
            set => SetValue(ButtonItemsClipboardTextProperty, value);
        }

        /// <summary>
        /// Gets or sets the horizontal alignment of the button items.
        /// </summary>
        public HorizontalAlignment ButtonItemsHorizontalAlignment
        {
            get => GetValue(ButtonItemsHorizontalAlignmentProperty);
            set => SetValue(ButtonItemsHorizontalAlignmentProperty, value);
        }

        /// <summary>
        /// Gets or sets the theme applied to the buttons.
        /// </summary>
        public ControlTheme ButtonTheme
        {
            get => GetValue(ButtonThemeProperty);
            set => SetValue(ButtonThemeProperty, value);
        }

        /// <summary>
        /// Gets or sets the clipboard text for the content.
        /// </summary>
        public string ContentClipboardText
        {
            get => GetValue(ContentClipboardTextProperty);
            set => SetValue(ContentClipboardTextProperty, value);
        }

        /// <summary>
        /// Gets or sets the space-separated style classes applied to the default button.
        /// </summary>
        public string DefaultButtonClasses
        {
            get => GetValue(DefaultButtonClassesProperty);
            set => SetValue(DefaultButtonClassesProperty, value);
        }

        /// <summary>
        /// Gets or sets the default result for the control.
        /// </summary>
        public MessageBoxResult DefaultResult
        {
            get => GetValue(DefaultResultProperty);
            set => SetValue(DefaultResultProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating the elevation level of the control.
        /// </summary>
        public int Elevation
        {
            get => GetValue(ElevationProperty);
            set => SetValue(ElevationProperty, value);
        }

        /// <summary>
        /// Gets or sets the footer.
        /// </summary>
        public object Footer
        {
            get => GetValue(FooterProperty);
            set => SetValue(FooterProperty, value);
        }

        /// <summary>
        /// Gets or sets the clipboard text for the footer.
        /// </summary>
        public string FooterClipboardText
        {
            get => GetValue(FooterClipboardTextProperty);
            set => SetValue(FooterClipboardTextProperty, value);
        }

        /// <summary>
        /// Gets or sets an image that displays to the left of the footer content.
        /// </summary>
        public IImage FooterImageSource
        {
            get => GetValue(FooterImageSourceProperty);
            set => SetValue(FooterImageSourceProperty, value);
        }

        /// <summary>
        /// Gets a value indicating whether the control has footer content.
        /// </summary>
        public bool HasFooter
        {
            get => _hasFooter;
            private set => SetAndRaise(HasFooterProperty, ref _hasFooter, value);
        }

        /// <summary>
        /// Gets a value indicating whether the control has a footer image.
        /// </summary>
        public bool HasFooterImage
        {
            get => _hasFooterImage;
            private set => SetAndRaise(HasFooterImageProperty, ref _hasFooterImage, value);
        }

        /// <summary>
        /// Gets or sets a template used to display the footer.
        /// </summary>
        public IDataTemplate FooterTemplate
        {
            get => GetValue(FooterTemplateProperty);
            set => SetValue(FooterTemplateProperty, value);
        }

        /// <summary>
        /// Gets or sets the header background.
        /// </summary>
        public IBrush HeaderBackground
        {
            get => GetValue(HeaderBackgroundProperty);
            set => SetValue(HeaderBackgroundProperty, value);
        }

        /// <summary>
        /// Gets or sets the header border brush.
        /// </summary>
        public IBrush HeaderBorderBrush
        {
            get => GetValue(HeaderBorderBrushProperty);
            set => SetValue(HeaderBorderBrushProperty, value);
        }

        /// <summary>
        /// Gets or sets the thickness of the header border.
        /// </summary>
        public Thickness HeaderBorderThickness
        {
            get => GetValue(HeaderBorderThicknessProperty);
            set => SetValue(HeaderBorderThicknessProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating the clipboard text for the header.
        /// </summary>
        public string HeaderClipboardText
        {
            get => GetValue(HeaderClipboardTextProperty);
            set => SetValue(HeaderClipboardTextProperty, value);
        }

        /// <summary>
        /// Gets or sets the font size of the header.
        /// </summary>
        public double HeaderFontSize
        {
            get => GetValue(HeaderFontSizeProperty);
            set => SetValue(HeaderFontSizeProperty, value);
        }

        /// <summary>
        /// Gets or sets the header foreground.
        /// </summary>
        public IBrush HeaderForeground
        {
            get => GetValue(HeaderForegroundProperty);
            set => SetValue(HeaderForegroundProperty, value);
        }

        /// <summary>
        /// Gets or sets the command that fires when the help button is selected.
        /// </summary>
        public ICommand HelpCommand
        {
            get => GetValue(HelpCommandProperty);
            set => SetValue(HelpCommandProperty, value);
        }

        /// <summary>
        /// Gets or sets the command parameter that fires when the help button is selected.
        /// </summary>
        public object HelpCommandParameter
        {
            get => GetValue(HelpCommandParameterProperty);
            set => SetValue(HelpCommandParameterProperty, value);
        }

        /// <summary>
        /// Gets or sets the horizontal scroll bar visibility.
        /// </summary>
        public ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get => GetValue(HorizontalScrollBarVisibilityProperty);
            set => SetValue(HorizontalScrollBarVisibilityProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether animation is enabled.
        /// </summary>
        public bool IsAnimationEnabled
        {
            get => GetValue(IsAnimationEnabledProperty);
            set => SetValue(IsAnimationEnabledProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control has a drop shadow effect.
        /// </summary>
        public bool IsShadowEnabled
        {
            get => GetValue(IsShadowEnabledProperty);
            set => SetValue(IsShadowEnabledProperty, value);
        }

        /// <summary>
        /// Gets or sets the drop shadow color.
        /// </summary>
        public Color ShadowColor
        {
            get => GetValue(ShadowColorProperty);
            set => SetValue(ShadowColorProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating the opacity of the drop shadow.
        /// </summary>
        public double ShadowOpacity
        {
            get => GetValue(ShadowOpacityProperty);
            set => SetValue(ShadowOpacityProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating the buttons to display.
        /// </summary>
        public MessageBoxButtons StandardButtons
        {
            get => GetValue(StandardButtonsProperty);
            set => SetValue(StandardButtonsProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating the standard status image to display.
        /// </summary>
        public MessageBoxImage StandardStatusImage
        {
            get => GetValue(StandardStatusImageProperty);
            set => SetValue(StandardStatusImageProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating the image that displays to the left of the message.
        /// </summary>
        public IImage StatusImageSource
        {
            get => GetValue(StatusImageSourceProperty);
            set => SetValue(StatusImageSourceProperty, value);
        }

        /// <summary>
        /// Gets a value indicating whether the control has a status image.
        /// </summary>
        public bool HasStatusImage
        {
            get => _hasStatusImage;
            private set => SetAndRaise(HasStatusImageProperty, ref _hasStatusImage, value);
        }

        /// <summary>
        /// Gets or sets the brush used to paint the tray (button items) background.
        /// </summary>
        public IBrush TrayBackground
        {
            get => GetValue(TrayBackgroundProperty);
            set => SetValue(TrayBackgroundProperty, value);
        }
        
        /// <summary>
        /// Gets or sets the brush used to paint the tray (button items) foreground.
        /// </summary>
        public IBrush TrayForeground
        {
            get => GetValue(TrayForegroundProperty);
            set => SetValue(TrayForegroundProperty, value);
        }

        /// <summary>
        /// Gets a value indicating whether the control has an aligned header.
        /// </summary>
        public bool HasAlignedHeader
        {
            get => _hasAlignedHeader;
            private set => SetAndRaise(HasAlignedHeaderProperty, ref _hasAlignedHeader, value);
        }
        
        /// <summary>
        /// Gets or sets the vertical scroll bar visibility.
        /// </summary>
        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get => GetValue(VerticalScrollBarVisibilityProperty);
            set => SetValue(VerticalScrollBarVisibilityProperty, value);
        }

        /// <summary>
        /// Gets a value indicating whether the control can be expanded.
        /// </summary>
        public bool CanExpand
        {
            get => _canExpand;
            private set => SetAndRaise(CanExpandProperty, ref _canExpand, value);
        }

        /// <summary>
        /// Gets a value indicating whether the control has expanded information content.
        /// </summary>
        public bool HasExpandedInformationContent
        {
            get => _hasExpandedInformationContent;
            private set => SetAndRaise(HasExpandedInformationContentProperty, ref _hasExpandedInformationContent, value);
        }

        /// <summary>
        /// Gets a value indicating whether the control has check box content.
        /// </summary>
        public bool HasCheckBoxContent
        {
            get => _hasCheckBoxContent;
            private set => SetAndRaise(HasCheckBoxContentProperty, ref _hasCheckBoxContent, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the check box is checked.
        /// </summary>
        public bool IsChecked
        {
            get => GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control is expanded.
        /// </summary>
        public bool IsExpanded
        {
            get => GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        /// <summary>
        /// Gets or sets the result.
        /// </summary>
        public object Result
        {
            get => GetValue(ResultProperty);
            set => SetValue(ResultProperty, value);
        }

        /// <summary>
        /// Gets or sets the content of the check box.
        /// </summary>
        public object CheckBoxContent
        {
            get => GetValue(CheckBoxContentProperty);
            set => SetValue(CheckBoxContentProperty, value);
        }

        /// <summary>
        /// Gets or sets the clipboard text for the check box content.
        /// </summary>
        public string CheckBoxContentClipboardText
        {
            get => GetValue(CheckBoxContentClipboardTextProperty);
            set => SetValue(CheckBoxContentClipboardTextProperty, value);
        }

        /// <summary>
        /// Gets or sets the template used to display the content of the check box.
        /// </summary>
        public IDataTemplate CheckBoxContentTemplate
        {
            get => GetValue(CheckBoxContentTemplateProperty);
            set => SetValue(CheckBoxContentTemplateProperty, value);
        }
        
        /// <summary>
        /// Gets or sets a value indicating the result that occurs when control is closed.
        /// </summary>
        public MessageBoxResult? CloseResult
        {
            get => GetValue(CloseResultProperty);
            set => SetValue(CloseResultProperty, value);
        }

        /// <summary>
        /// Gets or sets the maximum height of the content.
        /// </summary>
        public double ContentMaxHeight
        {
            get => GetValue(ContentMaxHeightProperty);
            set => SetValue(ContentMaxHeightProperty, value);
        }

        /// <summary>
        /// Gets or sets the maximum width of the content.
        /// </summary>
        public double ContentMaxWidth
        {
            get => GetValue(ContentMaxWidthProperty);
            set => SetValue(ContentMaxWidthProperty, value);
        }

        /// <summary>
        /// Gets or sets the header text of the expanded information when collapsed.
        /// </summary>
        public string ExpandedInformationCollapsedHeaderText
        {
            get => GetValue(ExpandedInformationCollapsedHeaderTextProperty);
            set => SetValue(ExpandedInformationCollapsedHeaderTextProperty, value);
        }

        /// <summary>
        /// Gets or sets the header text of the expanded information when expanded.
        /// </summary>
        public string ExpandedInformationExpandedHeaderText
        {
            get => GetValue(ExpandedInformationExpandedHeaderTextProperty);
            set => SetValue(ExpandedInformationExpandedHeaderTextProperty, value);
        }

        /// <summary>
        /// Gets or sets the expanded content.
        /// </summary>
        public object ExpandedInformationContent
        {
            get => GetValue(ExpandedInformationContentProperty);
            set => SetValue(ExpandedInformationContentProperty, value);
        }

        /// <summary>
        /// Gets or sets the clipboard text for the expanded content.
        /// </summary>
        public string ExpandedInformationContentClipboardText
        {
            get => GetValue(ExpandedInformationContentClipboardTextProperty);
            set => SetValue(ExpandedInformationContentClipboardTextProperty, value);
        }

        /// <summary>
        /// Gets or sets the template used to display the expanded content.
        /// </summary>
        public IDataTemplate ExpandedInformationContentTemplate
        {
            get => GetValue(ExpandedInformationContentTemplateProperty);
            set => SetValue(ExpandedInformationContentTemplateProperty, value);
        }

        #endregion

        #region Coercion

        private static string CoerceButtonItemsClipboardText(AvaloniaObject obj, string value)
        {
            // Only an unset text is derived. Items are separated by three spaces, and an item with
            // no text adds an empty entry; for example, OK and Cancel give "OK   Cancel".
            if ((value == null) && (obj is UserPromptControl self) && (self.ButtonItems != null))
                return string.Join("   ", self.ButtonItems.OfType<object>().Select(button => GetValueAsString(button) ?? String.Empty));

            return value;
        }

        private static IEnumerable CoerceButtonItems(AvaloniaObject obj, IEnumerable value)
        {
            // Buttons supplied by the caller always take precedence, and standard buttons are
            // generated only when ButtonItems is null.
            if (value != null)
                return value;
            if (!(obj is UserPromptControl self))
                return value;

            var joinedStandardButtons = UserPromptExtensions.ToResults(self.StandardButtons).ToList();

            int buttonIndex = -1;
            // Select runs lazily, and ToList on the result runs it once. That keeps buttonIndex in
            // step with position and stops a repeated enumeration from creating new Button
            // instances.
            return joinedStandardButtons.Select(result =>
            {
                ++buttonIndex;

                Button newButton = new Button();
                SetButtonResult(newButton, result);

                newButton.Classes.Add("buttonresult-" + result.ToString().ToLowerInvariant());

                // The first button is the default when no default result is given. Otherwise the
                // button whose result matches is the default; when the result is not one of the
                // standard buttons, nothing is marked.
                bool isDefault = ((buttonIndex == 0) && (self.DefaultResult == MessageBoxResult.None))
                    || ((result == self.DefaultResult) && (result != MessageBoxResult.None));
                // Default styling is skipped for a single button, where there is no other button
                // to set it apart from.
                if (isDefault && (joinedStandardButtons.Count > 1) && (self.DefaultButtonClasses != null))
                    newButton.Classes.AddRange(self.DefaultButtonClasses.Split(' ', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries));

                if (result == MessageBoxResult.Help)
                {
                    newButton.Command = self.HelpCommand;
                    newButton.CommandParameter = self.HelpCommandParameter;
                }

                // The automation id is the result name, which gives UI automation a stable and
                // unique id for each standard result.
                AutomationProperties.SetAutomationId(newButton, result.ToString());

                return newButton;
            }).ToList();
        }

        private static string CoerceCheckBoxContentClipboardText(AvaloniaObject obj, string value) => ((value == null) && (obj is UserPromptControl self)) ? GetValueAsString(self.CheckBoxContent) : value;

        /// <summary>
        /// A close result set explicitly always wins; inference is used only when the value is
        /// null.
        /// </summary>
        private static MessageBoxResult? CoerceCloseResult(AvaloniaObject obj, MessageBoxResult? value)
        {
            if (value.HasValue)
                return value;

            if (obj is UserPromptControl userPromptControl)
            {
                var buttonItems = userPromptControl.ButtonItems?.OfType<Button>() ?? Enumerable.Empty<Button>();
                // Help is left out because choosing it does not close the prompt, so it can never
                // be the result of closing.
                var buttonResults = buttonItems.Where(button => button != null).Select(UserPromptControl.GetButtonResult).Where(result => result != MessageBoxResult.Help).ToArray();
                // With a single answer button, such as OK alone, closing gives that answer.
                if (buttonResults.Length == 1)
                    return buttonResults[0];
                foreach (var buttonResult in buttonResults)
                {
                    // Cancel or Close is returned on first sight. Ignore is returned only for the
                    // exact Abort/Retry/Ignore set. Any other mix leaves the value null, which
                    // disallows closing when buttons are present.
                    if (buttonResult is MessageBoxResult.Cancel or MessageBoxResult.Close)
                        return buttonResult;
                    else if ((buttonResult == MessageBoxResult.Ignore) && (buttonResults.Length == 3) && buttonResults.Contains(MessageBoxResult.Abort) && buttonResults.Contains(MessageBoxResult.Retry))
                        return buttonResult;
                }
            }

            return value;
        }

        private static string CoerceContentClipboardText(AvaloniaObject obj, string value) => ((value == null) && (obj is UserPromptControl self)) ? GetValueAsString(self.Content) : value;

        /// <summary>
        /// Empty text is treated as absent, so HasValue-style checks and the Has* flags see it as
        /// null.
        /// </summary>
        private static string CoerceString(AvaloniaObject obj, string value) => string.IsNullOrEmpty(value) ? null : value;

        private static object CoerceContent(AvaloniaObject obj, object value)
        {
            if (value is string text)
                return CoerceString(obj, text);

            return value;
        }

        private static string CoerceExpandedInformationContentClipboardText(AvaloniaObject obj, string value) => ((value == null) && (obj is UserPromptControl userPromptControl)) ? GetValueAsString(userPromptControl.ExpandedInformationContent) : value;

        private static string CoerceFooterClipboardText(AvaloniaObject obj, string value) => (value == null && obj is UserPromptControl userPromptControl) ? GetValueAsString(userPromptControl.Footer) : value;

        private static string CoerceHeaderClipboardText(AvaloniaObject obj, string value) => (value == null && obj is UserPromptControl userPromptControl) ? GetValueAsString(userPromptControl.Header) : value;

        private static object CoerceResult(AvaloniaObject obj, object value)
        {
            if ((value != null) && (obj is UserPromptControl userPromptControl))
            {
                // Handlers may replace the response or cancel it. Returning UnsetValue on cancel
                // leaves Result unchanged, which also means Responding is raised even when the
                // same value is set again.
                userPromptControl.RaiseResponding(ref value, out bool cancel);
                if (cancel)
                    return AvaloniaProperty.UnsetValue;
            }

            return value;
        }

        private static IImage CoerceStatusImageSource(AvaloniaObject obj, IImage value)
        {
            if (value == null && obj is UserPromptControl userPromptControl)
            {
                // Only the four standard images map to keys; any other value, including None,
                // gives no image.
                string resourceKey = userPromptControl.StandardStatusImage switch
                {
                    MessageBoxImage.Error => "QuaneniaSharedImageSourceError",
                    MessageBoxImage.Information => "QuaneniaSharedImageSourceInformation",
                    MessageBoxImage.Question => "QuaneniaSharedImageSourceQuestion",
                    MessageBoxImage.Warning => "QuaneniaSharedImageSourceWarning",
                    _ => null,
                };
                // If there is no image provider, or a key is not found, the result is null and
                // HasStatusImage becomes false.
                return (resourceKey != null) ? QuaneniaSoftware.UI.Avalonia.Media.ImageProvider.Default?.GetImageSource(resourceKey) : null;
            }

            return value;
        }

        /// <summary>
        /// Returns the text that represents the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The text that represents the value, or <see langword="null"/>.</returns>
        private static string GetValueAsString(object value)
        {
            if (value is string text)
                return text;

            if (value is AccessText accessText)
                return RemoveAccessKeys(accessText.Text);

            if (value is Button button)
            {
                // The order is explicit clipboard text, then the button's own content, then the
                // standard label for its result without its access key marker.
                return GetButtonClipboardText(button)
                    ?? GetValueAsString(button.Content)
                    ?? RemoveAccessKeys(UserPromptExtensions.ToUIButtonText(GetButtonResult(button)));
            }

            if (value is TextBlock textBlock)
                return textBlock.Text;

            // Any other object, for example a control, falls back to ToString. null returns null,
            // so the clipboard coercions leave the text unset.
            return value?.ToString();
        }

        /// <summary>
        /// Removes the access key markers from the specified text.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>The text without access key markers.</returns>
        internal static string RemoveAccessKeys(string text)
        {
            // "__" stands for a literal underscore, so it is protected first. For example,
            // "Save__As_File" becomes "Save_AsFile".
            return text?.Replace("__", "<<ESCAPED>>").Replace("_", string.Empty).Replace("<<ESCAPED>>", "_");
        }

        /// <summary>
        /// Returns whether the specified value is considered to be set.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="allowEmptyString">Whether an empty string is considered to be set.</param>
        /// <returns><see langword="true"/> if the value is set; otherwise, <see langword="false"/>.</returns>
        private static bool HasValue(object value, bool allowEmptyString = false)
        {
            if ((value is string text) && !allowEmptyString)
                return !string.IsNullOrEmpty(text);

            return value != null;
        }

        #endregion
    }
}
