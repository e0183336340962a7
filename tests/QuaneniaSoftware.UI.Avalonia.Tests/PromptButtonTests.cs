/*
 * Checks how UserPromptButtonBuilder turns a MessageBoxResult into a button. The button gets an
 * access-key caption and a class named after the result, and the result and its clipboard text are
 * attached to the button.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless.XUnit;
using QuaneniaSoftware.UI.Avalonia.Controls;
using Xunit;

namespace QuaneniaSoftware.UI.Avalonia.Tests;

public class PromptButtonTests
{
    [AvaloniaFact]
    public void StandardButtonsGetTheirResultCaptionClassAndClipboardText()
    {
        // ToResults keeps the order Yes, No, Cancel.
        var results = MessageBoxButtons.YesNoCancel.ToResults().ToList();
        Assert.Equal(new[] { MessageBoxResult.Yes, MessageBoxResult.No, MessageBoxResult.Cancel }, results);

        var buttons = results
            .Select(r => UserPromptButtonBuilder.Configure().WithResult(r).Build(UserPromptBuilder.Configure()))
            .ToList();

        // Standard captions put the access-key underscore before the first letter.
        Assert.Equal(new[] { "_Yes", "_No", "_Cancel" }, buttons.Select(b => Assert.IsType<AccessText>(b.Content).Text));
        Assert.Contains("buttonresult-no", buttons[1].Classes);
        Assert.Equal("Cancel", UserPromptControl.GetButtonClipboardText(buttons[2]));
        Assert.Equal(MessageBoxResult.Yes, UserPromptControl.GetButtonResult(buttons[0]));
    }

    [AvaloniaFact]
    public void CustomContentKeepsItsOwnClipboardText()
    {
        var button = UserPromptButtonBuilder.Configure().WithResult(MessageBoxResult.OK).WithContent("Save __as _file")
            .Build(UserPromptBuilder.Configure());

        Assert.Equal("Save __as _file", Assert.IsType<AccessText>(button.Content).Text);
        // Clipboard text drops a single underscore, which marks an access key, and turns a doubled
        // one into a single one: "Save __as _file" becomes "Save _as file".
        Assert.Equal("Save _as file", UserPromptControl.GetButtonClipboardText(button));
    }
}
