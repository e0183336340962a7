using System.Reflection;

namespace QuaneniaSoftware.Extensions;

/// <summary>
/// Provides extension methods for <see cref="Assembly"/>.
/// </summary>
public static class AssemblyExtensions {

	/// <summary>
	/// Returns the assembly's title metadata, or <c>null</c> when it has none.
	/// </summary>
	/// <param name="assembly">The assembly.</param>
	/// <returns>The title.</returns>
	public static string? GetTitleMetadata(this Assembly assembly) {
		return assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title;
	}
}
