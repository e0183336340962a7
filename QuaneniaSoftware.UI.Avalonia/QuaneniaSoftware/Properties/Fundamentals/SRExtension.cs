using Avalonia.Markup.Xaml;
using Avalonia.Metadata;

namespace QuaneniaSoftware.Properties.Fundamentals;

/// <summary>
/// Provides a markup extension that resolves a localizable string of this assembly.
/// </summary>
public class SRExtension : SRExtensionBase<SRName> {

	/// <summary>
	/// Initializes a new instance of the <see cref="SRExtension"/> class.
	/// </summary>
	public SRExtension() {
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="SRExtension"/> class.
	/// </summary>
	/// <param name="name">The string name.</param>
	public SRExtension(SRName name) : base(name) {
	}

	/// <summary>
	/// Gets or sets the string name.
	/// </summary>
	[ConstructorArgument("name")]
	public override SRName Name { get; set; }

	/// <summary>
	/// Returns the resolved string.
	/// </summary>
	/// <returns>The resolved string.</returns>
	public override string ProvideValue() {
		// The string is resolved once, when XAML is loaded, so changes to custom strings made
		// later don't update text already shown.
		return SR.GetString(this.Name);
	}
}
