/*
 * Defines a drawing image whose content is loaded from its paired XAML markup when constructed.
 */
namespace QuaneniaSoftware.UI.Avalonia.Images
{
  using System;
  using global::Avalonia.Markup.Xaml;

  public partial class FundamentalsLogo48 : global::Avalonia.Media.DrawingImage
  {

    public FundamentalsLogo48(global::System.IServiceProvider? serviceProvider = null)
    {
      // Passes the optional service provider through to the markup loader.
      AvaloniaXamlLoader.Load(serviceProvider, this);
    }
  }
}
