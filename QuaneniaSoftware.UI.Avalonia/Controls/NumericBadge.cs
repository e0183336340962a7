namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents a <see cref="Badge"/> that has special handling to display numeric types.
/// </summary>
public class NumericBadge : Badge
{
	/// <summary>Identifies the <see cref="CountProperty"/> avalonia property.</summary>
	public static readonly StyledProperty<int> CountProperty = AvaloniaProperty.Register<NumericBadge, int>(nameof(Count), defaultValue: -1);

	/// <summary>Identifies the <see cref="IsActiveWhenZeroProperty"/> avalonia property.</summary>
	public static readonly StyledProperty<bool> IsActiveWhenZeroProperty = AvaloniaProperty.Register<NumericBadge, bool>(nameof(IsActiveWhenZero));

	/// <summary>Identifies the <see cref="OverflowCountProperty"/> avalonia property.</summary>
	public static readonly StyledProperty<int> OverflowCountProperty = AvaloniaProperty.Register<NumericBadge, int>(nameof(OverflowCount), 99);

	/// <summary>Identifies the <see cref="OverflowStringFormatProperty"/> avalonia property.</summary>
	public static readonly StyledProperty<string> OverflowStringFormatProperty = AvaloniaProperty.Register<NumericBadge, string>(nameof(OverflowStringFormat), "{0}+");


	/// <inheritdoc/>
	static NumericBadge()
	{
		// Content is derived from Count, so any content set directly on a NumericBadge is
		// replaced.
		ContentControl.ContentProperty.OverrideMetadata<NumericBadge>(new StyledPropertyMetadata<object?>(coerce: static (target, content) =>
		{
			if (target is not NumericBadge badge)
				return content;

			var count = badge.Count;
			// Negative counts, including the default of -1, show no text.
			if (count < 0)
				return string.Empty;

			// An OverflowCount of 0 or below disables the overflow text; otherwise e.g. Count 150
			// with OverflowCount 99 and format "{0}+" shows "99+".
			if (badge.OverflowCount > 0 && count > badge.OverflowCount)
				return string.Format(badge.OverflowStringFormat, badge.OverflowCount);

			return count.ToString();
		}));

		// IsActive is derived from Count: negative is inactive, positive is active, and zero
		// follows IsActiveWhenZero.
		IsActiveProperty.OverrideMetadata<NumericBadge>(new StyledPropertyMetadata<bool>(coerce: static (c, value) =>
		{
			if (c is not NumericBadge badge)
				return value;
			if (badge.Count == 0)
				return badge.IsActiveWhenZero;
			return badge.Count > 0;
		}));

		// Coerced values are only recomputed when asked, so each input that feeds a coercion must
		// re-coerce the property that depends on it.
		CountProperty.Changed.AddClassHandler<Badge>(static (c, _) => c.CoerceValue(IsActiveProperty));
		CountProperty.Changed.AddClassHandler<Badge>(static (c, _) => c.CoerceValue(ContentControl.ContentProperty));

		OverflowCountProperty.Changed.AddClassHandler<Badge>(static (c, _) => c.CoerceValue(ContentControl.ContentProperty));
		OverflowStringFormatProperty.Changed.AddClassHandler<Badge>(static (c, _) => c.CoerceValue(ContentControl.ContentProperty));

		IsActiveWhenZeroProperty.Changed.AddClassHandler<Badge>(static (c, _) => c.CoerceValue(IsActiveProperty));
	}


	/// <inheritdoc/>
	protected override void CoerceAllProperties()
	{
		base.CoerceAllProperties();
		CoerceValue(ContentProperty);
		CoerceValue(IsActiveProperty);
	}

	/// <summary>
	/// Gets or sets the number to display in the badge.
	/// </summary>
	/// <value>The number to display in the badge.</value>
	public int Count
	{
		get => GetValue(CountProperty);
		set => SetValue(CountProperty, value);
	}

	/// <summary>
	/// Determines whether the badge is active when <see cref="Count"/> is zero.
	/// </summary>
	public bool IsActiveWhenZero
	{
		get => GetValue(IsActiveWhenZeroProperty);
		set => SetValue(IsActiveWhenZeroProperty, value);
	}

	/// <inheritdoc/>
	protected override global::Avalonia.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
		=> new Automation.Peers.NumericBadgeAutomationPeer(this);

	/// <summary>
	/// Gets or sets the overflow count. Setting to 0 disables overflow.
	/// </summary>
	public int OverflowCount
	{
		get => GetValue(OverflowCountProperty);
		set => SetValue(OverflowCountProperty, value);
	}

	/// <summary>
	/// Gets or sets the string format used when the overflow count is exceeded.
	/// </summary>
	public string OverflowStringFormat
	{
		get => GetValue(OverflowStringFormatProperty);
		set => SetValue(OverflowStringFormatProperty, value);
	}

	/// <inheritdoc/>
	protected override Type StyleKeyOverride => typeof(Badge);

	/// <summary>
	/// Returns a string that represents the instance.
	/// </summary>
	/// <returns>A string that represents the instance.</returns>
	public override string ToString()
		=> $"{this.GetType().FullName}[Count='{this.Count}']";
}
