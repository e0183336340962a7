namespace QuaneniaSoftware.UI.Avalonia.Themes;

/// <summary>
/// Provides extension methods for <see cref="ThemeVariant"/>.
/// </summary>
public static class ThemeVariantExtensions {

	/// <summary>
	/// Returns whether the variant is dark or inherits from the dark variant.
	/// </summary>
	public static bool IsDark(this ThemeVariant variant)
		=> variant == ThemeVariant.Dark || (variant.InheritVariant is ThemeVariant inherited && inherited.IsDark());
}
