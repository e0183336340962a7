using System;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Themes;
using QuaneniaSoftware.UI.Avalonia;
using QuaneniaSoftware.Properties.Fundamentals;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Controls;
using Avalonia.Media;
namespace QuaneniaSoftware.UI.Avalonia.Controls
{
	/// <summary>
	/// Represents a badge overlay.
	/// </summary>
	[TemplatePart(Name = "PART_RootContent", Type = typeof(Visual))]
	[PseudoClasses(":dot")]
	[PseudoClasses(":hide", ":show")]
	public class Badge : ContentControl
	{
		/// <summary>
		/// Identifies the DotLength dependency property.
		/// </summary>
		public static readonly StyledProperty<double> DotLengthProperty = AvaloniaProperty.Register<Badge, double>(nameof(DotLength), 8d);

		/// <summary>
		/// Identifies the IsActive dependency property.
		/// </summary>
		public static readonly StyledProperty<bool> IsActiveProperty = AvaloniaProperty.Register<Badge, bool>(nameof(IsActive), true);

		/// <summary>
		/// Identifies the IsAnimationEnabled dependency property.
		/// </summary>
		public static readonly StyledProperty<bool> IsAnimationEnabledProperty = ThemeProperties.IsAnimationEnabledProperty.AddOwner<Badge>();

		/// <summary>
		/// Identifies the Kind dependency property.
		/// </summary>
		public static readonly StyledProperty<BadgeKind> KindProperty = AvaloniaProperty.Register<Badge, BadgeKind>(nameof(Kind), BadgeKind.Default);

		/// <summary>
		/// Null means the host's visibility is unknown, and coercion then treats the host as
		/// visible.
		/// </summary>
		private bool? _isAdornedElementVisible;
		private Visual? _adornedElementRoot;

		/// <summary>
		/// Gets or sets the value indicating whether the adorned element is visible.
		/// </summary>
		internal bool? IsAdornedElementVisible
		{
			get => _isAdornedElementVisible;
			set
			{
				// Coercion is repeated only on a real change, so writing the same value again does
				// no work.
				if (!Nullable.Equals(_isAdornedElementVisible, value))
				{
					_isAdornedElementVisible = value;
					this.CoerceValue(Visual.IsVisibleProperty);
				}
			}
		}

		/// <summary>
		/// The effective visibility is requested visibility AND IsActive AND host visible, where an
		/// unknown host counts as visible. For example, with IsActive false the badge is hidden
		/// even if IsVisible is set true.
		/// </summary>
		private static bool CoerceIsVisible(AvaloniaObject d, bool baseValue)
			=> d is Badge badge 
				? badge.IsAdornedElementVisible ?? true
					? baseValue
						? badge.IsActive
						: false
					: false
				: baseValue;

		static Badge()
		{
			// Coercion is attached to IsVisible for Badge only; other controls keep their normal
			// visibility behaviour.
			Visual.IsVisibleProperty.OverrideMetadata(
				typeof(Badge),
				new StyledPropertyMetadata<bool>(coerce : CoerceIsVisible));

			KindProperty.Changed.AddClassHandler<Badge>((x, e) => x.UpdatePseudoClasses());
			ContentProperty.Changed.AddClassHandler<Badge>((x, e) => x.UpdatePseudoClasses());
			ContentTemplateProperty.Changed.AddClassHandler<Badge>((x, e) => x.UpdatePseudoClasses());
			// Activation re-coerces IsVisible before the :show pseudo-class is set, so the show
			// styles act on a badge that is already visible. Deactivation only sets :hide and
			// leaves the coerced IsVisible until the next coercion, which lets hide styles run
			// first.
			IsActiveProperty.Changed.AddClassHandler<Badge>((x, e) =>
				{
					if (e.GetNewValue<bool>())
					{
						x.CoerceValue(Visual.IsVisibleProperty);
						x.ShowBadge();
					}
					else
					{
						x.HideBadge();
					}
				});
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Badge"/> class.
		/// </summary>
		public Badge()
		{
			// Runs before any other setup in the constructor.
			QuaneniaSoftware.Properties.Fundamentals.AssemblyInfo.Instance.ValidateLicense(this);
			// Sets :dot at construction so styles are correct even before a template is applied.
			this.UpdatePseudoClasses();
		}

		private void HideBadge()
		{
			PseudoClasses.Set(":hide", true);
			PseudoClasses.Set(":show", false);
		}

		private void OnAdornedElementRootPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
		{
			// Only changes to the template root's visibility matter here; every other property
			// change is ignored.
			if (e.Property == Visual.IsVisibleProperty)
				this.CoerceValue(Visual.IsVisibleProperty);
		}

		/// <summary>
		/// Gets or sets the root visual of the template content.
		/// </summary>
		private Visual? AdornedElementRoot
		{
			get => _adornedElementRoot;
			set
			{
				// Unsubscribes from the old root before the new one is stored, so replacing the
				// template never leaves a handler on a stale visual.
				if (_adornedElementRoot != null)
					_adornedElementRoot.PropertyChanged -= OnAdornedElementRootPropertyChanged;

				_adornedElementRoot = value;

				if (_adornedElementRoot != null)
					_adornedElementRoot.PropertyChanged += OnAdornedElementRootPropertyChanged;
			}
		}

		private void ShowBadge()
		{
			PseudoClasses.Set(":show", true);
			PseudoClasses.Set(":hide", false);
		}

		private void UpdatePseudoClasses()
		{
			// In Default mode a dot is shown only when there is no content and no content
			// template.
			var isDot = Kind switch
			{
				BadgeKind.Dot => true,
				BadgeKind.Content => false,
				_ => Content == null && ContentTemplate == null,
			};
			PseudoClasses.Set(":dot", isDot);
		}
		
		/// <summary>
		/// Coerces all elements.
		/// </summary>
		protected virtual void CoerceAllProperties()
		{
			this.CoerceValue(Visual.IsVisibleProperty);
		}
		
		/// <summary>
		/// Gets or sets the length of badge dot.
		/// </summary>
		public double DotLength
		{
			get => GetValue(DotLengthProperty);
			set => SetValue(DotLengthProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether the badge is shown.
		/// </summary>
		/// <value>
		/// <see langword="true" /> if the badge is shown; otherwise, <see langword="false" />.
		/// </value>
		public bool IsActive
		{
			get => GetValue(IsActiveProperty);
			set => SetValue(IsActiveProperty, value);
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether animation is enabled.
		/// </summary>
		public bool IsAnimationEnabled
		{
			get => GetValue(IsAnimationEnabledProperty);
			set => SetValue(IsAnimationEnabledProperty, value);
		}
		
		/// <summary>
		/// Gets or sets the badge kind.
		/// </summary>
		public BadgeKind Kind
		{
			get => GetValue(KindProperty);
			set => SetValue(KindProperty, value);
		}
		
		/// <inheritdoc/>
		protected override Size MeasureOverride(Size availableSize)
		{
			var result = base.MeasureOverride(availableSize);
			// Only the dot look is forced to be square, widening to the height when the width is
			// smaller. For example, a 4×8 measure becomes 8×8. Content badges keep their measured
			// size.
			if (PseudoClasses.Contains(":dot"))
			{
				if (result.Width < result.Height)
				{
					// Enforce square shape
					return result.WithWidth(result.Height);
				}
			}
			
			return result;
		}

		/// <inheritdoc/>
		protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
		{
			base.OnApplyTemplate(e);

			// The template has just changed, so visibility is re-coerced and the pseudo-classes
			// are refreshed before the new root is watched.
			CoerceAllProperties();
			
			UpdatePseudoClasses();
			
			// Get throws if the template has no PART_RootContent.
			AdornedElementRoot = e.NameScope.Get<Visual>("PART_RootContent");
		}

		/// <summary>
		/// Creates the <see cref="AutomationPeer" /> for this control.
		/// </summary>
		/// <returns><see cref="QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers.BadgeAutomationPeer" />.</returns>
		protected override AutomationPeer OnCreateAutomationPeer() => new QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers.BadgeAutomationPeer(this);

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>A string that represents the current object.</returns>
		public override string ToString()
			=> $"{GetType().FullName}[{nameof(Kind)}='{Kind}']";
	}
}
