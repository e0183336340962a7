/*
 * Registers TestApp as the application for headless xUnit runs, with the Fluent theme added so
 * controls get default templates.
 */
using Avalonia;
using Avalonia.Headless;
using Avalonia.Themes.Fluent;

[assembly: AvaloniaTestApplication(typeof(QuaneniaSoftware.UI.Avalonia.Tests.TestApp))]

namespace QuaneniaSoftware.UI.Avalonia.Tests;

public class TestApp : Application
{
    public override void Initialize() => Styles.Add(new FluentTheme());

    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<TestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}
