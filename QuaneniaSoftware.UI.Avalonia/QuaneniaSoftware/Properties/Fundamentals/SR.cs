using System.Resources;

namespace QuaneniaSoftware.Properties.Fundamentals;

/// <summary>
/// Provides access to the localizable strings of this assembly.
/// </summary>
public sealed class SR : SRBase {

	/// <summary>
	/// The field is volatile, but the lazy ??= below is not atomic, so two threads can each create
	/// an instance on first use; the members keep no state of their own, so either one serves.
	/// </summary>
	private static volatile SR? instance;

	/// <summary>
	/// Initializes a new instance of the <see cref="SR"/> class.
	/// </summary>
	private SR() {
	}

	/// <summary>
	/// Gets the single instance of this class.
	/// </summary>
	private static SR Instance => instance ??= new SR();

	/// <summary>
	/// Removes all custom strings.
	/// </summary>
	public static void ClearCustomStrings() {
		// Custom strings are kept by the shared instance and apply to every later lookup.
		Instance.ClearCustomStringsCore();
	}

	/// <summary>
	/// Returns whether a custom string is defined for the specified name.
	/// </summary>
	/// <param name="name">The string name.</param>
	/// <returns><c>true</c> if a custom string is defined; otherwise, <c>false</c>.</returns>
	public static bool ContainsCustomString(SRName name) {
		// The enum member's name is used as the string key, so renaming an SRName member changes
		// which resource it looks up.
		return Instance.ContainsCustomStringCore(name.ToString());
	}

	/// <summary>
	/// Returns the custom string for the specified name.
	/// </summary>
	/// <param name="name">The string name.</param>
	/// <returns>The custom string.</returns>
	public static string GetCustomString(SRName name) {
		return Instance.GetCustomStringCore(name.ToString());
	}

	/// <summary>
	/// Returns the string for the specified name, formatted with the specified arguments.
	/// </summary>
	/// <param name="name">The string name.</param>
	/// <param name="args">The format arguments.</param>
	/// <returns>The resolved string.</returns>
	public static string GetString(SRName name, params object[] args) {
		// The args are passed on for formatting; with none, the string is returned as resolved.
		return Instance.GetStringCore(name.ToString(), args);
	}

	/// <summary>
	/// Removes the custom string for the specified name.
	/// </summary>
	/// <param name="name">The string name.</param>
	public static void RemoveCustomString(SRName name) {
		Instance.RemoveCustomStringCore(name.ToString());
	}

	/// <summary>
	/// Gets the resource manager that holds the default strings.
	/// </summary>
	public override ResourceManager ResourceManager => Resources.ResourceManager;

	/// <summary>
	/// Sets a custom string for the specified name.
	/// </summary>
	/// <param name="name">The string name.</param>
	/// <param name="value">The custom string value.</param>
	public static void SetCustomString(SRName name, string value) {
		// A custom string overrides the resource value for this name until it is removed or
		// cleared.
		Instance.SetCustomStringCore(name.ToString(), value);
	}
}
