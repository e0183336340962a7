/*
 * Lays out the primitive panels in a shown headless window and checks where they place their
 * children. AvatarGroupPanel is used as an items panel that overlaps its items and follows changes
 * to the items source. InfoBarPanel is checked for its header row.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Headless.XUnit;
using Avalonia.Layout;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using Xunit;

namespace QuaneniaSoftware.UI.Avalonia.Tests;

public class PanelLayoutTests
{
    /// <summary>
    /// UpdateLayout after Show forces a full measure and arrange, so Bounds are final when the
    /// asserts read them.
    /// </summary>
    private static Window Show(Control content)
    {
        var window = new Window { Width = 400, Height = 200, Content = content };
        window.Show();
        window.UpdateLayout();
        return window;
    }

    [AvaloniaFact]
    public void AvatarGroupPanelRealizesEveryItemAndOverlapsThem()
    {
        // Default item length 40 and overlap 0.2: each item after the first moves back by 8.
        var items = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(() => new AvatarGroupPanel()),
            ItemsSource = new[] { "a", "b", "c" },
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        Show(items);

        var panel = Assert.IsType<AvatarGroupPanel>(items.ItemsPanelRoot);
        Assert.Equal(3, panel.Children.Count);
        // Each item is 40 wide, so the second item ends at 72 and the third starts at 72 − 8 = 64.
        Assert.Equal(new[] { 0d, 32, 64 }, panel.Children.Select(c => c.Bounds.X));
        // The width is the last item's start plus its full length: 64 + 40 = 104. Left alignment
        // keeps the panel from stretching to the window's 400.
        Assert.Equal(104, panel.Bounds.Width);
        // The panel's children are the ItemsControl's own containers.
        Assert.Same(panel.Children[1], items.ContainerFromIndex(1));

        // A source with one item must remove the surplus children, not just hide them.
        items.ItemsSource = new[] { "a" };
        items.UpdateLayout();
        Assert.Single(panel.Children);
    }

    [AvaloniaFact]
    public void InfoBarPanelRoundsTheHeaderHeightUpAndCentresTheTitle()
    {
        // Header: the tallest of icon (16) and title (19.4), rounded away from zero to 20, so the
        // title sits 0.3 down and the icon 2 down.
        var icon = new Border { Name = "PART_IconPresenter", Width = 16, Height = 16 };
        // Layout rounding is off on the title and the panel, so the 0.3 offset is not snapped to a
        // whole pixel.
        var title = new Border { Name = "PART_TitleElement", Width = 50, Height = 19.4, UseLayoutRounding = false };
        var panel = new InfoBarPanel { UseLayoutRounding = false, Children = { icon, title } };
        Show(panel);

        Assert.Equal(0.3, title.Bounds.Y, 6);
        Assert.Equal(2, icon.Bounds.Y, 6);
    }
}
