// Stands in for Tabalonia's DragTabItem: the TabsControl's tab container; its close button passes it
// to TabsControl.CloseItemCommand.
using Avalonia;
using Avalonia.Controls;

namespace Tabalonia.Controls;

public class DragTabItem : TabItem
{
    public static readonly StyledProperty<Thickness> HeaderTemplateMarginProperty =
        AvaloniaProperty.Register<DragTabItem, Thickness>(nameof(HeaderTemplateMargin));

    /// <summary>The margin the header template gives its content (set by the theme).</summary>
    public Thickness HeaderTemplateMargin { get => GetValue(HeaderTemplateMarginProperty); set => SetValue(HeaderTemplateMarginProperty, value); }

    internal void SetFixed(bool isFixed) => PseudoClasses.Set(":fixed", isFixed);
}
