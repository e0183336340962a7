/*
 * Puts controls in a headless window whose styles hold a ModernTheme, then checks the brushes and
 * templates they end up with. Show adds the theme, sets the content, shows the window and runs the
 * queued dispatcher work. ColorOf fails the test unless a brush is a solid colour.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Shapes;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Themes;
using QuaneniaSoftware.UI.Avalonia.Themes.Generation;
using Xunit;

namespace QuaneniaSoftware.UI.Avalonia.Tests;

/// <summary>
/// ModernTheme in a window's styles: its resources, the themed Button classes, Card and RingSpinner.
/// </summary>
public class ThemeTests
{
    private static Window Show(Control content, ModernTheme theme)
    {
        // The theme comes before the content, as in an application's styles: a control looks up
        // its control theme once, when it joins the tree.
        var window = new Window { Width = 400, Height = 300, Styles = { theme } };
        window.Content = content;
        window.Show();
        // RunJobs runs the queued dispatcher work, so styles, templates and layout are in place
        // before the caller reads them.
        Dispatcher.UIThread.RunJobs();
        return window;
    }

    /// <summary>
    /// A null brush or a non-solid brush fails the assertion instead of giving a colour.
    /// </summary>
    private static Color ColorOf(IBrush? brush) => Assert.IsAssignableFrom<ISolidColorBrush>(brush).Color;

    [AvaloniaFact]
    public void ThemeResourceKeysInXamlResolveUnderModernThemeInEachVariant()
    {
        // The view uses the theme's resource keys in XAML; the first expected colours are those of
        // the light variant.
        var view = (UserControl)AvaloniaXamlLoader.Load(new Uri("avares://QuaneniaSoftware.UI.Avalonia.Tests/ThemeTestView.axaml"));
        var window = Show(view, new ModernTheme());
        var box = view.GetLogicalDescendants().OfType<TextBox>().Single();
        var border = view.GetLogicalDescendants().OfType<Border>().Single(b => b.Name == "border");

        Assert.Equal(Color.Parse("#ADADAD"), ColorOf(box.Background));
        Assert.Equal(Color.Parse("#E6E6E6"), ColorOf(border.Background));

        // Switching the requested variant makes the same keys resolve to the dark values; RunJobs
        // lets that happen before the asserts.
        window.RequestedThemeVariant = ThemeVariant.Dark;
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(Color.Parse("#575757"), ColorOf(box.Background));
        Assert.Equal(Color.Parse("#333333"), ColorOf(border.Background));
        window.Close();
    }

    [AvaloniaFact]
    public void SolidButtonClassesFillWithTheAccentOrSuccessColourAndKeepWhiteTextOnHover()
    {
        var accent = new Button { Content = "Login", Classes = { "theme-solid", "accent" } };
        var success = new Button { Content = "Register", Classes = { "theme-solid", "success" } };
        var plain = new Button { Content = "Plain" };
        var window = Show(new StackPanel { Children = { accent, success, plain } }, new ModernTheme());

        Assert.Equal(Color.Parse("#0F6CBD"), ColorOf(accent.Background));
        Assert.Equal(Colors.White, ColorOf(accent.Foreground));
        Assert.Equal(Color.Parse("#107C10"), ColorOf(success.Background));
        Assert.Equal(Colors.White, ColorOf(success.Foreground));
        // A button without the theme classes has a background other than the accent fill; the
        // null-conditional lets a null or non-solid background pass.
        Assert.NotEqual(Color.Parse("#0F6CBD"), (plain.Background as ISolidColorBrush)?.Color);

        // The button's centre is translated into window coordinates, so the headless pointer lands
        // on the button.
        var center = accent.TranslatePoint(new Point(accent.Bounds.Width / 2, accent.Bounds.Height / 2), window)!.Value;
        window.MouseMove(center);
        Dispatcher.UIThread.RunJobs();
        var presenter = accent.GetVisualDescendants().OfType<ContentPresenter>().First(p => p.Name == "PART_ContentPresenter");
        Assert.True(accent.IsPointerOver);
        // The hover colour is read from the template's PART_ContentPresenter, where the
        // pointer-over style sets it, and the text stays white.
        Assert.Equal(Color.Parse("#115EA3"), ColorOf(presenter.Background));
        Assert.Equal(Colors.White, ColorOf(presenter.Foreground));
        window.Close();
    }

    [AvaloniaFact]
    public void ModernThemeRegistersTheControlThemesThatItsDefinitionPicks()
    {
        var theme = new ModernTheme();
        // Looks up the resource keyed by the control type, the way a default control theme is
        // found; it returns the string "none" when nothing is found, so Assert.Same fails plainly.
        object Registered(Type type) => theme.TryGetResource(type, null, out var value) ? value! : "none";

        // With the default definition, Badge, Card and SegmentedBar take the Subtle, Primary and
        // Rectangle themes; SettingsCard has a single theme.
        Assert.Same(theme.Resources[ControlThemeKind.BadgeSubtle], Registered(typeof(Badge)));
        Assert.Same(theme.Resources[ControlThemeKind.CardPrimary], Registered(typeof(Card)));
        Assert.Same(theme.Resources[ControlThemeKind.SegmentedBarRectangle], Registered(typeof(SegmentedBar)));
        Assert.Same(theme.Resources[ControlThemeKind.SettingsCard], Registered(typeof(SettingsCard)));

        // Setting Definition on the same theme object moves the type-keyed entries to the kinds it
        // names.
        theme.Definition = new ThemeDefinition {
            BadgeAppearanceKind = BadgeAppearanceKind.Solid,
            CardAppearanceKind = CardAppearanceKind.Subtle,
            SegmentedBarAppearanceKind = SegmentedBarAppearanceKind.SquareSmall,
        };
        Assert.Same(theme.Resources[ControlThemeKind.BadgeSolid], Registered(typeof(Badge)));
        Assert.Same(theme.Resources[ControlThemeKind.CardSubtle], Registered(typeof(Card)));
        Assert.Same(theme.Resources[ControlThemeKind.SegmentedBarSquareSmall], Registered(typeof(SegmentedBar)));
        // Every ControlThemeKind stays registered as a ControlTheme, whichever kinds the
        // definition picks.
        Assert.All(Enum.GetValues<ControlThemeKind>(), kind => Assert.IsType<ControlTheme>(theme.Resources[kind]));
    }

    [AvaloniaFact]
    public void CardTakesTheControlThemeThatTheDefinitionPicksAndShowsItsContent()
    {
        // Definition is set before Show, so the card joins the tree with the Soft theme already
        // registered.
        var theme = new ModernTheme { Definition = new ThemeDefinition { CardAppearanceKind = CardAppearanceKind.Soft } };
        var content = new TextBlock { Text = "card content" };
        var card = new Card { Content = content };
        var window = Show(card, theme);

        Assert.Equal(Color.Parse("#E6E6E6"), ColorOf(card.Background));
        // The Soft card theme draws no border.
        Assert.Equal(new Thickness(0), card.BorderThickness);
        // The card's template is a single ContentPresenter that holds the content directly.
        var presenter = Assert.IsType<ContentPresenter>(Assert.Single(card.GetVisualChildren()));
        Assert.Same(presenter, content.GetVisualParent());
        // A positive width shows the content was measured and arranged, not only attached.
        Assert.True(content.Bounds.Width > 0);
        window.Close();
    }

    [AvaloniaFact]
    public void RingSpinnerDrawsAnAccentRingThatSpinsOnlyWhileIsSpinning()
    {
        var spinner = new RingSpinner { Width = 100, Height = 100, LineThickness = 10, IsSpinning = false, Classes = { "accent" } };
        var window = Show(spinner, new ModernTheme());
        var arc = Assert.Single(spinner.GetVisualDescendants().OfType<Arc>());
        // LineThickness becomes the arc's stroke thickness, the accent class sets its stroke
        // colour, and the arc fills the 100 by 100 spinner.
        Assert.Equal(10, arc.StrokeThickness);
        Assert.Equal(Color.Parse("#0F6CBD"), ColorOf(arc.Stroke));
        Assert.Equal(new Size(100, 100), arc.Bounds.Size);

        // The headless clock ticks unevenly, so the test looks for the running animation itself.
        Assert.False(arc.IsAnimating(Arc.StartAngleProperty));
        // While not spinning, the start angle rests at 0.
        Assert.Equal(0, arc.StartAngle);

        spinner.IsSpinning = true;
        Dispatcher.UIThread.RunJobs();
        // Setting IsSpinning starts an animation on StartAngle; clearing it stops the animation
        // and returns the angle to 0.
        Assert.True(arc.IsAnimating(Arc.StartAngleProperty));

        spinner.IsSpinning = false;
        Dispatcher.UIThread.RunJobs();
        Assert.False(arc.IsAnimating(Arc.StartAngleProperty));
        Assert.Equal(0, arc.StartAngle);
        window.Close();
    }
}
