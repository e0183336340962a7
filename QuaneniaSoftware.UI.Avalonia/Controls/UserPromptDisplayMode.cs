namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Provides a list of values that indicate the display mode for a prompt dialog.
/// </summary>
public enum UserPromptDisplayMode
{
  /// <summary>
  /// The dialog is preferred, unless the dialog can't be shown.
  /// </summary>
  DialogPreferred,

  /// <summary>
  /// The dialog is forced to be displayed.
  /// </summary>
  Dialog,

  /// <summary>
  /// An overlay is forced to be displayed.
  /// </summary>
  Overlay,
  Modal = Dialog,
}
