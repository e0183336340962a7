namespace QuaneniaSoftware.UI.Avalonia.Themes;

/// <summary>
/// Specifies the control themes that a <see cref="ModernTheme"/> holds.
/// </summary>
public enum ControlThemeKind {
	BadgeOutline,
	BadgeSolid,
	BadgeSubtle,
	CardOutline,
	CardPrimary,
	CardSoft,
	CardSubtle,
	SegmentedBarRectangle,
	SegmentedBarRound,
	SegmentedBarRoundSmall,
	SegmentedBarSquare,
	SegmentedBarSquareSmall,
	SettingsCard,
}
