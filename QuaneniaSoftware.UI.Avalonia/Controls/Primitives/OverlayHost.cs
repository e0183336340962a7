using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Represents a host that shows content in a window's overlay layer, optionally with a shadow.
/// </summary>
public class OverlayHost : ContentControl {

	/// <summary>
	/// Identifies the Elevation property.
	/// </summary>
	public static readonly StyledProperty<int> ElevationProperty = AvaloniaProperty.Register<OverlayHost, int>(nameof(Elevation), 16);

	/// <summary>
	/// Identifies the IsShadowEnabled property.
	/// </summary>
	public static readonly StyledProperty<bool> IsShadowEnabledProperty = AvaloniaProperty.Register<OverlayHost, bool>(nameof(IsShadowEnabled), true);

	/// <summary>
	/// Identifies the ShadowColor property.
	/// </summary>
	public static readonly StyledProperty<Color> ShadowColorProperty = AvaloniaProperty.Register<OverlayHost, Color>(nameof(ShadowColor), Colors.Black);

	/// <summary>
	/// Identifies the ShadowOpacity property.
	/// </summary>
	public static readonly StyledProperty<double> ShadowOpacityProperty = AvaloniaProperty.Register<OverlayHost, double>(nameof(ShadowOpacity), 0.25);

	/// <summary>
	/// Gets or sets the elevation, the blur of the shadow.
	/// </summary>
	public int Elevation {
		get => GetValue(ElevationProperty);
		set => SetValue(ElevationProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the shadow shows.
	/// </summary>
	public bool IsShadowEnabled {
		get => GetValue(IsShadowEnabledProperty);
		set => SetValue(IsShadowEnabledProperty, value);
	}

	/// <summary>
	/// Gets or sets the colour of the shadow.
	/// </summary>
	public Color ShadowColor {
		get => GetValue(ShadowColorProperty);
		set => SetValue(ShadowColorProperty, value);
	}

	/// <summary>
	/// Gets or sets the opacity of the shadow.
	/// </summary>
	public double ShadowOpacity {
		get => GetValue(ShadowOpacityProperty);
		set => SetValue(ShadowOpacityProperty, value);
	}
}
