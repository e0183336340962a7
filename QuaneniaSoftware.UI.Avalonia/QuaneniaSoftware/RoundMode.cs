namespace QuaneniaSoftware;

/// <summary>
/// Specifies how a value is rounded to a whole number.
/// </summary>
public enum RoundMode {

	/// <summary>
	/// Rounds away from zero to the next whole number, so 19.4 gives 20 and -19.4 gives -20.
	/// </summary>
	Away,

	/// <summary>
	/// The same as <see cref="Away"/>.
	/// </summary>
	AwayFromZero = Away,

	/// <summary>
	/// Rounds to the nearest whole number, a midpoint away from zero, so 2.5 gives 3 and 2.4 gives 2.
	/// </summary>
	MidpointAwayFromZero,
}
