using Avalonia;
using Avalonia.Animation.Easings;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using QuaneniaSoftware.UI.Avalonia.Animation;
using QuaneniaSoftware.UI.Avalonia.Classes;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents a scrollable item control with items as edges of a single bar.
/// </summary>
[PseudoClasses(":horizontal", ":vertical")]
[TemplatePart("PART_ItemsPresenter", typeof(ItemsPresenter))]
[TemplatePart("PART_OverflowPresenter", typeof(ScrollableOverflowPresenter))]
[TemplatePart("PART_SelectionPresenter", typeof(ContentPresenter))]
public class SegmentedBar : SelectingItemsControl, IOrientedElement
{
    /// <summary>
    /// Coalesces item size notifications so that a burst of them queues only one deferred
    /// reposition. The flag is only ever cleared inside that queued callback.
    /// </summary>
    private    bool                      isAnimatingItemSizeChanged;
    /// <summary>
    /// Set only while SelectIndex assigns an in-range index. It makes the resulting
    /// SelectionChanged snap the highlight instead of animating it.
    /// </summary>
    private    bool                      isUpdatingSelectionFromSelectionTap;
    private    ScrollableOverflowPresenter? overflowPresenter;

    /// <summary>
    /// Identifies the <see cref="IsAnimationEnabled"/> styled property.
    /// </summary>
    public static readonly StyledProperty<bool> IsAnimationEnabledProperty = 
        Themes.ThemeProperties.IsAnimationEnabledProperty.AddOwner<SegmentedBar>();

    /// <summary>
    /// Identifies the <see cref="Orientation"/> styled property.
    /// </summary>
    public static readonly StyledProperty<Orientation> OrientationProperty =
        AvaloniaProperty.Register<SegmentedBar, Orientation>(nameof(Orientation));

    /// <summary>
    /// Identifies the <see cref="ScrollButtonTheme"/> styled property.
    /// </summary>
    public static readonly StyledProperty<ControlTheme?> ScrollButtonThemeProperty =
        AvaloniaProperty.Register<SegmentedBar, ControlTheme?>(nameof(ScrollButtonTheme));

    /// <summary>
    /// Identifies the <see cref="SelectionTemplate"/> styled property.
    /// </summary>
    public static readonly StyledProperty<IDataTemplate?> SelectionTemplateProperty =
        AvaloniaProperty.Register<SegmentedBar, IDataTemplate?>(nameof(SelectionTemplate));

    /// <summary>
    /// Identifies the <see cref="Spacing"/> styled property.
    /// </summary>
    public static readonly StyledProperty<double> SpacingProperty =
        AvaloniaProperty.Register<SegmentedBar, double>(nameof(Spacing));

    /// <summary>
    /// Null until a template supplies PART_SelectionPresenter. While null, the highlight is never
    /// moved, shown or hidden.
    /// </summary>
    private    Control?                  selectionPresenter;

    /// <summary>
    /// Initializes static members of the <see cref="SegmentedBar"/> type.
    /// </summary>
    static SegmentedBar()
    {
        // Override base values
        SelectingItemsControl.SelectionModeProperty.OverrideDefaultValue(typeof(SegmentedBar), SelectionMode.AlwaysSelected | SelectionMode.Single);
        KeyboardNavigation.TabNavigationProperty.OverrideDefaultValue(typeof(SegmentedBar), KeyboardNavigationMode.Contained);

        // Add class handlers
        ItemsControl.ItemContainerThemeProperty.Changed.AddClassHandler<SegmentedBar>((x, e) => x.OnContainerThemeChanged(e));
        OrientationProperty.Changed.AddClassHandler<SegmentedBar>((x, e) => x.OnOrientationChanged(e));
    }

    // Fields
    private readonly AnimationRunner moveAnimationRunner = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="SegmentedBar"/> class.
    /// </summary>
    public SegmentedBar()
    {
        // Force validate home-grown licensing
        QuaneniaSoftware.Properties.Fundamentals.AssemblyInfo.Instance.ValidateLicense(this);

        // Every selection change, from any source, repositions the highlight.
        this.SelectionChanged += this.SegmentedBar_SelectionChanged;

        // Sets the pseudo-class for the default orientation. The class handler only runs when
        // Orientation changes, so without this the initial orientation would get no pseudo-class.
        this.UpdatePseudoClasses();
    }

    private void AnimateToSelectedIndex(bool isAnimationEnabled)
    {
        // Does nothing before the template parts and presenter exist. OnLoaded makes the first
        // placement once they do.
        if ((this.Presenter != null) && (this.selectionPresenter != null))
        {
            // Only animate when the item is actually in the logical tree
            if ((this.SelectedItem is { } selectedItem)
                && (this.ContainerFromItem(selectedItem) is SegmentedBarItem selectedItemContainer)
                && this.IsLogicalAncestorOf(selectedItemContainer))
            {
                // Stays at 0,0 if the item has no transform to the presenter, so the highlight
                // then sits at the presenter origin.
                var destinationX = 0d;
                var destinationY = 0d;

                // Determine translate transform required by item
                var translateToSelectedItemTransform = selectedItemContainer.TransformToVisual(this.Presenter);
                if (translateToSelectedItemTransform.HasValue)
                {
                    // Maps the item's own origin into presenter coordinates. An item whose
                    // top-left lies 120 right of the presenter origin gives destinationX 120 and
                    // destinationY 0.
                    var selectedItemTopLeft = translateToSelectedItemTransform.Value.Transform(default);
                    destinationX = selectedItemTopLeft.X;
                    destinationY = selectedItemTopLeft.Y;
                }

                // A previous call may have hidden the highlight with opacity 0 when nothing valid
                // was selected.
                this.selectionPresenter.Opacity = 1;

                // M31 and M32 are the translation parts of the current transform. Starting from
                // them lets a new run continue from where the highlight currently is instead of
                // jumping. With no transform, it starts from 0.
                var initialTransform = this.selectionPresenter.RenderTransform;

                // Fire-and-forget. With animation disabled, the same run uses the instant duration
                // and no easing, so it snaps to the target.
                _ = this.moveAnimationRunner.RunAsync(
                    this.selectionPresenter,
                    new Setter[] {
                        new(TranslateTransform.XProperty, initialTransform?.Value.M31 ?? 0),
                        new(TranslateTransform.YProperty, initialTransform?.Value.M32 ?? 0),
                        new(Layoutable.HeightProperty, this.selectionPresenter.Height),
                        new(Layoutable.WidthProperty, this.selectionPresenter.Width),
                    },
                    new Setter[] {
                        new(TranslateTransform.XProperty, destinationX),
                        new(TranslateTransform.YProperty, destinationY),
                        new(Layoutable.HeightProperty, selectedItemContainer.Bounds.Height),
                        new(Layoutable.WidthProperty, selectedItemContainer.Bounds.Width),
                    },
                    isAnimationEnabled ? AnimationSettings.Instance.StandardMoveDuration : AnimationSettings.Instance.InstantDuration,
                    isAnimationEnabled ? AnimationSettings.Instance.StandardMoveEasing : null);

                // Skips the hiding below.
                return;
            }

            // Reached when there is no selection, no realized SegmentedBarItem for it, or the
            // container is not a logical descendant.
            this.selectionPresenter.Opacity = 0;
        }
    }
        
    internal void NotifySegmentedBarItemSizeChanged()
    {
        // If already animating, return
        if (this.isAnimatingItemSizeChanged)
            return;

        // Start handling animation on UI thread since this property may be getting changed on a thread other than UI thread
        this.isAnimatingItemSizeChanged = true;
        // Deferred so the new item size is laid out before it is measured. The flag is cleared
        // first, so a notification that arrives during this pass queues another one.
        _ = Dispatcher.UIThread.InvokeAsync(() => {
            this.isAnimatingItemSizeChanged = false;

            // We need to wait until the new size is laid out
            this.AnimateToSelectedIndex(this.IsAnimationEnabled);
        });
    }
    
    private void SegmentedBar_SelectionChanged(object? _, SelectionChangedEventArgs e)
    {
        // Selection set through SelectIndex snaps. All other changes animate only when
        // IsAnimationEnabled is true.
        this.AnimateToSelectedIndex(!this.isUpdatingSelectionFromSelectionTap && this.IsAnimationEnabled);
    }
    
    private void OnContainerThemeChanged(AvaloniaPropertyChangedEventArgs e)
    {
        // Force a new estimation for the container size, which might change for the new theme
        _ = Dispatcher.UIThread.InvokeAsync(() => {
            // We need to wait until the new size is laid out
            this.AnimateToSelectedIndex(false);
        });
    }
        
    private void OnOrientationChanged(AvaloniaPropertyChangedEventArgs e)
    {
        // Update the orientation pseudo-classes
        this.UpdatePseudoClasses();

        // Force the selection to move
        _ = Dispatcher.UIThread.InvokeAsync(() => {
            // The selected item may itself be a control. Otherwise its container is looked up.
            if (this.SelectedItem is not Control selectedItemContainer)
                selectedItemContainer = (this.SelectedItem is { } selectedItem) ? this.ContainerFromItem(selectedItem) : null;

            // Keeps the selected item visible in the overflow area after the layout axis flips.
            if (selectedItemContainer != null)
                selectedItemContainer.BringIntoView();

            // Snapped rather than animated, because positions move to the other axis.
            this.AnimateToSelectedIndex(false);
        });
    }

    /// <summary>
    /// Occurs when a change is made to the <see cref="ScrollableOverflowPresenter.ScrollOffset"/> property value of the <see cref="overflowPresenter"/> field.
    /// </summary>
    private void OverflowPresenter_ScrollOffsetChanged(object? _, RoutedEventArgs e)
    {
        // Snaps so the highlight follows the items while scrolling, without trailing behind them.
        this.AnimateToSelectedIndex(false);
    }

    private ScrollableOverflowPresenter? OverflowPresenter
    {
        get => this.overflowPresenter;
        set
        {
            // Moves the subscription to the new presenter so a replaced template's presenter no
            // longer triggers repositioning.
            if (this.overflowPresenter != value)
            {
                if (this.overflowPresenter is not null)
                    this.overflowPresenter.ScrollOffsetChanged -= this.OverflowPresenter_ScrollOffsetChanged;

                this.overflowPresenter = value;

                if (this.overflowPresenter is not null)
                    this.overflowPresenter.ScrollOffsetChanged += this.OverflowPresenter_ScrollOffsetChanged;
            }
        }
    }
        
    private void SelectIndex(int index)
    {
        if (this.SelectedIndex != index)
        {
            // Out-of-range values, such as -1 or a cached index past a shrunk list, go to the base
            // setter without the flag. The base class decides what selection results.
            if ((0 <= index) && (index < this.ItemCount))
            {
                try
                {
                    // The finally block clears the flag even if the setter throws. Otherwise later
                    // selections would never animate.
                    this.isUpdatingSelectionFromSelectionTap = true;
                    this.SelectedIndex = index;
                }
                finally
                {
                    this.isUpdatingSelectionFromSelectionTap = false;
                }
            }
            else
                this.SelectedIndex = index;
        }
    }

    private Control? SelectionPresenter
    {
        get => this.selectionPresenter;
        set => this.selectionPresenter = value;
    }

    private void UpdatePseudoClasses()
    {
        this.PseudoClasses.Set(":horizontal", this.Orientation == Orientation.Horizontal);
        this.PseudoClasses.Set(":vertical", this.Orientation == Orientation.Vertical);
    }

    internal bool UpdateSelectionFromPointerEvent(Control source, PointerEventArgs e)
        => this.UpdateSelectionFromEventSource(
            source,
            true,
            false, 
            false, 
            e.GetCurrentPoint(source).Properties.IsRightButtonPressed, 
            false);

    /// <inheritdoc />
    protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey) => new SegmentedBarItem();

    /// <summary>
    /// Gets or sets a value indicating if animation is enabled.
    /// </summary>
    public bool IsAnimationEnabled
    {
        get => this.GetValue(IsAnimationEnabledProperty);
        set => this.SetValue(IsAnimationEnabledProperty, value);
    } 
        
    /// <inheritdoc />
    protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey)
        => NeedsContainer<SegmentedBarItem>(item, out recycleKey);

    /// <inheritdoc />
    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        base.OnApplyTemplate(e);

        this.OverflowPresenter = e.NameScope.Find<ScrollableOverflowPresenter>("PART_OverflowPresenter");
        this.SelectionPresenter = e.NameScope.Find<Control>("PART_SelectionPresenter");
    }

    /// <inheritdoc />
    protected override AutomationPeer OnCreateAutomationPeer() => new SegmentedBarAutomationPeer(this);

    /// <inheritdoc />
    protected override void OnKeyDown(KeyEventArgs e)
    {
        // PlatformSettings may be null. In that case no modifier is treated as the command
        // modifier.
        var hotkeyConfiguration = global::Avalonia.Application.Current.PlatformSettings?.HotkeyConfiguration;

        // If command modifier not pressed, check for movement key
        if (!(hotkeyConfiguration != null && e.KeyModifiers.HasFlag(hotkeyConfiguration.CommandModifiers))
            && e.Key.ToNavigationDirection() is { } direction
            && direction.IsDirectional())
        {
            // Directional keys move the selection and wrap according to WrapSelection. The OR
            // keeps Handled set if something earlier already handled the key.
            e.Handled |= this.MoveSelection(direction, this.WrapSelection, false);
        }

        // Otherwise update selection manually since moving focus isn't updating selection
        else if (e.Key == Key.Enter || e.Key == Key.Space)
            _ = this.UpdateSelectionFromEventSource(e.Source, true, false, false, false, false);

        // Runs after the selection logic, so base handling sees Handled already set when the
        // selection moved.
        base.OnKeyDown(e);
    }

    /// <inheritdoc />
    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        // The first placement is instant.
        this.AnimateToSelectedIndex(false);
    }

    /// <inheritdoc />
    protected override void OnTemplateChanged(AvaloniaPropertyChangedEventArgs e)
    {
        // Cache the selected index since some controls grab the selected item on template changed and invalidate
        var selectedIndex = this.SelectedIndex;

        base.OnTemplateChanged(e);
        // The index is restored after the new template is applied. Going through SelectIndex makes
        // a valid restored index snap, and an unchanged index does nothing.
        _ = Dispatcher.UIThread.InvokeAsync(() => this.SelectIndex(selectedIndex));
    }

    /// <summary>
    /// Gets or sets the orientation of the <see cref="SegmentedBar"/>.
    /// </summary>
    public Orientation Orientation
    {
        get => this.GetValue(OrientationProperty);
        set => this.SetValue(OrientationProperty, value);
    }
        
    /// <summary>
    /// Gets or sets the <see cref="ControlTheme"/> to use for the scroll buttons.
    /// </summary>
    public ControlTheme? ScrollButtonTheme
    {
        get => this.GetValue(ScrollButtonThemeProperty);
        set => this.SetValue(ScrollButtonThemeProperty, value);
    }

    /// <summary>
    /// Gets or sets the <see cref="IDataTemplate"/> that is used to create the visual appearance of the selected item container.
    /// </summary>
    public IDataTemplate? SelectionTemplate
    {
        get => this.GetValue(SelectionTemplateProperty);
        set => this.SetValue(SelectionTemplateProperty, value);
    }

    /// <summary>
    /// Gets or sets the spacing between each item.
    /// </summary>
    /// <value>
    /// The default value is 0.
    /// </value>
    public double Spacing
    {
        get => this.GetValue(SpacingProperty);
        set => this.SetValue(SpacingProperty, value);
    }

    /// <inheritdoc />
    public override string ToString() => this.GetType().FullName ?? string.Empty;
}
