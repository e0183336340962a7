/*
 * SR.GetString returns the custom string set for a name, or the resource string when none is set,
 * and formats any arguments into it. The shared table returns its resource strings. SRExtension in
 * the test view picks up a custom string each time the view is loaded.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using QuaneniaSoftware.Properties.Fundamentals;
using Xunit;
using SharedSR = QuaneniaSoftware.Properties.Shared.SR;
using SharedSRName = QuaneniaSoftware.Properties.Shared.SRName;

namespace QuaneniaSoftware.UI.Avalonia.Tests;

/// <summary>
/// The embedded strings, the custom strings that override them, and SRExtension in XAML.
/// </summary>
public class StringTests
{
    [AvaloniaFact]
    public void FundamentalsStringsComeFromTheResourcesUntilACustomStringOverridesThem()
    {
        Assert.Equal("Details:", SR.GetString(SRName.UIExceptionPromptDetailsLabelText));
        Assert.Equal("Hide details", SR.GetString(SRName.UIExceptionPromptToggleDetailsExpandedText));
        // Custom strings are static state shared by all tests, so the finally block removes the
        // override even when an assert fails.
        try {
            SR.SetCustomString(SRName.UIExceptionPromptDetailsLabelText, "More ({0}):");
            Assert.True(SR.ContainsCustomString(SRName.UIExceptionPromptDetailsLabelText));
            // The custom string is a format: {0} takes the argument 2, giving "More (2):".
            Assert.Equal("More (2):", SR.GetString(SRName.UIExceptionPromptDetailsLabelText, 2));
            // Overriding one name leaves the other names on their resource strings.
            Assert.Equal("Hide details", SR.GetString(SRName.UIExceptionPromptToggleDetailsExpandedText));

            SR.RemoveCustomString(SRName.UIExceptionPromptDetailsLabelText);
            Assert.False(SR.ContainsCustomString(SRName.UIExceptionPromptDetailsLabelText));
            Assert.Equal("Details:", SR.GetString(SRName.UIExceptionPromptDetailsLabelText));
        } finally {
            // On the normal path this removes a name that is already gone, so the test also
            // requires that call not to throw.
            SR.RemoveCustomString(SRName.UIExceptionPromptDetailsLabelText);
        }
    }

    [AvaloniaFact]
    public void SharedStringsComeFromTheirResources()
    {
        Assert.Equal("Warning", SharedSR.GetString(SharedSRName.Warning));
        Assert.Equal("Confirmation", SharedSR.GetString(SharedSRName.Confirmation));
    }

    [AvaloniaFact]
    public void SRExtensionInXamlShowsTheCustomStringElseTheResourceString()
    {
        // The view is loaded anew for each check, so each result is the string SRExtension gives
        // at load time.
        static string Load() => ((UserControl)AvaloniaXamlLoader.Load(new Uri("avares://QuaneniaSoftware.UI.Avalonia.Tests/ThemeTestView.axaml")))
            .GetLogicalDescendants().OfType<TextBlock>().Single(t => t.Name == "text").Text!;

        Assert.Equal("Copy", Load());
        try {
            SR.SetCustomString(SRName.UIExceptionPromptCopyButtonText, "复制");
            Assert.Equal("复制", Load());
        } finally {
            SR.RemoveCustomString(SRName.UIExceptionPromptCopyButtonText);
        }
        // After the override is removed, a fresh load shows the resource string again.
        Assert.Equal("Copy", Load());
    }
}
