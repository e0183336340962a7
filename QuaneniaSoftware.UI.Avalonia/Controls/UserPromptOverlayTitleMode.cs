namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Identifies if an overlay should display the tab title.
/// </summary>
public enum UserPromptOverlayTitleMode
{
  /// <summary>
  /// Show the title if the prompt does not have a header.
  /// </summary>
  ShowWhenNoHeader,

  /// <summary>
  /// Always hide the title.
  /// </summary>
  AlwaysHide,

  /// <summary>
  /// Always show the title.
  /// </summary>
  AlwaysShow,
}
