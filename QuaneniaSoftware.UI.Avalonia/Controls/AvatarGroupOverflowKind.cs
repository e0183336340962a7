namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Determines the behavior when not all items can be displayed in an <see cref="AvatarGroup"/>.
/// </summary>
public enum AvatarGroupOverflowKind
{
  /// <summary>
  /// The number of displayed items is limited by the available size.
  /// </summary>
  None,

  /// <summary>
  /// Displays a button that opens a popup containing all items.
  /// </summary>
  Popup,
}
