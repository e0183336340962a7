namespace QuaneniaSoftware.UI.Avalonia.Themes.Generation;

/// <summary>
/// Specifies the appearance of a badge.
/// </summary>
public enum BadgeAppearanceKind { Subtle, Outline, Solid }

/// <summary>
/// Specifies the appearance of a card.
/// </summary>
public enum CardAppearanceKind { Primary, Outline, Soft, Subtle }

/// <summary>
/// Specifies the appearance of a segmented bar.
/// </summary>
public enum SegmentedBarAppearanceKind { Rectangle, Round, RoundSmall, Square, SquareSmall }

/// <summary>
/// Defines the appearance that a <see cref="ModernTheme"/> gives the controls.
/// </summary>
public class ThemeDefinition {

	/// <summary>
	/// Gets or sets the appearance of badges.
	/// </summary>
	public BadgeAppearanceKind BadgeAppearanceKind { get; set; }

	/// <summary>
	/// Gets or sets the appearance of cards.
	/// </summary>
	public CardAppearanceKind CardAppearanceKind { get; set; }

	/// <summary>
	/// Gets or sets the appearance of segmented bars.
	/// </summary>
	public SegmentedBarAppearanceKind SegmentedBarAppearanceKind { get; set; }
}
