namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies the severity of an <see cref="InfoBar"/>.
/// </summary>
public enum InfoBarSeverity
{
  /// <summary>
  /// The <see cref="InfoBar"/> displays informational content.
  /// </summary>
  Information,

  /// <summary>
  /// The <see cref="InfoBar"/> displays a success message.
  /// </summary>
  Success,

  /// <summary>
  /// The <see cref="InfoBar"/> displays a warning message.
  /// </summary>
  Warning,

  /// <summary>
  /// The <see cref="InfoBar"/> displays an error message.
  /// </summary>
  Error,
}
