using Avalonia.Markup.Xaml;
using QuaneniaSoftware.UI.Avalonia.Themes.Generation;

namespace QuaneniaSoftware.UI.Avalonia.Themes;

/// <summary>
/// Represents the theme that an application adds to its styles to use the controls: it holds the
/// theme resources and the control themes of every registered UI assembly.
/// </summary>
public partial class ModernTheme : Styles {

	private readonly List<IResourceProvider> controlThemeDictionaries = new();
	private ThemeDefinition? definition;

	/// <summary>
	/// Initializes a new instance of the <see cref="ModernTheme"/> class.
	/// </summary>
	public ModernTheme() {
		BootstrapperFundamentals.Initialize();
		// The resources and control themes come first: the control theme dictionaries look them up.
		AvaloniaXamlLoader.Load(this);
		this.UpdateControlThemes();
	}

	/// <summary>
	/// Gets or sets the definition that picks the control themes; <c>null</c> for the default.
	/// </summary>
	public ThemeDefinition? Definition {
		get => definition;
		set {
			definition = value;
			this.UpdateControlThemes();
		}
	}

	/// <summary>
	/// Replaces the control theme dictionaries with ones made for the current definition.
	/// </summary>
	private void UpdateControlThemes() {
		foreach (var dictionary in controlThemeDictionaries)
			this.Resources.MergedDictionaries.Remove(dictionary);
		controlThemeDictionaries.Clear();
		foreach (var info in UIAssemblyInfoBase.Registered) {
			var dictionary = info.CreateControlThemes(this);
			controlThemeDictionaries.Add(dictionary);
			this.Resources.MergedDictionaries.Add(dictionary);
		}
	}
}
