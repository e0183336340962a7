using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.LogicalTree;
using Avalonia.Metadata;
using QuaneniaSoftware.Properties.Fundamentals;
using QuaneniaSoftware.UI.Avalonia.Themes;

namespace QuaneniaSoftware.UI.Avalonia.Controls
{
	/// <summary>
	/// Represents a group of <see cref="SettingsCard" /> and <see cref="SettingsExpander" /> items.
	/// </summary>
	[TemplatePart("PART_DescriptionPresenter", typeof(ContentPresenter))]
	[TemplatePart("PART_HeaderPresenter", typeof(ContentPresenter))]
	[TemplatePart("PART_ItemsPresenter", typeof(ItemsPresenter))]
	public class SettingsGroup : ItemsControl
	{
		/// <summary>
		/// Content shown in PART_DescriptionPresenter; setting it re-coerces IsDescriptionVisible.
		/// </summary>
		public static readonly StyledProperty<object?> DescriptionProperty =
			AvaloniaProperty.Register<SettingsGroup, object?>(nameof(Description));

		public static readonly StyledProperty<IDataTemplate?> DescriptionTemplateProperty =
			AvaloniaProperty.Register<SettingsGroup, IDataTemplate?>(nameof(DescriptionTemplate));

		public static readonly StyledProperty<object?> HeaderProperty =
			AvaloniaProperty.Register<SettingsGroup, object?>(nameof(Header));

		public static readonly StyledProperty<IDataTemplate?> HeaderTemplateProperty =
			AvaloniaProperty.Register<SettingsGroup, IDataTemplate?>(nameof(HeaderTemplate));

		/// <summary>
		/// Shares the theme-wide animation property, so a value set on an ancestor through that
		/// property can apply here too.
		/// </summary>
		public static readonly StyledProperty<bool> IsAnimationEnabledProperty =
			ThemeProperties.IsAnimationEnabledProperty.AddOwner<SettingsGroup>();

		/// <summary>
		/// The default null means visibility is derived from Description; see the coerce callback.
		/// </summary>
		public static readonly StyledProperty<bool?> IsDescriptionVisibleProperty =
			AvaloniaProperty.Register<SettingsGroup, bool?>(
				nameof(IsDescriptionVisible),
				default(bool?),
				false,
				global::Avalonia.Data.BindingMode.OneWay,
				null,
				IsDescriptionVisibleCoerceCallback);

		/// <summary>
		/// The default null means visibility is derived from Header.
		/// </summary>
		public static readonly StyledProperty<bool?> IsHeaderVisibleProperty =
			AvaloniaProperty.Register<SettingsGroup, bool?>(
				nameof(IsHeaderVisible),
				default(bool?),
				false,
				global::Avalonia.Data.BindingMode.OneWay,
				null,
				IsHeaderVisibleCoerceCallback);

		/// <summary>
		/// The default null means visibility is derived from ItemsFooter.
		/// </summary>
		public static readonly StyledProperty<bool?> IsItemsFooterVisibleProperty =
			AvaloniaProperty.Register<SettingsGroup, bool?>(
				nameof(IsItemsFooterVisible),
				default(bool?),
				false,
				global::Avalonia.Data.BindingMode.OneWay,
				null,
				IsItemsFooterVisibleCoerceCallback);

		/// <summary>
		/// The default null means visibility is derived from ItemsHeader.
		/// </summary>
		public static readonly StyledProperty<bool?> IsItemsHeaderVisibleProperty =
			AvaloniaProperty.Register<SettingsGroup, bool?>(
				nameof(IsItemsHeaderVisible),
				default(bool?),
				false,
				global::Avalonia.Data.BindingMode.OneWay,
				null,
				IsItemsHeaderVisibleCoerceCallback);

		public static readonly StyledProperty<object?> ItemsFooterProperty =
			AvaloniaProperty.Register<SettingsGroup, object?>(nameof(ItemsFooter));

		public static readonly StyledProperty<IDataTemplate?> ItemsFooterTemplateProperty =
			AvaloniaProperty.Register<SettingsGroup, IDataTemplate?>(nameof(ItemsFooterTemplate));

		public static readonly StyledProperty<object?> ItemsHeaderProperty =
			AvaloniaProperty.Register<SettingsGroup, object?>(nameof(ItemsHeader));

		public static readonly StyledProperty<IDataTemplate?> ItemsHeaderTemplateProperty =
			AvaloniaProperty.Register<SettingsGroup, IDataTemplate?>(nameof(ItemsHeaderTemplate));

		public static readonly StyledProperty<double> SpacingProperty =
			AvaloniaProperty.Register<SettingsGroup, double>(nameof(Spacing));

		// A dictionary of control parts, keyed by name
		private readonly Dictionary<string, ContentPresenter> controlParts = new();

		/// <summary>
		/// Initializes static members of the <see cref="SettingsGroup"/> class.
		/// </summary>
		static SettingsGroup()
		{
			// The visibility properties are only coerced when they are set, so each content change
			// must force a re-coerce. Otherwise, setting Description after a null
			// IsDescriptionVisible would leave the old automatic result in place.
			DescriptionProperty.Changed.AddClassHandler<SettingsGroup>((control, _) =>
				control.CoerceValue(IsDescriptionVisibleProperty));

			HeaderProperty.Changed.AddClassHandler<SettingsGroup>((control, _) =>
				control.CoerceValue(IsHeaderVisibleProperty));

			ItemsHeaderProperty.Changed.AddClassHandler<SettingsGroup>((control, _) =>
				control.CoerceValue(IsItemsHeaderVisibleProperty));

			ItemsFooterProperty.Changed.AddClassHandler<SettingsGroup>((control, _) =>
				control.CoerceValue(IsItemsFooterVisibleProperty));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SettingsGroup"/> class.
		/// </summary>
		public SettingsGroup()
		{
			// Runs on every construction, before any property is used.
			AssemblyInfo.Instance.ValidateLicense(this);
		}

		/// <summary>
		/// Coerces values.
		/// </summary>
		private void CoerceValues()
		{
			CoerceValue(IsDescriptionVisibleProperty);
			CoerceValue(IsHeaderVisibleProperty);
			CoerceValue(IsItemsHeaderVisibleProperty);
			CoerceValue(IsItemsFooterVisibleProperty);
		}

		/// <summary>
		/// Checks if any value is not null.
		/// </summary>
		/// <param name="obj">The control being checked.</param>
		/// <param name="value">A value indicating whether a control object is visible.</param>
		private static bool? IsDescriptionVisibleCoerceCallback(
			AvaloniaObject obj,
			bool? value)
		{
			// A null request means "automatic", so visibility follows whether Description has
			// content; an explicit true or false is kept as set, even when Description is null.
			if ((obj is SettingsGroup settingsGroup) && !value.HasValue)
				return NotNull(settingsGroup.Description);

			return value;
		}

		/// <summary>
		/// Checks if any value is not null.
		/// </summary>
		/// <param name="obj">The control being checked.</param>
		/// <param name="value">A value indicating whether a control object is visible.</param>
		private static bool? IsHeaderVisibleCoerceCallback(
			AvaloniaObject obj,
			bool? value)
		{
			// Same rule as the description: null IsHeaderVisible shows the header only when Header
			// is non-null, while an explicit value overrides that.
			if ((obj is SettingsGroup settingsGroup) && !value.HasValue)
				return NotNull(settingsGroup.Header);

			return value;
		}

		/// <summary>
		/// Checks if any value is not null.
		/// </summary>
		/// <param name="obj">The control being checked.</param>
		/// <param name="value">A value indicating whether a control object is visible.</param>
		private static bool? IsItemsFooterVisibleCoerceCallback(
			AvaloniaObject obj,
			bool? value)
		{
			// Null IsItemsFooterVisible resolves to whether ItemsFooter is non-null; an explicit
			// true or false is returned unchanged.
			if ((obj is SettingsGroup settingsGroup) && !value.HasValue)
				return NotNull(settingsGroup.ItemsFooter);

			return value;
		}

		/// <summary>
		/// Checks if any value is not null.
		/// </summary>
		/// <param name="obj">The control being checked.</param>
		/// <param name="value">A value indicating whether a control object is visible.</param>
		private static bool? IsItemsHeaderVisibleCoerceCallback(
			AvaloniaObject obj,
			bool? value)
		{
			// Null IsItemsHeaderVisible resolves to whether ItemsHeader is non-null; an explicit
			// true or false is returned unchanged.
			if ((obj is SettingsGroup settingsGroup) && !value.HasValue)
				return NotNull(settingsGroup.ItemsHeader);

			return value;
		}

		/// <summary>
		/// Re-links a templated presenter's child into this control's logical tree. This runs again
		/// on every template application, so the old part must be detached first or its child would
		/// stay a logical child and keep raising events here.
		/// </summary>
		private void ProcessControlPart(
			INameScope nameScope,
			string partName)
		{
			// If the part previously existed
			if (this.controlParts.TryGetValue(partName, out var oldPart))
			{
				// Detach the old part
				if (oldPart != null)
				{
					// Removes the previous child before the part is dropped, so the logical tree
					// never holds children from a discarded template.
					if (oldPart.Child is ILogical oldChild)
						LogicalChildren.Remove(oldChild);
					// Unhooks the handler so a replaced presenter no longer updates this control's
					// logical children.
					oldPart.PropertyChanged -= this.OnControlPart_PropertyChanged;
				}
				this.controlParts.Remove(partName);
			}

			// Get the new part
			var newPart = nameScope.Find<ContentPresenter>(partName);

			// A template without this part is allowed; the part is then simply not tracked.
			if (newPart is not null)
			{
				// The child that already exists must be added now, because the handler below only
				// sees later changes to Child.
				if (newPart.Child is { } child)
					LogicalChildren.Add(child);
				newPart.PropertyChanged += this.OnControlPart_PropertyChanged;

				this.controlParts[partName] = newPart;
			}
		}

		private static bool NotNull(
			object? item,
			bool ignoreEmptyStrings = false)
		{
			// Only null counts as missing by default, so an empty string still shows its part.
			// Empty strings count as missing only when ignoreEmptyStrings is true.
			return item switch
			{
				string s when ignoreEmptyStrings => !string.IsNullOrEmpty(s),
				{ } => true,
				_ => false,
			};
		}

		/// <summary>
		/// Handles the PropertyChanged event of the part control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="AvaloniaPropertyChangedEventArgs"/> instance containing the event data.</param>
		private void OnControlPart_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
		{
			// Keeps the logical tree in step when a presenter swaps its child, for example after
			// Header or Description changes. Removing first and then adding means a replaced child
			// is never listed twice.
			if (e.Property == ContentPresenter.ChildProperty)
			{
				if (e.OldValue is ILogical oldLogical)
					LogicalChildren.Remove(oldLogical);

				if (e.NewValue is ILogical newLogical)
					LogicalChildren.Add(newLogical);
			}
		}

		/// <summary>
		/// Creates or identifies the element that is used to display the given item.
		/// </summary>
		/// <param name="item">The item</param>
		/// <param name="index">The index of the item.</param>
		/// <param name="recycleKey">The recycle key.</param>
		/// <returns>The element that is used to display the given item.</returns>
		protected override Control CreateContainerForItemOverride(object item, int index, object? recycleKey)
		{
			// Items that need a container are always wrapped in a SettingsCard, whatever their
			// type or index.
			return new SettingsCard();
		}

		/// <summary>
		/// Gets or sets the object that provides the description of the item.
		/// </summary>
		[DependsOn(nameof(DescriptionTemplate))]
		public object? Description
		{
			get => GetValue(DescriptionProperty);
			set => SetValue(DescriptionProperty, value);
		}

		/// <summary>
		/// Gets or sets the template used to display the description of the item.
		/// </summary>
		public IDataTemplate? DescriptionTemplate
		{
			get => this.GetValue(DescriptionTemplateProperty);
			set => this.SetValue(DescriptionTemplateProperty, value);
		}

		/// <summary>
		/// Gets or sets the object that provides the header of the item.
		/// </summary>
		[DependsOn(nameof(HeaderTemplate))]
		public object? Header
		{
			get => GetValue(HeaderProperty);
			set => SetValue(HeaderProperty, value);
		}

		/// <summary>
		/// Gets or sets the template used to display the header of the item.
		/// </summary>
		public IDataTemplate? HeaderTemplate
		{
			get => this.GetValue(HeaderTemplateProperty);
			set => this.SetValue(HeaderTemplateProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether animation is enabled.
		/// </summary>
		public bool IsAnimationEnabled
		{
			get => this.GetValue(IsAnimationEnabledProperty);
			set => this.SetValue(IsAnimationEnabledProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether the description is visible.
		/// </summary>
		public bool? IsDescriptionVisible
		{
			get => GetValue(IsDescriptionVisibleProperty);
			set => SetValue(IsDescriptionVisibleProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether the header is visible.
		/// </summary>
		public bool? IsHeaderVisible
		{
			get => GetValue(IsHeaderVisibleProperty);
			set => SetValue(IsHeaderVisibleProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether the Items footer is visible.
		/// </summary>
		public bool? IsItemsFooterVisible
		{
			get => GetValue(IsItemsFooterVisibleProperty);
			set => SetValue(IsItemsFooterVisibleProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether the Items header is visible.
		/// </summary>
		public bool? IsItemsHeaderVisible
		{
			get => GetValue(IsItemsHeaderVisibleProperty);
			set => SetValue(IsItemsHeaderVisibleProperty, value);
		}

		/// <summary>
		/// Gets or sets the object that provides the footer for items in the group.
		/// </summary>
		[DependsOn(nameof(ItemsFooterTemplate))]
		public object? ItemsFooter
		{
			get => GetValue(ItemsFooterProperty);
			set => SetValue(ItemsFooterProperty, value);
		}

		/// <summary>
		/// Gets or sets the template used to display the footer for items in the group.
		/// </summary>
		public IDataTemplate? ItemsFooterTemplate
		{
			get => this.GetValue(ItemsFooterTemplateProperty);
			set => this.SetValue(ItemsFooterTemplateProperty, value);
		}

		/// <summary>
		/// Gets or sets the object that provides the header for items in the group.
		/// </summary>
		[DependsOn(nameof(ItemsHeaderTemplate))]
		public object? ItemsHeader
		{
			get => GetValue(ItemsHeaderProperty);
			set => SetValue(ItemsHeaderProperty, value);
		}

		/// <summary>
		/// Gets or sets the template used to display the header for items in the group.
		/// </summary>
		public IDataTemplate? ItemsHeaderTemplate
		{
			get => this.GetValue(ItemsHeaderTemplateProperty);
			set => this.SetValue(ItemsHeaderTemplateProperty, value);
		}

		/// <summary>
		/// Determines if a given object is (or should be treated as) a container.
		/// </summary>
		/// <param name="item">The object.</param>
		/// <param name="index">The index of the item.</param>
		/// <param name="recycleKey">The object that identifies the recycle key.</param>
		/// <returns>A value that indicates whether the object is a container.</returns>
		protected override bool NeedsContainerOverride(object item, int index, out object? recycleKey)
		{
			// The same recycleKey variable receives the result of each check in turn.
			return NeedsContainer<SettingsCard>(item, out recycleKey) &&
				NeedsContainer<SettingsExpander>(item, out recycleKey);
		}

		/// <summary>
		/// Invoked when the control template is applied.
		/// </summary>
		/// <param name="e">Details about the event.</param>
		protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
		{
			base.OnApplyTemplate(e);

			// Re-applies the automatic visibility rules before the template parts are read, so a
			// template that binds to the Is*Visible properties sees values resolved from the
			// current content.
			this.CoerceValues();

			// Only the description and header presenters are tracked; the items header and footer
			// presenters are not linked into the logical tree here.
			this.ProcessControlPart(e.NameScope, "PART_DescriptionPresenter");
			this.ProcessControlPart(e.NameScope, "PART_HeaderPresenter");
		}

		/// <summary>
		/// Creates the AutomationPeer.
		/// </summary>
		/// <returns>An instance of the <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers.SettingsGroupAutomationPeer"/> type.</returns>
		protected override global::Avalonia.Automation.Peers.AutomationPeer? OnCreateAutomationPeer()
		{
			return new QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers.SettingsGroupAutomationPeer(this);
		}

		/// <summary>
		/// Gets or sets the vertical spacing between items.
		/// </summary>
		public double Spacing
		{
			get => this.GetValue(SpacingProperty);
			set => this.SetValue(SpacingProperty, value);
		}

		/// <summary>
		/// Returns a <see cref="string"/> that represents the current <see cref="object"/>.
		/// </summary>
		/// <returns>A <see cref="string"/> that represents the current <see cref="object"/>.</returns>
		public override string ToString()
		{
			// The result has the form "Namespace.SettingsGroup[Header='General']". A null Header
			// gives "[Header='']".
			return this.GetType().FullName + "[Header='" + this.Header?.ToString() + "']";
		}
	}
}
