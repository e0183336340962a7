// Stands in for Tabalonia's theme: include <TabaloniaTheme/> in Application.Styles.
using Avalonia.Markup.Xaml;
using Avalonia.Styling;

namespace Tabalonia.Themes;

public class TabaloniaTheme : Styles
{
    public TabaloniaTheme() => AvaloniaXamlLoader.Load(this);
}
