using Avalonia;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Themes.Generation;

namespace QuaneniaSoftware.UI.Avalonia.Themes;

/// <summary>
/// Represents a theme resource dictionary for the Fundamentals controls.
/// </summary>
internal class FundamentalsThemeResourceDictionary : ControlThemeResourceDictionaryBase, IControlThemeResourceDictionary {

	/// <summary>
	/// Initializes a new instance of the <see cref="FundamentalsThemeResourceDictionary" /> class.
	/// </summary>
	/// <param name="owner">The owner.</param>
	public FundamentalsThemeResourceDictionary(ModernTheme owner) {
		// Without a definition on the owner, a default ThemeDefinition is used, so each control
		// still gets its fallback theme.
		var themeDefinition = owner.Definition ?? new ThemeDefinition();
		this.InitializeControlThemes(themeDefinition, owner);
	}

	/// <summary>
	/// Sets the control themes based on the specified theme definition.
	/// </summary>
	/// <param name="themeDefinition">The theme definition.</param>
	/// <param name="themeResources">The theme resources.</param>
	private void InitializeControlThemes(
		ThemeDefinition themeDefinition,
		IResourceNode themeResources
	) {
		// An unlisted appearance kind maps to the subtle badge theme.
		base.AddControlTheme(
			themeResources,
			typeof(Badge),
			themeDefinition.BadgeAppearanceKind switch {
				BadgeAppearanceKind.Outline => ControlThemeKind.BadgeOutline,
				BadgeAppearanceKind.Solid => ControlThemeKind.BadgeSolid,
				_ => ControlThemeKind.BadgeSubtle
			}
		);

		// An unlisted card appearance kind maps to the primary card theme.
		base.AddControlTheme(
			themeResources,
			typeof(Card),
			themeDefinition.CardAppearanceKind switch {
				CardAppearanceKind.Outline => ControlThemeKind.CardOutline,
				CardAppearanceKind.Soft => ControlThemeKind.CardSoft,
				CardAppearanceKind.Subtle => ControlThemeKind.CardSubtle,
				_ => ControlThemeKind.CardPrimary
			}
		);

		// An unlisted segmented-bar kind maps to the rectangle theme.
		base.AddControlTheme(
			themeResources,
			typeof(SegmentedBar),
			themeDefinition.SegmentedBarAppearanceKind switch {
				SegmentedBarAppearanceKind.Round => ControlThemeKind.SegmentedBarRound,
				SegmentedBarAppearanceKind.RoundSmall => ControlThemeKind.SegmentedBarRoundSmall,
				SegmentedBarAppearanceKind.Square => ControlThemeKind.SegmentedBarSquare,
				SegmentedBarAppearanceKind.SquareSmall => ControlThemeKind.SegmentedBarSquareSmall,
				_ => ControlThemeKind.SegmentedBarRectangle
			}
		);

		// SettingsCard has a single theme and doesn't depend on the definition.
		base.AddControlTheme(
			themeResources,
			typeof(SettingsCard),
			ControlThemeKind.SettingsCard
		);
	}

}
