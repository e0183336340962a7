using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.Threading;
using QuaneniaSoftware.UI.Avalonia.Images;
using QuaneniaSoftware.UI.Avalonia.Media;
using Xunit;

namespace QuaneniaSoftware.UI.Avalonia.Tests;

public class LogoTests
{
    [AvaloniaFact]
    public void FundamentalsLogo48LoadsItsDrawingAndShowsInAnImage()
    {
        var logo = new FundamentalsLogo48();

        var drawing = Assert.IsType<DrawingGroup>(logo.Drawing);
        Assert.Equal(7, drawing.Children.Count);
        // Avalonia sizes a DrawingGroup by its children, not its 48x48 clip: the strokes of the
        // "M48,48z M0,0z" figures add 2 pixels each side.
        Assert.Equal(new Rect(-2, -2, 52, 52), drawing.GetBounds());
        Assert.False(ImageProvider.GetCanAdapt(logo));

        var image = new Image { Source = logo, Stretch = Stretch.None };
        var window = new Window { Content = image };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        AvaloniaHeadlessPlatform.ForceRenderTimerTick();
        Assert.Equal(logo.Size, image.Bounds.Size);
        window.Close();
    }
}
