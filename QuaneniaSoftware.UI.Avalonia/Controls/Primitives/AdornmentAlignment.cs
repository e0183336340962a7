namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Specifies where an adornment sits horizontally relative to its target.
/// </summary>
public enum AdornmentHorizontalAlignment { Center, CenterOnTargetRight, Left, LeftCenter, Leftmost, LeftmostCenter, Right, RightCenter, Rightmost, RightmostCenter }

/// <summary>
/// Specifies where an adornment sits vertically relative to its target.
/// </summary>
public enum AdornmentVerticalAlignment { Bottom, BottomCenter, Bottommost, BottommostCenter, Center, CenterOnTargetTop, Top, TopCenter, Topmost, TopmostCenter }
