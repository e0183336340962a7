namespace QuaneniaSoftware.UI.Avalonia.Classes;

/// <summary>
/// Holds the style classes that the themes give meaning to.
/// </summary>
public static class StyleClasses {

	/// <summary>
	/// The class of a control drawn in the accent colour.
	/// </summary>
	public const string Accent = "accent";

	/// <summary>
	/// The class of a control drawn in the success colour.
	/// </summary>
	public const string Success = "success";

	/// <summary>
	/// The class of a button filled with its colour.
	/// </summary>
	public const string ThemeSolid = "theme-solid";
}
