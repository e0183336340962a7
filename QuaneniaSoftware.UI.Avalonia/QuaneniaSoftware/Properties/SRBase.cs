using System.Collections.Concurrent;
using System.Globalization;
using System.Resources;

namespace QuaneniaSoftware.Properties;

/// <summary>
/// The base class for the providers of an assembly's localizable strings, where custom strings
/// override the resource strings.
/// </summary>
public abstract class SRBase {

	private readonly ConcurrentDictionary<string, string> customStrings = new();

	/// <summary>
	/// Gets the resource manager that holds the default strings.
	/// </summary>
	public abstract ResourceManager ResourceManager { get; }

	/// <summary>
	/// Removes all custom strings.
	/// </summary>
	protected void ClearCustomStringsCore() => customStrings.Clear();

	/// <summary>
	/// Returns whether a custom string is defined for the specified name.
	/// </summary>
	protected bool ContainsCustomStringCore(string name) => customStrings.ContainsKey(name);

	/// <summary>
	/// Returns the custom string for the specified name, or <c>null</c> when there is none.
	/// </summary>
	protected string GetCustomStringCore(string name) => customStrings.TryGetValue(name, out var value) ? value : null;

	/// <summary>
	/// Returns the custom string for the specified name, else the resource string, formatted with
	/// the arguments when there are any.
	/// </summary>
	protected string GetStringCore(string name, object[] args) {
		var text = this.GetCustomStringCore(name) ?? this.ResourceManager.GetString(name, CultureInfo.CurrentUICulture) ?? name;
		return args is { Length: > 0 } ? string.Format(CultureInfo.CurrentCulture, text, args) : text;
	}

	/// <summary>
	/// Removes the custom string for the specified name.
	/// </summary>
	protected void RemoveCustomStringCore(string name) => customStrings.TryRemove(name, out _);

	/// <summary>
	/// Sets a custom string for the specified name.
	/// </summary>
	protected void SetCustomStringCore(string name, string value) => customStrings[name] = value;
}
