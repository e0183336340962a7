namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies the icon to display on a <see cref="MessageBox"/>.
/// </summary>
public enum MessageBoxImage
{
  /// <summary>
  /// No icon is displayed.
  /// </summary>
  None,

  /// <summary>
  /// An error message icon is displayed.
  /// </summary>
  Error,

  /// <summary>
  /// An information message icon is displayed.
  /// </summary>
  Information,

  /// <summary>
  /// A warning message icon is displayed.
  /// </summary>
  Warning,

  /// <summary>
  /// A question message icon is displayed.
  /// </summary>
  Question,
  Stop = Error,
}
