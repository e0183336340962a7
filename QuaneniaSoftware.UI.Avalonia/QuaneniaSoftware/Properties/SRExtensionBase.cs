using Avalonia.Markup.Xaml;

namespace QuaneniaSoftware.Properties;

/// <summary>
/// The base class for the markup extensions that resolve an assembly's localizable strings.
/// </summary>
/// <typeparam name="TName">The type of the string names.</typeparam>
public abstract class SRExtensionBase<TName> : MarkupExtension where TName : struct, Enum {

	/// <summary>
	/// Initializes a new instance of the <see cref="SRExtensionBase{TName}"/> class.
	/// </summary>
	protected SRExtensionBase() {
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="SRExtensionBase{TName}"/> class.
	/// </summary>
	/// <param name="name">The string name.</param>
	protected SRExtensionBase(TName name) {
		this.Name = name;
	}

	/// <summary>
	/// Gets or sets the string name.
	/// </summary>
	public abstract TName Name { get; set; }

	/// <summary>
	/// Returns the resolved string.
	/// </summary>
	public abstract string ProvideValue();

	/// <inheritdoc/>
	public sealed override object ProvideValue(IServiceProvider serviceProvider) => this.ProvideValue();
}
