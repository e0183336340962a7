using System.ComponentModel;

namespace QuaneniaSoftware.UI.Avalonia.Themes;

/// <summary>
/// The base class for the information about a UI assembly: its control themes and its licence.
/// </summary>
public abstract class UIAssemblyInfoBase {

	private static readonly List<UIAssemblyInfoBase> registered = new();

	/// <summary>
	/// Gets the product identifier.
	/// </summary>
	public abstract int ProductId { get; }

	/// <summary>
	/// Gets the assemblies registered with the themes, in the order of registration.
	/// </summary>
	internal static IReadOnlyList<UIAssemblyInfoBase> Registered {
		get {
			lock (registered)
				return registered.ToArray();
		}
	}

	/// <summary>
	/// Creates the control theme resource dictionary for this assembly.
	/// </summary>
	/// <param name="owner">The owner.</param>
	/// <returns>The control theme resource dictionary.</returns>
	protected abstract IControlThemeResourceDictionary CreateControlThemeResourceDictionary(ModernTheme owner);

	/// <summary>
	/// Creates the control theme resource dictionary for this assembly.
	/// </summary>
	internal IControlThemeResourceDictionary CreateControlThemes(ModernTheme owner) => this.CreateControlThemeResourceDictionary(owner);

	/// <summary>
	/// Registers an assembly with the themes; one already registered is not added again.
	/// </summary>
	/// <param name="info">The assembly information.</param>
	internal static void Register(UIAssemblyInfoBase info) {
		lock (registered) {
			if (!registered.Contains(info))
				registered.Add(info);
		}
	}

	/// <summary>
	/// Checks that a licence for this product allows the instance to be created.
	/// </summary>
	/// <param name="instance">The instance being created.</param>
	/// <exception cref="LicenseException">No valid licence is installed for this product.</exception>
	public void ValidateLicense(object instance) {
		throw new LicenseException(instance.GetType(), instance,
			$"No valid licence is installed for product {this.ProductId}, so {instance.GetType().Name} cannot be created.");
	}
}
