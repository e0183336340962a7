namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies the result of a <see cref="MessageBox"/> dialog.
/// </summary>
public enum MessageBoxResult
{
  /// <summary>
  /// No result was returned.
  /// </summary>
  None = 0,

  /// <summary>
  /// The OK button was pressed.
  /// </summary>
  OK = 1,

  /// <summary>
  /// The Yes button was pressed.
  /// </summary>
  Yes = 2,

  /// <summary>
  /// The No button was pressed.
  /// </summary>
  No = 4,

  /// <summary>
  /// The Cancel button was pressed.
  /// </summary>
  Cancel = 8,

  /// <summary>
  /// The Retry button was pressed.
  /// </summary>
  Retry = 16,

  /// <summary>
  /// The Close button was pressed.
  /// </summary>
  Close = 32,

  /// <summary>
  /// The Abort button was pressed.
  /// </summary>
  Abort = 64,

  /// <summary>
  /// The Ignore button was pressed.
  /// </summary>
  Ignore = 128,

  /// <summary>
  /// The Help button was pressed.
  /// </summary>
  Help = 256,

  /// <summary>
  /// A custom dialog button was pressed.
  /// </summary>
  CustomButton = 10000,
}
