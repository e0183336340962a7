using System.Resources;

namespace QuaneniaSoftware.Properties.Shared;

/// <summary>
/// Provides access to the strings shared by the libraries.
/// </summary>
public sealed class SR : SRBase {

	private static readonly SR instance = new();

	private static readonly ResourceManager resourceManager = new("QuaneniaSoftware.Properties.Shared.Resources", typeof(SR).Assembly);

	private SR() {
	}

	/// <summary>
	/// Returns the string for the specified name, formatted with the specified arguments.
	/// </summary>
	public static string GetString(SRName name, params object[] args) => instance.GetStringCore(name.ToString(), args);

	/// <inheritdoc/>
	public override ResourceManager ResourceManager => resourceManager;
}
