using QuaneniaSoftware.UI.Avalonia.Themes;

namespace QuaneniaSoftware.Properties.Fundamentals;

/// <summary>
/// Provides information about this assembly.
/// </summary>
public sealed class AssemblyInfo : UIAssemblyInfoBase {

	private static AssemblyInfo? instance;

	/// <summary>
	/// Initializes a new instance of the <see cref="AssemblyInfo"/> class.
	/// </summary>
	private AssemblyInfo() {
	}

	/// <summary>
	/// Creates the control theme resource dictionary for this assembly.
	/// </summary>
	/// <param name="owner">The owner.</param>
	/// <returns>The control theme resource dictionary.</returns>
	protected override IControlThemeResourceDictionary CreateControlThemeResourceDictionary(ModernTheme owner) {
		return new FundamentalsThemeResourceDictionary(owner);
	}

	/// <summary>
	/// Gets the single instance of this class.
	/// </summary>
	public static AssemblyInfo Instance => instance ??= new AssemblyInfo();

	/// <summary>
	/// Gets the product identifier.
	/// </summary>
	public sealed override int ProductId => 1024;
}
