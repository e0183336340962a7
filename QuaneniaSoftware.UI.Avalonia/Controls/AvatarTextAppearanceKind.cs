namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Determines how the control style's initials are rendered.
/// </summary>
public enum AvatarTextAppearanceKind
{
  /// <summary>
  /// Automatically selects a background and foreground color scheme that lets the initials color itself contrast the background better.
  /// </summary>
  AutomaticSoft,

  /// <summary>
  /// Automatically selects a background and foreground color scheme where the background color itself contrasts the initials better.
  /// </summary>
  AutomaticSolid,

  /// <summary>
  /// Text appearance is determined by the styles that are applied in style and theme logic.
  /// </summary>
  Manual,
}
