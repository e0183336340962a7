using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.TextFormatting;
using QuaneniaSoftware.Properties.Fundamentals;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Media;
using QuaneniaSoftware.UI.Avalonia.Themes;
namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents a user customizable control that displays the user's profile picture, initials, or an icon.
/// </summary>
[PseudoClasses(":empty")]
public class Avatar : Button {
	/// <summary>
	/// A space, period or comma starts a new word when initials are picked, so "ann.lee" and "Lee,
	/// Ann" both yield two letters.
	/// </summary>
	private static readonly char[] initialsSplitChars = [' ', '.', ','];

	// Properties

	/// <summary>
	/// Identifies the <c>Description</c> dependency property.
	/// </summary>
	public static readonly StyledProperty<string?> DescriptionProperty = AvaloniaProperty.Register<Avatar, string?>(nameof(Description));

	/// <summary>
	/// Identifies the <c>EmptyContentTemplate</c> dependency property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> EmptyContentTemplateProperty = AvaloniaProperty.Register<Avatar, IDataTemplate?>(nameof(EmptyContentTemplate));

	/// <summary>
	/// Identifies the <c>TextAppearanceKind</c> dependency property.
	/// </summary>
	public static readonly StyledProperty<AvatarTextAppearanceKind> TextAppearanceKindProperty = AvaloniaProperty.Register<Avatar, AvatarTextAppearanceKind>(nameof(TextAppearanceKind), AvatarTextAppearanceKind.AutomaticSolid);

	/// <summary>
	/// Initializes static members of the <see cref="Avatar"/> class.
	/// </summary>
	static Avatar() {
		// Override metadata
		ContentProperty.OverrideMetadata<Avatar>(new StyledPropertyMetadata<object?>(coerce: (o, v) => ((Avatar)o).CoerceContent(v)));
		// Background and foreground are coerced so that, unless the kind is Manual, colours
		// derived from string content override whatever a style or local value sets.
		BackgroundProperty.OverrideMetadata<Avatar>(new StyledPropertyMetadata<IBrush?>(coerce: (o, v) => ((Avatar)o).CoerceBackground(v)));
		ForegroundProperty.OverrideMetadata<Avatar>(new StyledPropertyMetadata<IBrush?>(coerce: (o, v) => ((Avatar)o).CoerceForeground(v)));
		// The avatar is not a tab stop by default even though it derives from Button.
		FocusableProperty.OverrideDefaultValue<Avatar>(defaultValue: false);
		
		// Property changes
		ContentProperty.Changed.AddClassHandler<Avatar, object?>((x, e) => x.OnContentChanged());
		// A description change can create or remove generated initials, so content has to be
		// coerced before the colours that depend on it.
		DescriptionProperty.Changed.AddClassHandler<Avatar, string?>((x, e) => x.OnDescriptionChanged());
		TextAppearanceKindProperty.Changed.AddClassHandler<Avatar, AvatarTextAppearanceKind>((x, _) => x.OnTextAppearanceKindChanged());
	}
	
	/// <summary>
	/// Initializes a new instance of the <see cref="Avatar"/> class.
	/// </summary>
	public Avatar() {
		// Runs before any state is set, so a failed license check stops construction of the
		// control.
		AssemblyInfo.Instance.ValidateLicense(this);

		// Update state
		this.UpdatePseudoClasses();
	}

	/// <summary>
	/// Coerces the <see cref="Control.Background"/> property.
	/// </summary>
	/// <param name="value">The value to coerce.</param>
	/// <returns>The coerced value.</returns>
	private IBrush? CoerceBackground(IBrush? value) {
		// Set color based on text automatically
		var textAppearanceKind = this.TextAppearanceKind;
		// Manual leaves the supplied brush in place; the automatic kinds replace it only when
		// string content exists, so pictures and icons keep their own background.
		if (textAppearanceKind != AvatarTextAppearanceKind.Manual) {
			if (this.TryGetColors(
				textAppearanceKind,
				out var backgroundColor,
				out _
			)) {
				return new SolidColorBrush(backgroundColor.Value, 1);
			}
		}
		return value;
	}

	/// <summary>
	/// Coerces the <see cref="ContentControl.Content"/> property.
	/// </summary>
	/// <param name="value">The value to coerce.</param>
	/// <returns>The coerced value.</returns>
	private object? CoerceContent(object? value) {
		// Only null content is replaced; an explicit value, even an empty string, stays as set and
		// skips the generated initials.
		if (value is null) {
			var description = GetGeneratedText(this.Description);
			if (!string.IsNullOrEmpty(description)) {
				// Use the initials generated from the description
				return description;
			}
		}

		return value;
	}

	/// <summary>
	/// Coerces the <see cref="Control.Foreground"/> property.
	/// </summary>
	/// <param name="value">The value to coerce.</param>
	/// <returns>The coerced value.</returns>
	private IBrush? CoerceForeground(IBrush? value) {
		// Set color based on text automatically
		var textAppearanceKind = this.TextAppearanceKind;
		if (textAppearanceKind != AvatarTextAppearanceKind.Manual) {
			if (this.TryGetColors(
				textAppearanceKind,
				out _,
				out var foregroundColor
			)) {
				return new SolidColorBrush(foregroundColor.Value, 1);
			}
		}
		return value;
	}

	/// <summary>
	/// Gets whether the actual theme variant is dark.
	/// </summary>
	private bool IsDark => this.ActualThemeVariant.IsDark();

	/// <summary>
	/// Called when the value of the <see cref="ContentControl.Content"/> property has changed.
	/// </summary>
	private void OnContentChanged() {
		// Update state
		this.CoerceValue(BackgroundProperty);
		// Colours are derived from the content string, so they are re-coerced whenever the content
		// changes.
		this.CoerceValue(ForegroundProperty);
		this.UpdatePseudoClasses();
	}

	/// <summary>
	/// Called when the value of the <see cref="DescriptionProperty"/> property has changed.
	/// </summary>
	private void OnDescriptionChanged() {
		// Update state
		this.CoerceValue(ContentProperty);
		this.CoerceValue(BackgroundProperty);
		this.CoerceValue(ForegroundProperty);
	}

	/// <summary>
	/// Called when the value of the <see cref="TextAppearanceKindProperty"/> property has changed.
	/// </summary>
	private void OnTextAppearanceKindChanged() {
		// Update state
		this.CoerceValue(BackgroundProperty);
		// Only the brushes depend on the appearance kind; content and pseudo-classes stay as they
		// are.
		this.CoerceValue(ForegroundProperty);
	}

	/// <summary>
	/// Updates the pseudo-classes applied to the control.
	/// </summary>
	private void UpdatePseudoClasses() {
		// Determine whether there's any content
		var isEmpty = this.Content is null || string.Empty.Equals(this.Content);

		// Update state
		this.PseudoClasses.Set(":empty", isEmpty);
	}



	/// <summary>
	/// Arranges the control within a square area based on the specified final size.
	/// </summary>
	/// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
	/// <returns>
	/// The actual size that is used after the element is arranged in layout.
	/// </returns>
	protected override Size ArrangeOverride(Size finalSize) {
		// Maintain square and evenly distribute content
		double dimension = Math.Min(finalSize.Width, finalSize.Height);
		// Both axes take the smaller side, so a 40x60 slot arranges the avatar as 40x40.
		var newFinalSize = new Size(dimension, dimension);

		// Base call
		return base.ArrangeOverride(newFinalSize);
	}


	/// <summary>
	/// Gets or sets text that is displayed in a tooltip.
	/// </summary>
	public string? Description {
		get => this.GetValue(DescriptionProperty);
		set => this.SetValue(DescriptionProperty, value);
	}
	
	/// <summary>
	/// Gets or sets the default data template to use when content is <c>null</c>.
	/// </summary>
	public IDataTemplate? EmptyContentTemplate {
		get => this.GetValue(EmptyContentTemplateProperty);
		set => this.SetValue(EmptyContentTemplateProperty, value);
	}

	/// <summary>
	/// When overridden in a derived class, measures the size in layout required for child elements and determines a size for the <see cref="Layoutable" />-derived class.
	/// </summary>
	/// <param name="availableSize">The available size that is given by the parent. This is a soft constraint.</param>
	/// <returns>
	/// The <see cref="Size" /> that represents the measured size of the control.
	/// </returns>
	protected override Size MeasureOverride(Size availableSize) {
		// Get desired size
		var desiredSize = base.MeasureOverride(availableSize);

		// Determine whether the content needs any space
		var borderThickness = this.BorderThickness;
		var padding = this.Padding;
		// Content fits within border plus padding only when it has no size of its own, as with an
		// empty avatar; the avatar then fills the smaller available side as a square.
		if (desiredSize.Width <= borderThickness.Left + padding.Left + padding.Right + borderThickness.Right &&
			desiredSize.Height <= borderThickness.Top + padding.Top + padding.Bottom + borderThickness.Bottom
		) {
			// Maintain square
			double dimension = Math.Min(availableSize.Width, availableSize.Height);
			if (double.IsPositiveInfinity(dimension)) {
				// Under unbounded space, such as a StackPanel axis, the AvatarGroup default item
				// length is used so the square keeps a finite size.
				dimension = AvatarGroup.ItemLengthProperty.GetDefaultValue(typeof(AvatarGroup));
			}
			var newDesiredSize = new Size(dimension, dimension);

			// Return new desired size
			return newDesiredSize;
		}

		return desiredSize;
	}

	/// <summary>
	/// Returns class-specific <see cref="AutomationPeer">AutomationPeer</see> implementations for the Avalonia automation peer system.
	/// </summary>
	/// <returns>An AutomationPeer for this control.</returns>
	protected override AutomationPeer OnCreateAutomationPeer() {
		// Return the automation peer
		return new AvatarAutomationPeer(this);
	}

	/// <summary>
	/// Attempts to get the colors for the specified color inputs.
	/// </summary>
	/// <param name="kind">The appearance kind input color.</param>
	/// <param name="backgroundColor">A value that receives the background color for the specified <paramref name="kind"/>, or <c>null</c> if no color could be determined.</param>
	/// <param name="foregroundColor">A value that receives the foreground color for the specified <paramref name="kind"/>, or <c>null</c> if no color could be determined.</param>
	/// <returns><c>true</c> if the colors were calculated; otherwise, <c>false</c>.</returns>
	private bool TryGetColors(
		AvatarTextAppearanceKind kind,
		[NotNullWhen(true)] out Color? backgroundColor,
		[NotNullWhen(true)] out Color? foregroundColor
	) {
		// Try to get the generated color
		if (this.Content is not string str || string.IsNullOrEmpty(str)) {
			// Non-string or empty content yields no colours, and the coerce callers then keep the
			// supplied brush.
			backgroundColor = null;
			foregroundColor = null;
			return false;
		}
		
		// Get hue
		var hue = UIColor.GetHueFromString(str);

		// Determine background and foreground color
		UIColor backgroundUIColor;
		UIColor foregroundUIColor;
		// The same hue from the content string sets both colours, so a given set of initials
		// always gets the same tint in a given theme.
		if (kind == AvatarTextAppearanceKind.AutomaticSolid) {
			if (this.IsDark) {
				// In dark themes the solid background is darkened to 55% HSL lightness, behind a
				// lighter text tint of the same hue.
				backgroundUIColor = UIColor.FromOklch(0.6, 0.085, hue);
				backgroundUIColor.HslLightness *= 0.55;
				foregroundUIColor = UIColor.FromOklch(0.8, 0.1, hue);
			}
			else {
				backgroundUIColor = UIColor.FromOklch(0.8, 0.085, hue);
				// The background moves 40% of the way to white; an HSL lightness of 0.7 becomes
				// 0.7 + 0.4 * 0.3 = 0.82.
				var lightnessDelta = 0.4 * (1 - backgroundUIColor.HslLightness);
				backgroundUIColor.HslLightness += lightnessDelta;
				foregroundUIColor = UIColor.FromOklch(0.6, 0.1, hue);
				foregroundUIColor.HslLightness *= 0.6;
			}
		}
		else {
			// The other kind puts white text on a mid-lightness background, dimmed by a further
			// 10% in light themes.
			if (this.IsDark) {
				backgroundUIColor = UIColor.FromOklch(0.6, 0.1, hue);
				foregroundUIColor = (UIColor)Colors.White;
			}
			else {
				backgroundUIColor = UIColor.FromOklch(0.6, 0.1, hue);
				backgroundUIColor.HslLightness *= 0.9;
				foregroundUIColor = (UIColor)Colors.White;
			}
		}
		
		// Return true
		backgroundColor = (Color)backgroundUIColor;
		foregroundColor = (Color)foregroundUIColor;
		return true;
	}

	// Visual State

	/// <summary>
	/// Gets generated text from the specified text.
	/// </summary>
	/// <param name="text">The text that may contain an email address.</param>
	/// <returns>The generated text the specified text.</returns>
	private static string? GetGeneratedText(string? text) {
		// Surrounding whitespace is trimmed so it can't be taken as the first character.
		var result = text?.Trim();
		if (!string.IsNullOrEmpty(result)) {
			// Remove the domain name if this is an email address
			var atIndex = result.IndexOf('@');
			// Text after the first '@' is dropped only when there is text before it; "@x" keeps
			// the whole string.
			if (atIndex > 0)
				result = result[..atIndex];
			
			// Guess initials
			var letter = result.FirstOrDefault(ch => char.IsLetterOrDigit(ch));
			if (letter != default) {
				var letterIndex = result.IndexOf(letter);
				var lastSplitCharIndex = result.LastIndexOfAny(initialsSplitChars);
				while (letterIndex < lastSplitCharIndex) {
					var nextLetter = result[(lastSplitCharIndex + 1)..].FirstOrDefault(ch => char.IsLetterOrDigit(ch));
					if (nextLetter != default) {
						return $"{letter}{nextLetter}".ToUpperInvariant();
					}
					// With no letter after this separator, the search continues from the previous
					// one; once it reaches the first letter's position, one initial is used.
					lastSplitCharIndex = result.LastIndexOfAny(initialsSplitChars, lastSplitCharIndex - 1);
				}
				return letter.ToString().ToUpperInvariant();
			}
			
			// Fallback to the first character
			var first = result.First();
			return first.ToString().ToUpperInvariant();
		}
		
		return null;
	}

	/// <summary>
	/// Returns the fully qualified type name of this instance.
	/// </summary>
	/// <returns>
	/// The fully qualified type name.
	/// </returns>
	public override string ToString() {
		// Return Avatar[Description='AJ']
		return GetType().FullName + "[Description='" + this.Description + "']";
	}

	// Properties

	/// <summary>
	/// Gets or sets the appearance to render to the text content.
	/// </summary>
	public AvatarTextAppearanceKind TextAppearanceKind {
		get => this.GetValue(TextAppearanceKindProperty);
		set => this.SetValue(TextAppearanceKindProperty, value);
	}
}
