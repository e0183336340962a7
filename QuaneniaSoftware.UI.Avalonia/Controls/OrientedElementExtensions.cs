using Avalonia.Layout;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Provides extension methods that turn sizes along an element's orientation (the extent) and across
/// it (the ascent) into widths and heights.
/// </summary>
public static class OrientedElementExtensions {

	private static bool IsHorizontal(IOrientedElement element) => element.Orientation == Orientation.Horizontal;

	/// <summary>
	/// Returns the size along the orientation.
	/// </summary>
	public static double GetSizeExtent(this IOrientedElement element, Size size) => IsHorizontal(element) ? size.Width : size.Height;

	/// <summary>
	/// Returns the size across the orientation.
	/// </summary>
	public static double GetSizeAscent(this IOrientedElement element, Size size) => IsHorizontal(element) ? size.Height : size.Width;

	/// <summary>
	/// Creates a size from its extent and ascent.
	/// </summary>
	public static Size CreateSize(this IOrientedElement element, double extent, double ascent)
		=> IsHorizontal(element) ? new Size(extent, ascent) : new Size(ascent, extent);

	/// <summary>
	/// Creates a rectangle from its offsets and sizes along and across the orientation.
	/// </summary>
	public static Rect CreateRect(this IOrientedElement element, double extentOffset, double ascentOffset, double extent, double ascent)
		=> IsHorizontal(element) ? new Rect(extentOffset, ascentOffset, extent, ascent) : new Rect(ascentOffset, extentOffset, ascent, extent);
}
