/*
 * Avalonia user control whose constructor only loads its layout from the paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml.Templates;


namespace VELMENIX.WebView2.Views
{
    public partial class PluginView : UserControl
    {
        public PluginView()
        {
            InitializeComponent();
  
        }
    }
}
