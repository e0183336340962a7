namespace QuaneniaSoftware.UI.Avalonia.Themes;

/// <summary>
/// Represents the resource dictionary that holds an assembly's control themes.
/// </summary>
public interface IControlThemeResourceDictionary : IResourceProvider {
}
