namespace QuaneniaSoftware.Properties.Fundamentals;

/// <summary>
/// Specifies the names of the string resources.
/// </summary>
public enum SRName
{
  /// <summary>
  /// The text of the copy button in an exception prompt.
  /// </summary>
  UIExceptionPromptCopyButtonText,

  /// <summary>
  /// The text of the details label in an exception prompt.
  /// </summary>
  UIExceptionPromptDetailsLabelText,

  /// <summary>
  /// The text of the details toggle in an exception prompt when the details are collapsed.
  /// </summary>
  UIExceptionPromptToggleDetailsCollapsedText,

  /// <summary>
  /// The text of the details toggle in an exception prompt when the details are expanded.
  /// </summary>
  UIExceptionPromptToggleDetailsExpandedText,
}
