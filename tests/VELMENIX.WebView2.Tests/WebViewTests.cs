/*
 * Tests the WebView2 control's visibility flag, the popup's timed light-dismiss guard and the
 * plugin button's extension popup. The tests run on the headless UI thread without an engine, and
 * each control is built in code.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Newtonsoft.Json.Linq;
using VELMENIX.WebView2.ViewModels;
using VELMENIX.WebView2.Views;

namespace VELMENIX.WebView2.Tests;

public class WebViewTests
{
    [AvaloniaFact]
    public void WebViewIsVisible_ShowsAndHidesTheControl_EvenOutsideDownCpuMode()
    {
        // DownCpuMode decides only whether the engine's controller is hidden too.
        var web = new WebView2 { DownCpuMode = false };
        // The flag drives the control's own IsVisible whatever DownCpuMode is.
        web.WebViewIsVisible = true;
        Assert.True(web.IsVisible);
        web.WebViewIsVisible = false;
        Assert.False(web.IsVisible);
    }

    [AvaloniaFact]
    public async Task Popup_LightDismissIsOffFromAPress_UntilTheReleaseOrOneSecond()
    {
        var popup = new WebViewAwarePopup { IsLightDismissEnabled = true };
        popup.ClickDownPoint = new Point(1, 1);
        // 500 ms after the press, light dismiss is still off; after 1.5 s in all, the one-second
        // timeout has turned it back on.
        await Task.Delay(500);
        Assert.False(popup.IsLightDismissEnabled);
        await Task.Delay(1000);
        Assert.True(popup.IsLightDismissEnabled);

        popup.ClickDownPoint = new Point(2, 2);
        Assert.False(popup.IsLightDismissEnabled);
        // A release turns it back on at once, without waiting for the timeout.
        popup.ClickUpPoint = new Point(2, 2);
        Assert.True(popup.IsLightDismissEnabled);
    }

    [AvaloniaFact]
    public void PluginButton_TogglesThePopupWithTheExtensionsPopupPage()
    {
        var plugin = new PluginViewModel
        {
            ParentView2 = new WebView2 { UserDataFolder = "data" },
            ExtensionPlug = new ExtensionPlug { Id = "extid", BasePath = "ext", Manifest = JObject.Parse("""{"action":{"default_popup":"popup.html"}}""") }
        };
        var window = new Window { Content = new PluginView { DataContext = plugin } };
        window.Show();
        var button = window.GetVisualDescendants().OfType<Button>().Single();
        var popup = window.GetVisualDescendants().OfType<Popup>().Single();

        button.Command!.Execute(null);
        Dispatcher.UIThread.RunJobs();
        Assert.True(popup.IsOpen);
        // The popup holds a Border around a ContentControl whose Content is the WebView.
        var web = Assert.IsType<WebView2>(((ContentControl)((Border)popup.Child!).Child!).Content);
        Assert.Equal(("https://extid/popup.html", "data"), (web.Source, web.UserDataFolder));

        // Running the command again closes the popup, and the plugin still holds the same WebView
        // that was made on opening.
        button.Command.Execute(null);
        Assert.False(popup.IsOpen);
        Assert.Same(web, plugin.WebView);
    }
}
