namespace QuaneniaSoftware.Logging;

/// <summary>
/// Creates loggers.
/// </summary>
public class LoggerFactory {

	/// <summary>
	/// Gets or sets the factory that the library's types use; set it to <c>null</c> to turn logging off.
	/// </summary>
	public static LoggerFactory? DefaultInstance { get; set; } = new LoggerFactory();

	/// <summary>
	/// Creates a logger whose category is the full name of <typeparamref name="T"/>.
	/// </summary>
	/// <typeparam name="T">The type that logs.</typeparam>
	/// <returns>The logger.</returns>
	public Logger CreateLogger<T>() => LogManager.GetLogger(typeof(T));
}
