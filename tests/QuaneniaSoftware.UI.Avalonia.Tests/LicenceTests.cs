/*
 * Checks that constructing each licensed control throws LicenseException. A prompt can be
 * configured with content and an OK button without throwing, but awaiting its Show throws the same
 * exception.
 */
using System.ComponentModel;
using Avalonia.Headless.XUnit;
using QuaneniaSoftware.UI.Avalonia.Controls;
using Xunit;

namespace QuaneniaSoftware.UI.Avalonia.Tests;

public class LicenceTests
{
    [AvaloniaFact]
    public void LicensedControlsRefuseConstruction()
    {
        Assert.Throws<LicenseException>(() => new Badge());
        Assert.Throws<LicenseException>(() => new InfoBar());
        Assert.Throws<LicenseException>(() => new SettingsCard());
    }

    [AvaloniaFact]
    public async Task ShowingAPromptEndsInTheLicenceRefusal()
    {
        var builder = UserPromptBuilder.Configure().WithContent("x").WithStandardButtons(MessageBoxButtons.OK);
        await Assert.ThrowsAsync<LicenseException>(() => builder.Show());
    }
}
