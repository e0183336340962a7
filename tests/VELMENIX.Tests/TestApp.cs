/*
 * Boots a headless Avalonia app for the tests, with the Fluent and DialogHost styles. It also
 * registers the icon converter, so views that look it up by key can be built without the real app.
 */
using Avalonia;
using Avalonia.Headless;
using Avalonia.Themes.Fluent;
using DialogHostAvalonia;
using VELMENIX.Common;

[assembly: AvaloniaTestApplication(typeof(VELMENIX.Tests.TestApp))]
// The tests share AppState, AppSetting.ConfigPath and XrayController, which are static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VELMENIX.Tests;

public class TestApp : Application
{
    public override void Initialize()
    {
        Styles.Add(new FluentTheme());
        Styles.Add(new DialogHostStyles());
        Resources["IconConverter"] = new IconConverter();
    }

    /// <summary>
    /// Headless platform, so windows can be shown and laid out without a display.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<TestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}
