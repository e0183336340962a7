namespace QuaneniaSoftware.Logging;

/// <summary>
/// Provides loggers by type.
/// </summary>
public static class LogManager {

	/// <summary>
	/// Returns a logger whose category is the full name of the specified type.
	/// </summary>
	/// <param name="type">The type that logs.</param>
	/// <returns>The logger.</returns>
	public static Logger GetLogger(Type type) => new Logger(type.FullName ?? type.Name);
}
