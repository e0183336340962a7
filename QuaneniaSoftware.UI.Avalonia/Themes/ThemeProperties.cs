namespace QuaneniaSoftware.UI.Avalonia.Themes;

/// <summary>
/// Provides attached properties that the themes and controls share.
/// </summary>
public static class ThemeProperties {

	/// <summary>
	/// Identifies the IsAnimationEnabled attached property, inherited by child elements.
	/// </summary>
	public static readonly AttachedProperty<bool> IsAnimationEnabledProperty = AvaloniaProperty.RegisterAttached<Control, bool>("IsAnimationEnabled", typeof(ThemeProperties), true, inherits: true);

	/// <summary>
	/// Gets whether animations are enabled on the element.
	/// </summary>
	public static bool GetIsAnimationEnabled(AvaloniaObject obj) => obj.GetValue(IsAnimationEnabledProperty);

	/// <summary>
	/// Sets whether animations are enabled on the element.
	/// </summary>
	public static void SetIsAnimationEnabled(AvaloniaObject obj, bool value) => obj.SetValue(IsAnimationEnabledProperty, value);
}
