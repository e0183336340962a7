using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Material.Icons;

namespace VELMENIX.Common;

/// <summary>
/// Turns the first value, a MaterialIconKind, into a window icon: the icon's 24x24 path drawn on a 64x64 bitmap.
/// </summary>
public class IconConverter : IMultiValueConverter
{
    public object Convert(IList<object> values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values.Count == 0 || values[0] is not MaterialIconKind kind)
            return null;
        var bitmap = new RenderTargetBitmap(new PixelSize(64, 64));
        using (var context = bitmap.CreateDrawingContext())
        using (context.PushTransform(Matrix.CreateScale(64 / 24.0, 64 / 24.0)))
            context.DrawGeometry(Brushes.Black, null, Geometry.Parse(MaterialIconDataProvider.GetData(kind)));
        return new WindowIcon(bitmap);
    }
}
