namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Determines the reason why an <see cref="InfoBar"/> is closed.
/// </summary>
public enum InfoBarCloseReason
{
  /// <summary>
  /// The <see cref="InfoBar"/> is closed because a close button was clicked.
  /// </summary>
  CloseButton,

  /// <summary>
  /// The <see cref="InfoBar"/> is closed because of a programmatic reason.
  /// </summary>
  Programmatic,
}
