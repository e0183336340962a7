using Avalonia.Markup.Xaml;

namespace QuaneniaSoftware.UI.Avalonia.Themes;

/// <summary>
/// Specifies the keys of the theme resources (brushes) that a <see cref="ModernTheme"/> supplies.
/// </summary>
public enum ThemeResourceKey {
	Outline10,
	Outline100,
	Outline200,
	Outline400,
	Outline500,
	Accent,
	Success,
}

/// <summary>
/// Provides a markup extension that returns a <see cref="ThemeResourceKey"/>, as in
/// <c>{DynamicResource {quanenia:ThemeResourceKey Outline500}}</c>.
/// </summary>
public class ThemeResourceKeyExtension : MarkupExtension {

	/// <summary>
	/// Initializes a new instance of the <see cref="ThemeResourceKeyExtension"/> class.
	/// </summary>
	/// <param name="key">The resource key.</param>
	public ThemeResourceKeyExtension(ThemeResourceKey key) {
		this.Key = key;
	}

	/// <summary>
	/// Gets or sets the resource key.
	/// </summary>
	public ThemeResourceKey Key { get; set; }

	/// <inheritdoc/>
	public override object ProvideValue(IServiceProvider serviceProvider) => this.Key;
}
