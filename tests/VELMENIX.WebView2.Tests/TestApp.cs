/*
 * Builds the headless test app with the same style set the program's App uses, so templated
 * controls like the tabs and icons render as they do at run time.
 */
using Avalonia;
using Avalonia.Headless;
using Avalonia.Themes.Fluent;
using Material.Icons.Avalonia;
using QuaneniaSoftware.UI.Avalonia.Themes;
using Tabalonia.Themes;

[assembly: AvaloniaTestApplication(typeof(VELMENIX.WebView2.Tests.TestApp))]

namespace VELMENIX.WebView2.Tests;

// The styles the program's App has at run time.
public class TestApp : Application
{
    public override void Initialize()
    {
        Styles.Add(new FluentTheme());
        Styles.Add(new MaterialIconStyles(null));
        Styles.Add(new ModernTheme());
        Styles.Add(new TabaloniaTheme());
    }

    /// <summary>
    /// Headless platform, so windows can be shown and laid out without a display.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<TestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}
