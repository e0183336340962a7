/*
 * Drives MainBrownerViewModel through tab adding, removing, moving and visibility on the headless
 * UI thread. It then renders MainBrownerView to check that the tabs, the title, the WebView and
 * the plugin views follow the view model. The WebViews are never given an engine, so the tests
 * show that tab handling works without one.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Tabalonia.Controls;
using VELMENIX.WebView2.ViewModels;
using VELMENIX.WebView2.Views;

namespace VELMENIX.WebView2.Tests;

public class MainBrownerTests
{
    /// <summary>
    /// Each AddTab without a URL opens the index page and selects the new tab, so the last tab ends
    /// up selected.
    /// </summary>
    static async Task<MainBrownerViewModel> WithTabs(int count)
    {
        var vm = new MainBrownerViewModel();
        for (var i = 0; i < count; i++) await vm.AddTab();
        return vm;
    }

    [AvaloniaFact]
    public async Task AddTab_OpensAnAbsoluteUrl_ElseTheIndexPage_AndSelectsTheTab()
    {
        var vm = new MainBrownerViewModel { IndexUri = new Uri("https://portal.example/index"), DownCpuMode = false };
        await vm.AddTab("https://portal.example/a?b=1");
        await vm.AddTab("relative/page");
        await vm.AddTab();
        // The absolute URL is opened as given, while the relative string and the missing argument
        // both fall back to IndexUri.
        Assert.Equal(["https://portal.example/a?b=1", "https://portal.example/index", "https://portal.example/index"],
            vm.TabPages.Select(t => t.WebView.Source));
        // Every tab copies the view model's IndexUri and DownCpuMode.
        Assert.All(vm.TabPages, t => Assert.Equal((vm.IndexUri, false), (t.IndexUri, t.WebView.DownCpuMode)));
        Assert.Same(vm.TabPages[2], vm.SelectedTabPage);
    }

    [AvaloniaFact]
    public async Task RemoveTab_SelectsTheNewLastTab_OrTheTabThatSlidesIn()
    {
        var vm = await WithTabs(4);
        var t = vm.TabPages.ToArray();
        // The WebViews never initialized: removal and disposal must not need the engine.
        vm.RemoveTab(new DragTabItem { Content = t[3] });
        // t[3] was selected as the last tab added; removing it selects the new last tab, t[2].
        Assert.Same(t[2], vm.SelectedTabPage);
        vm.SelectedTabPage = t[0];
        // Although t[0] is selected, removing t[1] selects t[2], which slides into index 1.
        vm.RemoveTab(new DragTabItem { Content = t[1] });
        Assert.Equal([t[0], t[2]], vm.TabPages);
        Assert.Same(t[2], vm.SelectedTabPage);
    }

    [AvaloniaFact]
    public async Task FailedInitialization_StillShowsTheTab_WithoutTheEngine()
    {
        // Here the engine's host window can't be made, as where the runtime is missing.
        var vm = await WithTabs(1);
        // Returns without throwing; the tab stays visible and CoreWebView2 stays null.
        await vm.TabPages[0].WebView.InitializeWebView2();
        Assert.True(vm.TabPages[0].IsVisible);
        Assert.Null(vm.TabPages[0].WebView.CoreWebView2);
    }

    [AvaloniaFact]
    public async Task TabMoves_WrapAtBothEnds()
    {
        var vm = await WithTabs(3);
        // Starting on index 2 of 3: Right wraps to 0, Up wraps to 2, Down wraps to 0, Left wraps
        // to 2, then Left again gives 1. Up moves like Left and Down moves like Right.
        foreach (var (move, expected) in new (Action, int)[] { (vm.TabRight, 0), (vm.TabUp, 2), (vm.TabDown, 0), (vm.TabLeft, 2), (vm.TabLeft, 1) })
        {
            move();
            Assert.Same(vm.TabPages[expected], vm.SelectedTabPage);
        }
    }

    [AvaloniaFact]
    public async Task RemoveAllTab_EmptiesTheTabs()
    {
        var vm = await WithTabs(2);
        vm.RemoveAllTabCommand.Execute(null);
        Assert.Empty(vm.TabPages);
    }

    [AvaloniaFact]
    public async Task IsVisible_ReachesEveryTabsWebView()
    {
        var vm = await WithTabs(2);
        // Setting the flag on the view model sets WebViewIsVisible on each tab's WebView.
        vm.IsVisible = true;
        Assert.All(vm.TabPages, t => Assert.True(t.WebView.WebViewIsVisible));
        vm.IsVisible = false;
        Assert.All(vm.TabPages, t => Assert.False(t.WebView.WebViewIsVisible));
    }

    [AvaloniaFact]
    public async Task View_ShowsATabPerPage_WithItsTitleWebViewAndPluginViews()
    {
        var vm = await WithTabs(2);
        vm.TabPages[0].WebView.Title = "A";
        var plugin = new PluginViewModel { Name = "插件0" };
        vm.TabPages[1].PluginViewModels = [plugin];
        var window = new Window { Content = new MainBrownerView { DataContext = vm } };
        window.Show();
        // Runs the queued binding and layout work, so the visual tree exists before it is
        // searched.
        Dispatcher.UIThread.RunJobs();

        var tabs = window.GetVisualDescendants().OfType<DragTabItem>().ToList();
        // One DragTabItem per page, in the same order, with the page as its Content.
        Assert.Equal(vm.TabPages, tabs.Select(t => t.Content));
        Assert.Contains(tabs[0].GetVisualDescendants().OfType<TextBlock>(), b => b.Text == "A");
        // Only the selected tab, the last one added, shows its plugins, with the plugin as the
        // DataContext.
        Assert.Same(plugin, window.GetVisualDescendants().OfType<PluginView>().Single().DataContext);
        Assert.Contains(vm.TabPages[1].WebView, window.GetVisualDescendants());

        vm.SelectedTabPage = vm.TabPages[0];
        Dispatcher.UIThread.RunJobs();
        // Tab 0 has no plugins, so selecting it leaves no PluginView, and its own WebView is shown
        // instead.
        Assert.Empty(window.GetVisualDescendants().OfType<PluginView>());
        Assert.Contains(vm.TabPages[0].WebView, window.GetVisualDescendants());
    }
}
