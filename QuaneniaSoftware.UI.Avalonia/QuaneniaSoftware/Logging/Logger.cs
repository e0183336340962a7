using System.Diagnostics;

namespace QuaneniaSoftware.Logging;

/// <summary>
/// Writes log entries for one category to the trace listeners.
/// </summary>
public class Logger {

	private sealed class Scope(Logger logger) : IDisposable {
		public void Dispose() => Trace.WriteLine($"[{logger.Category}] end");
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="Logger"/> class.
	/// </summary>
	/// <param name="category">The category name.</param>
	public Logger(string category) {
		this.Category = category;
	}

	/// <summary>
	/// Gets the category name.
	/// </summary>
	public string Category { get; }

	/// <summary>
	/// Begins a scope that lasts until the returned object is disposed.
	/// </summary>
	/// <returns>The scope.</returns>
	public IDisposable BeginScope() {
		Trace.WriteLine($"[{this.Category}] begin");
		return new Scope(this);
	}

	/// <summary>
	/// Logs an error with its exception.
	/// </summary>
	/// <param name="exception">The exception.</param>
	/// <param name="message">The message.</param>
	public void LogError(Exception exception, string message) {
		Trace.TraceError($"[{this.Category}] {message}{Environment.NewLine}{exception}");
	}
}
