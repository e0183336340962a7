using QuaneniaSoftware.Extensions;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Media;
using Avalonia.Media.TextFormatting;
using System;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Represents a control to represent an avatar using text.
/// </summary>
/// <threadsafety static="true" instance="false"/>
public class AvatarTextPresenter : Control
{

	/// <summary>
	/// Identifies the <see cref="FontFamily"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<FontFamily> FontFamilyProperty = TextElement.FontFamilyProperty.AddOwner<AvatarTextPresenter>();

	/// <summary>
	/// Identifies the <see cref="FontWeight"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<FontWeight> FontWeightProperty = TextElement.FontWeightProperty.AddOwner<AvatarTextPresenter>();

	/// <summary>
	/// Identifies the <see cref="Foreground"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<IBrush> ForegroundProperty = TextElement.ForegroundProperty.AddOwner<AvatarTextPresenter>();

	/// <summary>
	/// Identifies the <see cref="Text"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<string> TextProperty;

	/// <summary>
	/// Gets or sets the font family.
	/// </summary>
	/// <value>The font family.</value>
	public FontFamily FontFamily
	{
		get => this.GetValue(FontFamilyProperty);
		set => this.SetValue(FontFamilyProperty, value);
	}

	/// <summary>
	/// Gets or sets the font weight.
	/// </summary>
	/// <value>The font weight.</value>
	public FontWeight FontWeight
	{
		get => this.GetValue(FontWeightProperty);
		set => this.SetValue(FontWeightProperty, value);
	}

	/// <summary>
	/// Gets or sets a brush used to paint text.
	/// </summary>
	/// <value>A brush used to paint text.</value>
	public IBrush Foreground
	{
		get => this.GetValue(ForegroundProperty);
		set => this.SetValue(ForegroundProperty, value);
	}

	/// <summary>
	/// When implemented in a derived class, draws the control.
	/// </summary>
	/// <param name="context">The drawing context.</param>
	public override void Render(DrawingContext context)
	{
		base.Render(context);

		var text = this.Text;
		if (string.IsNullOrEmpty(text))
			return;

		var typeface = new Typeface(this.FontFamily, default, this.FontWeight);
		// Starts at half the height, never below 8, rounded away from zero; a height of 40 gives
		// 20.
		var fontSize = Math.Max(8, 0.5 * this.Bounds.Height).Round(RoundMode.AwayFromZero);
		var formattedText = new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, this.Foreground);

		var maxSize = Math.Max(formattedText.Width, formattedText.Height);
		// Example: a height of 40 reserves 14, leaving 26 for the larger of the text's width and
		// height.
		var outerMargin = (0.35 * this.Bounds.Height).Round(RoundMode.AwayFromZero);
		// Shrinks the font one point at a time until the text fits; at 8 it stops, so text may
		// still overflow the bounds.
		while (maxSize + outerMargin > this.Bounds.Height)
		{
			if (fontSize > 8)
			{
				fontSize = (fontSize - 1).Round(RoundMode.AwayFromZero);
				formattedText = new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, this.Foreground);
				maxSize = Math.Max(formattedText.Width, formattedText.Height);
				continue;
			}

			break;
		}

		// Centres the final text in the bounds; the offsets are negative when the text is larger.
		var textOrigin = new Point((this.Bounds.Width - formattedText.Width) / 2, (this.Bounds.Height - formattedText.Height) / 2);
		context.DrawText(formattedText, textOrigin);
	}

	/// <summary>
	/// Gets or sets the text.
	/// </summary>
	/// <value>The text.</value>
	public string Text
	{
		get => this.GetValue(TextProperty);
		set => this.SetValue(TextProperty, value);
	}

	/// <summary>
	/// Initializes the <see cref="AvatarTextPresenter"/> class.
	/// </summary>
	static AvatarTextPresenter()
	{
		TextProperty = AvaloniaProperty.Register<AvatarTextPresenter, string>(nameof(Text));

		// Changing any of these properties redraws the control.
		AffectsRender<AvatarTextPresenter>(FontFamilyProperty, FontWeightProperty, ForegroundProperty, TextProperty);
	}

}
