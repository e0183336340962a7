using Avalonia.Animation.Easings;

namespace QuaneniaSoftware.UI.Avalonia.Animation;

/// <summary>
/// Holds the durations and easings of the controls' animations.
/// </summary>
public class AnimationSettings {

	/// <summary>
	/// Gets or sets the settings that the controls use.
	/// </summary>
	public static AnimationSettings Instance { get; set; } = new AnimationSettings();

	/// <summary>
	/// Gets or sets the duration of a change that should look instant.
	/// </summary>
	public TimeSpan InstantDuration { get; set; } = TimeSpan.FromMilliseconds(1);

	/// <summary>
	/// Gets or sets the duration of a standard move, such as a selection moving to another item.
	/// </summary>
	public TimeSpan StandardMoveDuration { get; set; } = TimeSpan.FromMilliseconds(250);

	/// <summary>
	/// Gets or sets the easing of a standard move.
	/// </summary>
	public Easing StandardMoveEasing { get; set; } = new CubicEaseOut();

	/// <summary>
	/// Gets or sets the duration of a value change.
	/// </summary>
	public TimeSpan ValueChangeDuration { get; set; } = TimeSpan.FromMilliseconds(167);

	/// <summary>
	/// Gets or sets the easing of a value change.
	/// </summary>
	public Easing ValueChangeEasing { get; set; } = new QuadraticEaseOut();
}
