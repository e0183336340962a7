namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents the visual kind of <see cref="Badge"/> to display.
/// </summary>
public enum BadgeKind
{
  /// <summary>
  /// The badge renders its content.
  /// </summary>
  Default,

  /// <summary>
  /// The badge renders an non-numeric indicator that gets its size and shape from <see cref="Caption"/> rendering properties.
  /// </summary>
  Content,

  /// <summary>
  /// The badge renders a non-numeric indicator.
  /// </summary>
  Dot,
}
