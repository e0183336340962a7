namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents a panel that presents child content in multiple columns of equal width.
/// </summary>
public class MultiColumnPanel : Panel
{
	/// <summary>Identifies the <see cref="CanRemoveEmptyColumnsProperty"/> avalonia property.</summary>
	public static readonly StyledProperty<bool> CanRemoveEmptyColumnsProperty = AvaloniaProperty.Register<MultiColumnPanel, bool>(nameof(CanRemoveEmptyColumns));

	/// <summary>Identifies the <see cref="HorizontalSpacingProperty"/> avalonia property.</summary>
	public static readonly StyledProperty<double> HorizontalSpacingProperty = AvaloniaProperty.Register<MultiColumnPanel, double>(nameof(HorizontalSpacing));

	/// <summary>Identifies the <see cref="MinColumnWidthProperty"/> avalonia property.</summary>
	public static readonly StyledProperty<double> MinColumnWidthProperty = AvaloniaProperty.Register<MultiColumnPanel, double>(nameof(MinColumnWidth));

	/// <summary>Identifies the <see cref="MaxColumnCountProperty"/> avalonia property.</summary>
	public static readonly StyledProperty<int> MaxColumnCountProperty = AvaloniaProperty.Register<MultiColumnPanel, int>(nameof(MaxColumnCount), 2);

	/// <summary>Identifies the <see cref="VerticalSpacingProperty"/> avalonia property.</summary>
	public static readonly StyledProperty<double> VerticalSpacingProperty = AvaloniaProperty.Register<MultiColumnPanel, double>(nameof(VerticalSpacing));


	/// <inheritdoc/>
	static MultiColumnPanel()
	{
		// Any of these properties can change the column count or column widths, so each change
		// must trigger a new measure pass.
		AffectsMeasure<MultiColumnPanel>(CanRemoveEmptyColumnsProperty, HorizontalSpacingProperty, MinColumnWidthProperty, MaxColumnCountProperty, VerticalSpacingProperty);
	}

	/// <summary>Initializes a new instance of the <see cref="MultiColumnPanel"/> class.</summary>
	public MultiColumnPanel()
	{
		AssemblyInfo.Instance.ValidateLicense(this);
		// Column widths are fractional; rounding keeps column edges on whole pixels.
		UseLayoutRounding = true;
	}


	/// <summary>
	/// Gets the number of columns for the container based on size.
	/// </summary>
	/// <param name="width">The available width.</param>
	/// <param name="nonCollapsedChildren">The number of non-collapsed children.</param>
	/// <returns>The number of columns.</returns>
	private int GetColumnCount(double width, int nonCollapsedChildren)
	{
		var minColumnWidth = this.MinColumnWidth;
		// A MaxColumnCount of zero or below is treated as one column.
		var maxColumns = Math.Max(1, this.MaxColumnCount);
		if (this.CanRemoveEmptyColumns)
			maxColumns = Math.Min(maxColumns, Math.Max(1, nonCollapsedChildren));

		// With no minimum width, the maximum column count is always used.
		if (minColumnWidth <= 0)
			return maxColumns;

		// Adds columns until one would fall below MinColumnWidth, e.g. width 300, spacing 10, min
		// 100: 2 columns are 145 wide, 3 are 93.3, so 2 are used. A single column is always
		// allowed even if narrower than the minimum.
		for (var columnCount = 2; columnCount <= maxColumns; columnCount++)
			if (GetColumnWidth(width, columnCount) < minColumnWidth)
				return columnCount - 1;

		return maxColumns;
	}

	/// <summary>
	/// Gets the column width for a specific column count.
	/// </summary>
	/// <param name="width">The available width.</param>
	/// <param name="columnCount">The number of columns.</param>
	/// <returns>The column width.</returns>
	private double GetColumnWidth(double width, int columnCount)
	{
		// Subtracts the gaps between columns, then splits the rest evenly; clamped at 0 when the
		// gaps exceed the width.
		return Math.Max(0, (width - (columnCount - 1) * this.HorizontalSpacing) / columnCount);
	}

	/// <summary>
	/// Gets the measure used to measure the controls for the columns.
	/// </summary>
	/// <param name="width">The available width.</param>
	/// <param name="controls">The collection of controls.</param>
	/// <param name="columnCount">The number of columns.</param>
	/// <param name="horizontalSpacing">The horizontal spacing.</param>
	/// <param name="verticalSpacing">The vertical spacing.</param>
	/// <returns>The measure.</returns>
	private Size GetMeasure(double width, global::Avalonia.Controls.Controls controls, int columnCount, double horizontalSpacing, double verticalSpacing)
	{
		var columnWidth = GetColumnWidth(width, columnCount);
		// Starts from MinColumnWidth so the desired width never reports columns narrower than the
		// minimum.
		var maxChildWidth = this.MinColumnWidth;
		var accumulatedChildHeights = 0.0;
		var visibleCount = controls.Count(x => x.IsVisible);

		foreach (var control in controls)
		{
			// Children are measured at the column width with unbounded height, so each reports the
			// height it needs at that width.
			control.Measure(new Size(columnWidth, double.PositiveInfinity));
			maxChildWidth = Math.Max(maxChildWidth, control.DesiredSize.Width);
			accumulatedChildHeights += control.DesiredSize.Height;
		}

		var desiredWidth = (maxChildWidth * columnCount) + (horizontalSpacing * Math.Max(0, columnCount - 1));
		// Single-column height: all children stacked with a gap between each pair. For one column
		// this value is returned as is.
		var desiredHeight = accumulatedChildHeights + (verticalSpacing * (visibleCount - 1));

		// When possible, calculate an ideal desired height since controls will be balanced between columns
		if (columnCount > 1)
		{
			desiredHeight = 0.0;

			// Get the ideal height per column
			var columnIndex = 0;
			var currentColumnHeight = 0.0;
			// Target height per column counts one spacing per child, matching how column heights
			// accumulate below; the floor of 1 keeps the break test from firing while a column is
			// still empty.
			var idealColumnHeight = Math.Max(1, (accumulatedChildHeights + (verticalSpacing * visibleCount)) / columnCount);
			for (var i = 0; i < controls.Count; i++)
			{
				var control = controls[i];
				if (!control.IsVisible)
					continue;

				// Check if this is the last control
				if (currentColumnHeight >= idealColumnHeight || (i > 0 && columnIndex < columnCount - 1 && i == controls.Count - 1))
				{
					// The trailing spacing after a column's last child is not part of its height.
					desiredHeight = Math.Max(desiredHeight, Math.Max(0, currentColumnHeight - verticalSpacing));
					// The last column never advances; all remaining children stack in it.
					if (columnIndex < columnCount - 1)
					{
						columnIndex++;
						currentColumnHeight = 0;
					}
				}

				currentColumnHeight += control.DesiredSize.Height + verticalSpacing;
			}
			// Accounts for the final column, which the loop never closes.
			desiredHeight = Math.Max(desiredHeight, Math.Max(0, currentColumnHeight - verticalSpacing));
		}

		return new Size(desiredWidth, desiredHeight);
	}

	/// <summary>
	/// Distributes controls among columns.
	/// </summary>
	/// <param name="maxSize">The max size for the distribution.</param>
	/// <param name="controls">The controls to distribute.</param>
	/// <param name="columnCount">The number of columns.</param>
	/// <param name="horizontalSpacing">The horizontal spacing.</param>
	/// <param name="verticalSpacing">The vertical spacing.</param>
	/// <param name="childBounds">The <see cref="Rect"/> array containing the boundaries for each child.</param>
	/// <returns>The number of columns that were used (which may be less than <paramref name="columnCount"/>).</returns>
	private int DistributeControls(Size maxSize, global::Avalonia.Controls.Controls controls, int columnCount, double horizontalSpacing, double verticalSpacing, Rect[]? childBounds)
	{
		// Distribute controls among columns
		var columnWidth = GetColumnWidth(maxSize.Width, columnCount);
		var columnIndex = 0;
		var currentColumnHeight = 0.0;
		var usedColumnCount = 1;

		for (var i = 0; i < controls.Count; i++)
		{
			var control = controls[i];
			if (!control.IsVisible)
				continue;

			// If not the last column and non-empty and adding another row would exceed the max size
			if (columnIndex < columnCount - 1 && currentColumnHeight > 0 && currentColumnHeight + control.DesiredSize.Height > maxSize.Height)
			{
				usedColumnCount++; // Track the used column count
				columnIndex++;
				currentColumnHeight = 0;
			}

			// The last column is pinned to the right edge so rounding in earlier columns never
			// leaves a gap or overflow on the right.
			var controlX = (columnIndex == columnCount - 1)
				? maxSize.Width - columnWidth
				: Math.Round(columnIndex * (columnWidth + horizontalSpacing), MidpointRounding.AwayFromZero);

			// A null array means only the used column count is wanted, as during measure.
			if (childBounds != null)
				childBounds[i] = new Rect(controlX, currentColumnHeight, columnWidth, control.DesiredSize.Height);
			currentColumnHeight += control.DesiredSize.Height + verticalSpacing;
		}

		return usedColumnCount;
	}

	/// <inheritdoc/>
	protected override Size ArrangeOverride(Size finalSize)
	{
		var children = this.Children;
		var horizontalSpacing = this.HorizontalSpacing;
		var verticalSpacing = this.VerticalSpacing;
		var calculatedColumnCount = GetColumnCount(finalSize.Width, children.Count(x => x.IsVisible));
		var childBounds = new Rect[children.Count];
		// Distribution is bounded by the final height, so children may fit in fewer columns than
		// calculated.
		var columnCount = DistributeControls(finalSize, children, calculatedColumnCount, horizontalSpacing, verticalSpacing, childBounds);
		if (this.CanRemoveEmptyColumns && columnCount < calculatedColumnCount)
			DistributeControls(finalSize, children, columnCount, horizontalSpacing, verticalSpacing, childBounds);

		// Arrange controls
		for (var i = 0; i < children.Count; i++)
			children[i].Arrange(childBounds[i]);

		return finalSize;
	}

	/// <summary>
	/// Gets or sets a value indicating whether empty columns can be removed.
	/// </summary>
	public bool CanRemoveEmptyColumns
	{
		get => GetValue(CanRemoveEmptyColumnsProperty);
		set => SetValue(CanRemoveEmptyColumnsProperty, value);
	}

	/// <summary>
	/// Gets or sets the horizontal spacing between columns.
	/// </summary>
	/// <value>The horizontal spacing between columns. The default is 0.</value>
	public double HorizontalSpacing
	{
		get => GetValue(HorizontalSpacingProperty);
		set => SetValue(HorizontalSpacingProperty, value);
	}

	/// <summary>
	/// Gets or sets the minimum width of each column.
	/// </summary>
	/// <value>The minimum width of each column. The default is 0.</value>
	public double MinColumnWidth
	{
		get => GetValue(MinColumnWidthProperty);
		set => SetValue(MinColumnWidthProperty, value);
	}

	/// <summary>
	/// Gets or sets the maximum number of columns.
	/// </summary>
	/// <value>The maximum number of columns. The default is 2.</value>
	public int MaxColumnCount
	{
		get => GetValue(MaxColumnCountProperty);
		set => SetValue(MaxColumnCountProperty, value);
	}

	/// <inheritdoc/>
	protected override Size MeasureOverride(Size availableSize)
	{
		var children = this.Children;
		var horizontalSpacing = this.HorizontalSpacing;
		var verticalSpacing = this.VerticalSpacing;
		var calculatedColumnCount = GetColumnCount(availableSize.Width, children.Count(x => x.IsVisible));

		// Measure height is an estimate of balanced columns; it is then used as the height limit
		// to test how many columns are actually filled.
		var measure = GetMeasure(availableSize.Width, children, calculatedColumnCount, horizontalSpacing, verticalSpacing);
		var desiredHeight = measure.Height;
		if (this.CanRemoveEmptyColumns)
		{
			// Update the calculated column count if empty columns can be removed
			var usedColumnCount = DistributeControls(
				new Size(availableSize.Width, desiredHeight),
				children,
				calculatedColumnCount,
				horizontalSpacing,
				verticalSpacing,
				null);
			if (usedColumnCount < calculatedColumnCount)
				measure = GetMeasure(availableSize.Width, children, usedColumnCount, horizontalSpacing, verticalSpacing);
		}

		return measure;
	}

	/// <summary>
	/// Gets or sets the vertical spacing between rows.
	/// </summary>
	/// <value>The vertical spacing between rows. The default is 0.</value>
	public double VerticalSpacing
	{
		get => GetValue(VerticalSpacingProperty);
		set => SetValue(VerticalSpacingProperty, value);
	}
}
