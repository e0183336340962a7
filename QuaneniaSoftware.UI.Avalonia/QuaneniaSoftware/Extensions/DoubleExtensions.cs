namespace QuaneniaSoftware.Extensions;

/// <summary>
/// Provides extension methods for <see cref="double"/> values.
/// </summary>
public static class DoubleExtensions {

	/// <summary>
	/// Rounds the value to a whole number in the specified mode.
	/// </summary>
	/// <param name="value">The value.</param>
	/// <param name="mode">The rounding mode.</param>
	/// <returns>The rounded value.</returns>
	public static double Round(this double value, RoundMode mode) {
		return mode switch {
			RoundMode.MidpointAwayFromZero => Math.Round(value, MidpointRounding.AwayFromZero),
			_ => value < 0 ? Math.Floor(value) : Math.Ceiling(value),
		};
	}
}
