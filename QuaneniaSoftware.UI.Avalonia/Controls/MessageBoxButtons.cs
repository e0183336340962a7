namespace QuaneniaSoftware.UI.Avalonia.Controls;

using System;

/// <summary>
/// Specifies the buttons to display on a <see cref="MessageBox"/>.
/// </summary>
[Flags]
public enum MessageBoxButtons
{
  /// <summary>
  /// The default button set for the <see cref="MessageBox"/>, which can vary depending on the active guideline ruleset.
  /// </summary>
  None = 0,

  /// <summary>
  /// Use this option if you want to acknowledge the message. If the message provides information and doesn't need a response, this is the appropriate option.
  /// </summary>
  OK = 0x00000001,

  /// <summary>
  /// Use this option when you want to communicate agreement.
  /// </summary>
  Yes = 0x00000002,

  /// <summary>
  /// Use this option when you want to communicate disagreement.
  /// </summary>
  No = 0x00000004,

  /// <summary>
  /// Use this option when you want to communicate that the operation should be aborted.
  /// </summary>
  Cancel = 0x00000008,

  /// <summary>
  /// Use this option when you want to prompt the user to try again.
  /// </summary>
  Retry = 0x00000010,

  /// <summary>
  /// Use this option when you want to close the dialog.
  /// </summary>
  Close = 0x00000020,

  /// <summary>
  /// Use this option when you want to communicate that the operation should be aborted.
  /// </summary>
  Abort = 0x00000040,

  /// <summary>
  /// Use this option when you want to communicate that the operation should disregard the failed pass and try to continue.
  /// </summary>
  Ignore = 0x00000080,

  /// <summary>
  /// Use this option when you want to display help.
  /// </summary>
  Help = 0x00000100,

  /// <summary>
  /// The message box displays the OK button and Cancel buttons.
  /// </summary>
  OKCancel = OK | Cancel,

  /// <summary>
  /// The message box displays the Yes, No, and Cancel buttons.
  /// </summary>
  YesNoCancel = Yes | No | Cancel,

  /// <summary>
  /// The message box displays the Yes and No buttons.
  /// </summary>
  YesNo = Yes | No,

  /// <summary>
  /// The message box displays the Abort, Retry, and Ignore buttons.
  /// </summary>
  AbortRetryIgnore = Abort | Retry | Ignore,

  /// <summary>
  /// The message box displays the Retry and Cancel buttons.
  /// </summary>
  RetryCancel = Retry | Cancel,
}
