// Stands in for Tabalonia's TabsControl: a TabControl whose header row (PART_TopPanel) holds the tabs,
// an add button and a thumb that moves the window; each tab has a close button.
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;

namespace Tabalonia.Controls;

public class TabsControl : TabControl
{
    public static readonly StyledProperty<bool> ShowDefaultAddButtonProperty =
        AvaloniaProperty.Register<TabsControl, bool>(nameof(ShowDefaultAddButton));
    public static readonly StyledProperty<bool> ShowDefaultCloseButtonProperty =
        AvaloniaProperty.Register<TabsControl, bool>(nameof(ShowDefaultCloseButton));
    public static readonly StyledProperty<ICommand?> AddItemCommandProperty =
        AvaloniaProperty.Register<TabsControl, ICommand?>(nameof(AddItemCommand));
    public static readonly StyledProperty<ICommand?> CloseItemCommandProperty =
        AvaloniaProperty.Register<TabsControl, ICommand?>(nameof(CloseItemCommand));
    public static readonly StyledProperty<int> FixedHeaderCountProperty =
        AvaloniaProperty.Register<TabsControl, int>(nameof(FixedHeaderCount));
    public static readonly StyledProperty<double> RightThumbWidthProperty =
        AvaloniaProperty.Register<TabsControl, double>(nameof(RightThumbWidth));
    public static readonly StyledProperty<bool> EnableThumbDragProperty =
        AvaloniaProperty.Register<TabsControl, bool>(nameof(EnableThumbDrag));

    public bool ShowDefaultAddButton { get => GetValue(ShowDefaultAddButtonProperty); set => SetValue(ShowDefaultAddButtonProperty, value); }
    public bool ShowDefaultCloseButton { get => GetValue(ShowDefaultCloseButtonProperty); set => SetValue(ShowDefaultCloseButtonProperty, value); }
    public ICommand? AddItemCommand { get => GetValue(AddItemCommandProperty); set => SetValue(AddItemCommandProperty, value); }
    /// <summary>Executed by a tab's close button with that <see cref="DragTabItem"/> as parameter.</summary>
    public ICommand? CloseItemCommand { get => GetValue(CloseItemCommandProperty); set => SetValue(CloseItemCommandProperty, value); }
    /// <summary>The first this many tabs are fixed: they show no close button.</summary>
    public int FixedHeaderCount { get => GetValue(FixedHeaderCountProperty); set => SetValue(FixedHeaderCountProperty, value); }
    public double RightThumbWidth { get => GetValue(RightThumbWidthProperty); set => SetValue(RightThumbWidthProperty, value); }
    /// <summary>When true, pressing the thumb right of the tabs drags the window.</summary>
    public bool EnableThumbDrag { get => GetValue(EnableThumbDragProperty); set => SetValue(EnableThumbDragProperty, value); }

    protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey) => new DragTabItem();

    protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey) =>
        NeedsContainer<DragTabItem>(item, out recycleKey);

    protected override void PrepareContainerForItemOverride(Control container, object? item, int index)
    {
        base.PrepareContainerForItemOverride(container, item, index);
        ((DragTabItem)container).SetFixed(index < FixedHeaderCount);
    }

    protected override void ContainerIndexChangedOverride(Control container, int oldIndex, int newIndex)
    {
        base.ContainerIndexChangedOverride(container, oldIndex, newIndex);
        ((DragTabItem)container).SetFixed(newIndex < FixedHeaderCount);
    }

    protected override void OnApplyTemplate(Avalonia.Controls.Primitives.TemplateAppliedEventArgs e)
    {
        base.OnApplyTemplate(e);
        e.NameScope.Find<Control>("PART_RightThumb")!.PointerPressed += (_, args) =>
        {
            if (EnableThumbDrag && TopLevel.GetTopLevel(this) is Window window)
                window.BeginMoveDrag(args);
        };
    }
}
