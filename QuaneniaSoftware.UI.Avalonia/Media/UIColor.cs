using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Media;

/// <summary>
/// Represents a colour that can be made in the OKLCH space and adjusted in HSL lightness.
/// </summary>
public struct UIColor {

	private Color color;

	private UIColor(Color color) {
		this.color = color;
	}

	/// <summary>
	/// Gets or sets the lightness in the HSL space, from 0 to 1.
	/// </summary>
	public double HslLightness {
		get => color.ToHsl().L;
		set {
			var hsl = color.ToHsl();
			color = HslColor.ToRgb(hsl.H, hsl.S, Math.Clamp(value, 0, 1), hsl.A);
		}
	}

	/// <summary>
	/// Returns a hue, from 0 to 360, that is always the same for the same text.
	/// </summary>
	/// <param name="text">The text.</param>
	/// <returns>The hue in degrees.</returns>
	public static double GetHueFromString(string text) {
		// FNV-1a, since string.GetHashCode differs from one process to the next.
		uint hash = 2166136261;
		foreach (var ch in text)
			hash = (hash ^ ch) * 16777619;
		return hash % 360;
	}

	/// <summary>
	/// Creates a colour from OKLCH coordinates, clipped to sRGB.
	/// </summary>
	/// <param name="lightness">The perceptual lightness, from 0 to 1.</param>
	/// <param name="chroma">The chroma.</param>
	/// <param name="hue">The hue in degrees.</param>
	/// <returns>The colour.</returns>
	public static UIColor FromOklch(double lightness, double chroma, double hue) {
		var a = chroma * Math.Cos(hue * Math.PI / 180);
		var b = chroma * Math.Sin(hue * Math.PI / 180);
		var l = Math.Pow(lightness + 0.3963377774 * a + 0.2158037573 * b, 3);
		var m = Math.Pow(lightness - 0.1055613458 * a - 0.0638541728 * b, 3);
		var s = Math.Pow(lightness - 0.0894841775 * a - 1.2914855480 * b, 3);
		return new UIColor(Color.FromRgb(
			ToByte(4.0767416621 * l - 3.3077115913 * m + 0.2309699292 * s),
			ToByte(-1.2684380046 * l + 2.6097574011 * m - 0.3413193965 * s),
			ToByte(-0.0041960863 * l - 0.7034186147 * m + 1.7076147010 * s)));
	}

	/// <summary>
	/// Converts a linear sRGB component to a gamma-encoded byte.
	/// </summary>
	private static byte ToByte(double linear) {
		linear = Math.Clamp(linear, 0, 1);
		var encoded = linear <= 0.0031308 ? 12.92 * linear : 1.055 * Math.Pow(linear, 1 / 2.4) - 0.055;
		return (byte)Math.Round(encoded * 255);
	}

	/// <summary>
	/// Converts a <see cref="Color"/> to a <see cref="UIColor"/>.
	/// </summary>
	public static explicit operator UIColor(Color color) => new(color);

	/// <summary>
	/// Converts a <see cref="UIColor"/> to a <see cref="Color"/>.
	/// </summary>
	public static explicit operator Color(UIColor color) => color.color;
}
