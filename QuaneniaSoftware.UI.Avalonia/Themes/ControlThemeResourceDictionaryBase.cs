namespace QuaneniaSoftware.UI.Avalonia.Themes;

/// <summary>
/// The base class for the resource dictionaries that hold an assembly's control themes.
/// </summary>
public abstract class ControlThemeResourceDictionaryBase : ResourceDictionary {

	/// <summary>
	/// Makes the theme resources' control theme of the specified kind the default theme of the control type.
	/// </summary>
	/// <param name="themeResources">The resources that hold the control themes by kind.</param>
	/// <param name="controlType">The control type.</param>
	/// <param name="kind">The kind of control theme.</param>
	protected void AddControlTheme(IResourceNode themeResources, Type controlType, ControlThemeKind kind) {
		if (themeResources.TryGetResource(kind, null, out var theme) && theme is ControlTheme controlTheme)
			this[controlType] = controlTheme;
	}
}
