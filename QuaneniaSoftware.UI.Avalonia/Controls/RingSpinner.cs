namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents a ring that spins while <see cref="IsSpinning"/> is <c>true</c>; the class <c>accent</c>
/// draws it in the accent colour.
/// </summary>
public class RingSpinner : TemplatedControl {

	/// <summary>
	/// Identifies the <see cref="IsSpinning"/> styled property.
	/// </summary>
	public static readonly StyledProperty<bool> IsSpinningProperty = AvaloniaProperty.Register<RingSpinner, bool>(nameof(IsSpinning), true);

	/// <summary>
	/// Identifies the <see cref="LineThickness"/> styled property.
	/// </summary>
	public static readonly StyledProperty<double> LineThicknessProperty = AvaloniaProperty.Register<RingSpinner, double>(nameof(LineThickness), 4d);

	/// <summary>
	/// Gets or sets whether the ring spins.
	/// </summary>
	public bool IsSpinning {
		get => GetValue(IsSpinningProperty);
		set => SetValue(IsSpinningProperty, value);
	}

	/// <summary>
	/// Gets or sets the width of the ring's line.
	/// </summary>
	public double LineThickness {
		get => GetValue(LineThicknessProperty);
		set => SetValue(LineThicknessProperty, value);
	}
}
