using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Metadata;
using System;
using System.Collections.Generic;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Themes;

namespace QuaneniaSoftware.UI.Avalonia.Controls
{
    /// <summary>
    /// Represents a component that provides a standardized mechanism for displaying
    /// an expandable list of <see cref="SettingsCard" /> items.
    /// </summary>
    [TemplatePart("PART_ItemsHeaderPresenter", typeof(ContentPresenter))]
    [TemplatePart("PART_ItemsPresenter", typeof(ItemsPresenter))]
    [TemplatePart("PART_ContentPresenter", typeof(ContentPresenter))]
    [TemplatePart("PART_ItemsFooterPresenter", typeof(ContentPresenter))]
    [TemplatePart("PART_HeaderIconPresenter", typeof(ContentPresenter))]
    [TemplatePart("PART_HeaderPresenter", typeof(ContentPresenter))]
    [TemplatePart("PART_DescriptionPresenter", typeof(ContentPresenter))]
    [PseudoClasses(":expanded", ":wrapped")]
    public class SettingsExpander : ItemsControl
    {
        static SettingsExpander()
        {
            // HasContent follows Content directly and tests only for null. It does not use the
            // empty-string rule, so Content = "" still counts as content.
            ContentProperty.Changed.AddClassHandler<SettingsExpander>(
                (control, args) => control.HasContent = args.NewValue != null);
            // Each visibility property is coerced again when its source value changes. Without
            // this, an automatic visibility would keep the result computed from the old value.
            DescriptionProperty.Changed.AddClassHandler<SettingsExpander>(
                (control, _) => { control.CoerceValue(IsDescriptionVisibleProperty); });
            HeaderIconProperty.Changed.AddClassHandler<SettingsExpander>(
                (control, _) => { control.CoerceValue(IsHeaderIconVisibleProperty); });
            HeaderProperty.Changed.AddClassHandler<SettingsExpander>(
                (control, _) => control.CoerceValue(IsHeaderVisibleProperty));
            ItemsFooterProperty.Changed.AddClassHandler<SettingsExpander>(
                (control, _) => control.CoerceValue(IsItemsFooterVisibleProperty));
            ItemsHeaderProperty.Changed.AddClassHandler<SettingsExpander>(
                (control, _) => { control.CoerceValue(IsItemsHeaderVisibleProperty); });
            // Pseudo-classes are derived values. They are updated whenever either source property
            // changes, so styles keyed on :expanded or :wrapped stay in step.
            IsExpandedProperty.Changed.AddClassHandler<SettingsExpander>((control, _) => control.UpdatePseudoClasses());
            IsWrappedProperty.Changed.AddClassHandler<SettingsExpander>((control, _) => control.UpdatePseudoClasses());
            // Changing the threshold must coerce IsWrapped again at once, because the width alone
            // would not trigger a new check until the next size change.
            WrapThresholdProperty.Changed.AddClassHandler<SettingsExpander>(
                (control, _) => { control.CoerceValue(IsWrappedProperty); });
        }
        
        /// <summary>
        /// Identifies the <see cref="SettingsExpander.Content" /> dependency property.
        /// </summary>
        public static readonly StyledProperty<object> ContentProperty =
            AvaloniaProperty.Register<SettingsExpander, object>(nameof(SettingsExpander.Content), null);
        /// <summary>
        /// Identifies the <see cref="SettingsExpander.ContentTemplate" /> dependency property.
        /// </summary>
        public static readonly StyledProperty<IDataTemplate> ContentTemplateProperty =
            AvaloniaProperty.Register<SettingsExpander, IDataTemplate>(nameof(SettingsExpander.ContentTemplate), null);
        /// <summary>
        /// Identifies the <see cref="SettingsExpander.Description" /> dependency property.
        /// </summary>
        public static readonly StyledProperty<object> DescriptionProperty =
            AvaloniaProperty.Register<SettingsExpander, object>(nameof(SettingsExpander.Description), null);
        /// <summary>
        /// Identifies the <see cref="SettingsExpander.DescriptionTemplate" /> dependency property.
        /// </summary>
        public static readonly StyledProperty<IDataTemplate> DescriptionTemplateProperty =
            AvaloniaProperty.Register<SettingsExpander, IDataTemplate>(nameof(SettingsExpander.DescriptionTemplate),
                null);
        /// <summary>
        /// Identifies the <see cref="SettingsExpander.HasContent" /> dependency property.
        /// </summary>
        public static readonly DirectProperty<SettingsExpander, bool> HasContentProperty =
            AvaloniaProperty.RegisterDirect<SettingsExpander, bool>(nameof(SettingsExpander.HasContent),
                x => x.HasContent);
        /// <summary>
        /// Identifies the <see cref="SettingsExpander.Header" /> dependency property.
        /// </summary>
        public static readonly StyledProperty<object> HeaderProperty =
            AvaloniaProperty.Register<SettingsExpander, object>(nameof(SettingsExpander.Header), null);
        /// <summary>
        /// Identifies the <see cref="SettingsExpander.HeaderIcon" /> dependency property.
        /// </summary>
        public static readonly StyledProperty<object> HeaderIconProperty =
            AvaloniaProperty.Register<SettingsExpander, object>(nameof(SettingsExpander.HeaderIcon), null);
        /// <summary>
        /// Identifies the <see cref="SettingsExpander.HeaderIconTemplate" /> dependency property.
        /// </summary>
        public static readonly StyledProperty<IDataTemplate> HeaderIconTemplateProperty =
            AvaloniaProperty.Register<SettingsExpander, IDataTemplate>(nameof(SettingsExpander.HeaderIconTemplate),
                null);
        /// <summary>
        /// Identifies the <see cref="SettingsExpander.HeaderTemplate" /> dependency property.
        /// </summary>
        public static readonly StyledProperty<IDataTemplate> HeaderTemplateProperty =
            AvaloniaProperty.Register<SettingsExpander, IDataTemplate>(nameof(SettingsExpander.HeaderTemplate), null);
        /// <summary>
        /// Identifies the <see cref="SettingsExpander.HorizontalContentAlignment" /> dependency property.
        /// </summary>
        public static readonly StyledProperty<HorizontalAlignment> HorizontalContentAlignmentProperty =
            AvaloniaProperty.Register<SettingsExpander, HorizontalAlignment>(
                nameof(SettingsExpander.HorizontalContentAlignment));
        /// <summary>
        /// Identifies the <see cref="SettingsExpander.IsAnimationEnabled" /> dependency property.
        /// </summary>
        public static readonly StyledProperty<bool> IsAnimationEnabledProperty =
            ThemeProperties.IsAnimationEnabledProperty.AddOwner<SettingsExpander>();
        /// <summary>
        /// Identifies the <see cref="SettingsExpander.IsDescriptionVisible" /> dependency property.
        /// </summary>
        public static readonly StyledProperty<bool?> IsDescriptionVisibleProperty =
            AvaloniaProperty.Register<SettingsExpander, bool?>(nameof(SettingsExpander.IsDescriptionVisible), null,
                false, BindingMode.OneWay,
                coerce: (obj, value) => obj is SettingsExpander control && !value.HasValue
                    ? IsValueDefined(control.Description, false)
                    : value);
        /// <summary>
        /// Identifies the <see cref="SettingsExpander.IsExpanded" /> dependency property.
        /// </summary>
        public static readonly StyledProperty<bool> IsExpandedProperty =
            AvaloniaProperty.Register<SettingsExpander, bool>(nameof(SettingsExpander.IsExpanded), false, false,
                BindingMode.TwoWay);
        /// <summary>
        /// Identifies the <see cref="SettingsExpander.IsHeaderIconVisible" /> dependency property.
        /// </summary>
        public static readonly StyledProperty<bool?> IsHeaderIconVisibleProperty =
            AvaloniaProperty.Register<SettingsExpander, bool?>(nameof(SettingsExpander.IsHeaderIconVisible), null,
                false, BindingMode.OneWay,
                coerce: (obj, value) => obj is SettingsExpander control && !value.HasValue
                    ? IsValueDefined(control.HeaderIcon, false)
                    : value);
        /// <summary>
        /// Identifies the <see cref="SettingsExpander.IsHeaderVisible" /> dependency property.
        /// </summary>
        public static readonly StyledProperty<bool?> IsHeaderVisibleProperty =
            AvaloniaProperty.Register<SettingsExpander, bool?>(nameof(SettingsExpander.IsHeaderVisible), null, false,
                BindingMode.OneWay,
                coerce: (obj, value) => obj is SettingsExpander control && !value.HasValue
                    ? IsValueDefined(control.Header, false)
                    : value);
        /// <summary>
        /// Identifies the <see cref="SettingsExpander.IsItemsFooterVisible" /> dependency property.
        /// </summary>
        public static readonly StyledProperty<bool?> IsItemsFooterVisibleProperty =
            AvaloniaProperty.Register<SettingsExpander, bool?>(nameof(SettingsExpander.IsItemsFooterVisible), null,
                false, BindingMode.OneWay,
                coerce: (obj, value) => obj is SettingsExpander control && !value.HasValue
                    ? IsValueDefined(control.ItemsFooter, false)
                    : value);
        /// <summary>
        /// Identifies the <see cref="SettingsExpander.IsItemsHeaderVisible" /> dependency property.
        /// </summary>
        public static readonly StyledProperty<bool?> IsItemsHeaderVisibleProperty =
            AvaloniaProperty.Register<SettingsExpander, bool?>(nameof(SettingsExpander.IsItemsHeaderVisible), null,
                false, BindingMode.OneWay,
                coerce: (obj, value) => obj is SettingsExpander control && !value.HasValue
                    ? IsValueDefined(control.ItemsHeader, false)
                    : value);
        /// <summary>
        /// Identifies the <see cref="SettingsExpander.IsWrapped" /> dependency property.
        /// </summary>
        public static readonly StyledProperty<bool?> IsWrappedProperty =
            AvaloniaProperty.Register<SettingsExpander, bool?>(nameof(SettingsExpander.IsWrapped), null, false,
                BindingMode.TwoWay,
                coerce: (obj, value) => obj is SettingsExpander control && !value.HasValue
                    ? control.Bounds.Width <= control.WrapThreshold
                    : value);
        /// <summary>
        /// Identifies the <see cref="SettingsExpander.ItemsFooter" /> dependency property.
        /// </summary>
        public static readonly StyledProperty<object> ItemsFooterProperty =
            AvaloniaProperty.Register<SettingsExpander, object>(nameof(SettingsExpander.ItemsFooter), null);
        /// <summary>
        /// Identifies the <see cref="SettingsExpander.ItemsFooterTemplate" /> dependency property.
        /// </summary>
        public static readonly StyledProperty<IDataTemplate> ItemsFooterTemplateProperty =
            AvaloniaProperty.Register<SettingsExpander, IDataTemplate>(nameof(SettingsExpander.ItemsFooterTemplate),
                null);
        /// <summary>
        /// Identifies the <see cref="SettingsExpander.ItemsHeader" /> dependency property.
        /// </summary>
        public static readonly StyledProperty<object> ItemsHeaderProperty =
            AvaloniaProperty.Register<SettingsExpander, object>(nameof(SettingsExpander.ItemsHeader), null);
        /// <summary>
        /// Identifies the <see cref="SettingsExpander.ItemsHeaderTemplate" /> dependency property.
        /// </summary>
        public static readonly StyledProperty<IDataTemplate> ItemsHeaderTemplateProperty =
            AvaloniaProperty.Register<SettingsExpander, IDataTemplate>(nameof(SettingsExpander.ItemsHeaderTemplate),
                null);
        /// <summary>
        /// Identifies the <see cref="SettingsExpander.VerticalContentAlignment" /> dependency property.
        /// </summary>
        public static readonly StyledProperty<VerticalAlignment> VerticalContentAlignmentProperty =
            AvaloniaProperty.Register<SettingsExpander, VerticalAlignment>(
                nameof(SettingsExpander.VerticalContentAlignment));
        /// <summary>
        /// Identifies the <see cref="SettingsExpander.WrapThreshold" /> dependency property.
        /// </summary>
        public static readonly StyledProperty<double> WrapThresholdProperty =
            AvaloniaProperty.Register<SettingsExpander, double>(nameof(SettingsExpander.WrapThreshold), 470);
        /// <summary>
        /// Holds the content presenter found for each part name, keyed by that name. Applying a
        /// template again uses these entries to unhook the previous presenter before the new one is
        /// registered. Without this, stale handlers and logical children would build up.
        /// </summary>
        private readonly Dictionary<string, ContentPresenter> presenters = new Dictionary<string, ContentPresenter>();
        private bool hasContent;
        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsExpander" /> class.
        /// </summary>
        public SettingsExpander()
        {
            global::QuaneniaSoftware.Properties.Fundamentals.AssemblyInfo.Instance.ValidateLicense(this);
            // Sets the initial pseudo-classes, because the change handlers do not run for default
            // values.
            UpdatePseudoClasses();
        }
        /// <summary>
        /// Coerces the <see cref="IsDescriptionVisibleProperty" />, <see cref="IsHeaderIconVisibleProperty" />,
        /// <see cref="IsHeaderVisibleProperty" />, <see cref="IsItemsFooterVisibleProperty" />,
        /// <see cref="IsItemsHeaderVisibleProperty" />, and <see cref="IsWrappedProperty" /> properties.
        /// </summary>
        private void CoerceVisibility()
        {
            CoerceValue(IsDescriptionVisibleProperty);
            CoerceValue(IsHeaderIconVisibleProperty);
            CoerceValue(IsHeaderVisibleProperty);
            CoerceValue(IsItemsFooterVisibleProperty);
            CoerceValue(IsItemsHeaderVisibleProperty);
            CoerceValue(IsWrappedProperty);
        }

        /// <summary>
        /// Returns a value indicating whether an object has a value.
        /// </summary>
        /// <param name="value">The object whose value to determine.</param>
        /// <param name="allowEmptyString">
        /// <c>true</c> to allow empty strings to be considered a value; otherwise, <c>false</c>.
        /// </param>
        /// <returns>
        /// <c>true</c> if the value if considered to exist; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsValueDefined(object value, bool allowEmptyString = false)
        {
            // A non-string value counts as defined whenever it is non-null. A string counts only
            // when it is non-empty, unless allowEmptyString is true. So Header = "" leaves the
            // header hidden, while Header = 0 or an empty control shows it. Every caller in this
            // class passes false.
            return value is string str && !allowEmptyString ? !string.IsNullOrEmpty(str) : value != null;
        }
        
        /// <summary>
        /// Processes any <see cref="ContentPresenter" /> templated part.
        /// </summary>
        /// <param name="nameScope">The name scope in which to find the part.</param>
        /// <param name="name">The name of the part.</param>
        private void ProcessContentPresenter(INameScope nameScope, string name)
        {
            // When a template is applied again, the presenter from the previous template is
            // detached first. Its handler is removed and its child is dropped from the logical
            // tree, so the old child never stays parented here.
            if (presenters.TryGetValue(name, out var previousPart))
            {
                previousPart.PropertyChanged -= OnContentPresenterPropertyChanged;
                if (previousPart.Child is { } previousChild)
                    LogicalChildren.Remove(previousChild);
                presenters.Remove(name);
            }

            // A template that omits this part is allowed. In that case the entry stays removed and
            // nothing is hooked up.
            if (nameScope.Find<ContentPresenter>(name) is { } part)
            {
                presenters[name] = part;
                // The presenter may already have built its child before it is registered here.
                // That child is added now, because the property-changed handler only reports later
                // changes.
                if (part.Child is { } child)
                    LogicalChildren.Add(child);
                part.PropertyChanged += OnContentPresenterPropertyChanged;
            }
        }
        
        /// <summary>
        /// Raised when one of the property of a known templated part changes.
        /// </summary>
        private void OnContentPresenterPropertyChanged(object sender, AvaloniaPropertyChangedEventArgs e)
        {
            // Children created by the presenters are made logical children of this expander, so
            // resource and style lookup reach them through the expander. Only changes to Child are
            // tracked. The old child is removed before the new one is added, so a swap never
            // leaves both attached.
            if (e.Property == ContentPresenter.ChildProperty)
            {
                if (e.OldValue is ILogical oldLogical)
                    LogicalChildren.Remove(oldLogical);
                if (e.NewValue is ILogical newLogical)
                    LogicalChildren.Add(newLogical);
            }
        }

        /// <summary>
        /// Updates the <c>:expanded</c> and <c>:wrapped</c> pseudo-class according to the current value of the
        /// <see cref="IsExpanded" /> and <see cref="IsWrapped" /> properties.
        /// </summary>
        private void UpdatePseudoClasses()
        {
            PseudoClasses.Set(":expanded", IsExpanded);
            // IsWrapped is nullable, so the pseudo-class is set only when the value is exactly
            // true. Null or false both clear :wrapped.
            PseudoClasses.Set(":wrapped", IsWrapped == true);
        }

        /// <summary>
        /// When implemented in a derived class, un-prepares a container for an item that is being removed.
        /// </summary>
        /// <param name="container">The container to be removed.</param>
        protected override void ClearContainerForItemOverride(Control container)
        {
            // Undoes exactly the three values set when the container was prepared. This keeps a
            // card from holding bindings to this expander after it is removed or recycled. Any new
            // binding added on the prepare side needs a matching clear here.
            switch (container)
            {
                case SettingsCard control:
                    control.ClearValue(SettingsCard.WrapThresholdProperty);
                    control.ClearValue(BorderBrushProperty);
                    control.ClearValue(ThemeProperty);
                    break;
            }

            base.ClearContainerForItemOverride(container);
        }

        /// <summary>
        /// Gets or sets the contents of the <see cref="SettingsExpander" />.
        /// </summary>
        [DependsOn(nameof(ContentTemplate))]
        public object Content
        {
            get => GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        /// <summary>
        /// Gets or sets the <see cref="IDataTemplate" /> used to display the <see cref="Content" /> of the
        /// <see cref="SettingsExpander" />.
        /// </summary>
        /// <remarks>
        /// <para>
        /// If a non-<see langword="null" /> <see cref="IDataTemplate" /> is provided, it will be used to display
        /// the <see cref="Content" /> of the <see cref="SettingsExpander" />.
        /// </para>
        /// 
        /// <para>
        /// If the <see cref="ContentTemplate" /> is <see langword="null" /> and the <see cref="Content" /> derives
        /// from <see cref="Control" />, it will be presented directly. Otherwise, it will be enclosed in a
        /// <see cref="TextBlock" /> and displayed as text.
        /// </para>
        /// </remarks>
        public IDataTemplate ContentTemplate
        {
            get => GetValue(ContentTemplateProperty);
            set => SetValue(ContentTemplateProperty, value);
        }
        
        /// <summary>
        /// Returns a new <see cref="SettingsCard" /> container.
        /// </summary>
        /// <returns>A new <see cref="SettingsCard" /> container.</returns>
        protected override Control CreateContainerForItemOverride(object item, int index, object recycleKey)
        {
            return new SettingsCard();
        }

        /// <summary>
        /// Gets or sets the text or content displayed in the header of the <see cref="SettingsExpander" />.
        /// </summary>
        [DependsOn(nameof(DescriptionTemplate))]
        public object Description
        {
            get => GetValue(DescriptionProperty);
            set => SetValue(DescriptionProperty, value);
        }

        /// <summary>
        /// Gets or sets the <see cref="IDataTemplate" /> used to display the <see cref="Description" /> of the
        /// <see cref="SettingsExpander" />.
        /// </summary>
        /// <remarks>
        /// <para>
        /// If a non-<see langword="null" /> <see cref="IDataTemplate" /> is provided, it will be used to display
        /// the <see cref="Description" /> of the <see cref="SettingsExpander" />.
        /// </para>
        /// 
        /// <para>
        /// If the <see cref="DescriptionTemplate" /> is <see langword="null" /> and the <see cref="Description" />
        /// derives from <see cref="Control" />, it will be presented directly. Otherwise, it will be enclosed in a
        /// <see cref="TextBlock" /> and displayed as text.
        /// </para>
        /// </remarks>
        public IDataTemplate DescriptionTemplate
        {
            get => GetValue(DescriptionTemplateProperty);
            set => SetValue(DescriptionTemplateProperty, value);
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="Content" /> property has been assigned.
        /// </summary>
        internal bool HasContent
        {
            get => hasContent;
            private set => SetAndRaise(HasContentProperty, ref hasContent, value);
        }

        /// <summary>
        /// Gets or sets the text or content displayed in the header of the <see cref="SettingsExpander" />.
        /// </summary>
        [DependsOn(nameof(HeaderTemplate))]
        public object Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        /// <summary>
        /// Gets or sets the text or content displayed in the icon area of the header of the
        /// <see cref="SettingsExpander" />.
        /// </summary>
        [DependsOn(nameof(HeaderIconTemplate))]
        public object HeaderIcon
        {
            get => GetValue(HeaderIconProperty);
            set => SetValue(HeaderIconProperty, value);
        }
        /// <summary>
        /// Gets or sets the <see cref="IDataTemplate" /> used to display the <see cref="HeaderIcon" /> of the
        /// <see cref="SettingsExpander" />.
        /// </summary>
        /// <remarks>
        /// <para>
        /// If a non-<see langword="null" /> <see cref="IDataTemplate" /> is provided, it will be used to display
        /// the <see cref="HeaderIcon" /> of the <see cref="SettingsExpander" />.
        /// </para>
        /// 
        /// <para>
        /// If the <see cref="HeaderIconTemplate" /> is <see langword="null" /> and the <see cref="HeaderIcon" />
        /// derives from <see cref="Control" />, it will be presented directly. Otherwise, it will be enclosed in a
        /// <see cref="TextBlock" /> and displayed as text.
        /// </para>
        /// </remarks>
        public IDataTemplate HeaderIconTemplate
        {
            get => GetValue(HeaderIconTemplateProperty);
            set => SetValue(HeaderIconTemplateProperty, value);
        }
        /// <summary>
        /// Gets or sets the <see cref="IDataTemplate" /> used to display the <see cref="Header" /> of the
        /// <see cref="SettingsExpander" />.
        /// </summary>
        /// <remarks>
        /// <para>
        /// If a non-<see langword="null" /> <see cref="IDataTemplate" /> is provided, it will be used to display
        /// the <see cref="Header" /> of the <see cref="SettingsExpander" />.
        /// </para>
        /// 
        /// <para>
        /// If the <see cref="HeaderTemplate" /> is <see langword="null" /> and the <see cref="Header" />
        /// derives from <see cref="Control" />, it will be presented directly. Otherwise, it will be enclosed in a
        /// <see cref="TextBlock" /> and displayed as text.
        /// </para>
        /// </remarks>
        public IDataTemplate HeaderTemplate
        {
            get => GetValue(HeaderTemplateProperty);
            set => SetValue(HeaderTemplateProperty, value);
        }

        /// <summary>
        /// Gets or sets the horizontal alignment of <see cref="Header" />, <see cref="ItemsHeader" />,
        /// <see cref="ItemsFooter" />, and <see cref="Content" /> of the current <see cref="SettingsExpander" />.
        /// </summary>
        public HorizontalAlignment HorizontalContentAlignment
        {
            get => GetValue(HorizontalContentAlignmentProperty);
            set => SetValue(HorizontalContentAlignmentProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether to animate the current <see cref="SettingsExpander" />.
        /// </summary>
        public bool IsAnimationEnabled
        {
            get => GetValue(IsAnimationEnabledProperty);
            set => SetValue(IsAnimationEnabledProperty, value);
        }
        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="Description" /> property should be displayed in the
        /// <see cref="SettingsExpander" />.
        /// </summary>
        public bool? IsDescriptionVisible
        {
            get => GetValue(IsDescriptionVisibleProperty);
            set => SetValue(IsDescriptionVisibleProperty, value);
        }
        /// <summary>
        /// Gets or sets a value indicating whether the current <see cref="SettingsExpander" /> is expanded.
        /// </summary>
        public bool IsExpanded
        {
            get => GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }
        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="HeaderIcon" /> property should be displayed in the
        /// <see cref="SettingsExpander" />.
        /// </summary>
        public bool? IsHeaderIconVisible
        {
            get => GetValue(IsHeaderIconVisibleProperty);
            set => SetValue(IsHeaderIconVisibleProperty, value);
        }
        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="Header" /> property should be displayed in the
        /// <see cref="SettingsExpander" />.
        /// </summary>
        public bool? IsHeaderVisible
        {
            get => GetValue(IsHeaderVisibleProperty);
            set => SetValue(IsHeaderVisibleProperty, value);
        }
        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="ItemsFooter" /> property should be displayed
        /// in the <see cref="SettingsExpander" />.
        /// </summary>
        public bool? IsItemsFooterVisible
        {
            get => GetValue(IsItemsFooterVisibleProperty);
            set => SetValue(IsItemsFooterVisibleProperty, value);
        }
        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="ItemsHeader" /> property should be displayed
        /// in the <see cref="SettingsExpander" />.
        /// </summary>
        public bool? IsItemsHeaderVisible
        {
            get => GetValue(IsItemsHeaderVisibleProperty);
            set => SetValue(IsItemsHeaderVisibleProperty, value);
        }
        /// <summary>
        /// Gets a value indicating whether the current <see cref="SettingsExpander" /> is wrapped.
        /// </summary>
        public bool? IsWrapped
        {
            get => GetValue(IsWrappedProperty);
            set => SetValue(IsWrappedProperty, value);
        }

        /// <summary>
        /// Gets or sets contents displayed below the <see cref="SettingsExpander" />.
        /// </summary>
        [DependsOn(nameof(ItemsFooterTemplate))]
        public object ItemsFooter
        {
            get => GetValue(ItemsFooterProperty);
            set => SetValue(ItemsFooterProperty, value);
        }

        /// <summary>
        /// Gets or sets the <see cref="IDataTemplate" /> used to display the <see cref="ItemsFooter" /> of the
        /// <see cref="SettingsExpander" />.
        /// </summary>
        /// <remarks>
        /// <para>
        /// If a non-<see langword="null" /> <see cref="IDataTemplate" /> is provided, it will be used to display
        /// the <see cref="ItemsFooter" /> of the <see cref="SettingsExpander" />.
        /// </para>
        /// 
        /// <para>
        /// If the <see cref="ItemsFooterTemplate" /> is <see langword="null" /> and the <see cref="ItemsFooter" />
        /// derives from <see cref="Control" />, it will be presented directly. Otherwise, it will be enclosed in a
        /// <see cref="TextBlock" /> and displayed as text.
        /// </para>
        /// </remarks>
        public IDataTemplate ItemsFooterTemplate
        {
            get => GetValue(ItemsFooterTemplateProperty);
            set => SetValue(ItemsFooterTemplateProperty, value);
        }

        /// <summary>
        /// Gets or sets contents displayed below the <see cref="SettingsExpander.Header" />.
        /// </summary>
        [DependsOn(nameof(ItemsHeaderTemplate))]
        public object ItemsHeader
        {
            get => GetValue(ItemsHeaderProperty);
            set => SetValue(ItemsHeaderProperty, value);
        }

        /// <summary>
        /// Gets or sets the <see cref="IDataTemplate" /> used to display the <see cref="SettingsExpander.ItemsHeader" /> of the
        /// <see cref="SettingsExpander" />.
        /// </summary>
        /// <remarks>
        /// <para>
        /// If a non-<see langword="null" /> <see cref="IDataTemplate" /> is provided, it will be used to display
        /// the <see cref="SettingsExpander.ItemsHeader" /> of the <see cref="SettingsExpander" />.
        /// </para>
        ///
        /// <para>
        /// If the <see cref="ItemsHeaderTemplate" /> is <see langword="null" /> and the <see cref="SettingsExpander.ItemsHeader" />
        /// derives from <see cref="Control" />, it will be presented directly. Otherwise, it will be enclosed in a
        /// <see cref="TextBlock" /> and displayed as text.
        /// </para>
        /// </remarks>
        public IDataTemplate ItemsHeaderTemplate
        {
            get => GetValue(ItemsHeaderTemplateProperty);
            set => SetValue(ItemsHeaderTemplateProperty, value);
        }
        
        /// <summary>
        /// Determines whether an item is or is eligible to be its own container.
        /// </summary>
        /// <param name="item">The item to check.</param>
        /// <returns>true if the item is (or is eligible to be) its own container; otherwise, false.</returns>
        protected override bool NeedsContainerOverride(object item, int index, out object recycleKey)
        {
            // Items that are already SettingsCard instances serve as their own containers. Any
            // other item is wrapped in a new SettingsCard.
            return NeedsContainer<SettingsCard>(item, out recycleKey);
        }
        
        /// <summary>
        /// Invoked when the current <see cref="SettingsExpander" /> has its template applied.
        /// </summary>
        /// <param name="e">The <see cref="TemplateAppliedEventArgs" />.</param>
        protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
        {
            base.OnApplyTemplate(e);

            // Coercion runs again when a template is applied, so the visible parts reflect values
            // that were set before any template existed.
            CoerceVisibility();

            // Each presenter listed in the template part attributes that holds single content is
            // registered so its child joins the logical tree. PART_ItemsPresenter is not handled
            // here.
            ProcessContentPresenter(e.NameScope, "PART_ContentPresenter");
            ProcessContentPresenter(e.NameScope, "PART_DescriptionPresenter");
            ProcessContentPresenter(e.NameScope, "PART_HeaderPresenter");
            ProcessContentPresenter(e.NameScope, "PART_HeaderIconPresenter");
            ProcessContentPresenter(e.NameScope, "PART_ItemsFooterPresenter");
            ProcessContentPresenter(e.NameScope, "PART_ItemsHeaderPresenter");
        }

        /// <summary>
        /// Creates the <see cref="AutomationPeer" /> for the current <see cref="SettingsExpander" />.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new SettingsExpanderAutomationPeer(this);
        }

        /// <summary>
        /// Invoked after the <see cref="Control.SizeChanged" /> event occurs.
        /// </summary>
        /// <param name="e">The <see cref="SizeChangedEventArgs" />.</param>
        protected override void OnSizeChanged(SizeChangedEventArgs e)
        {
            base.OnSizeChanged(e);

            // Wrapping depends on the current width, so it is checked again on every size change.
            // An explicitly set IsWrapped is left as it is.
            CoerceValue(IsWrappedProperty);
        }

        /// <summary>
        /// When implemented in a derived class, prepares the specified element to display the specified item.
        /// </summary>
        /// <param name="container">The element used to display the specified item.</param>
        /// <param name="item">The item to display.</param>
        /// <param name="index">The index to the item to display.</param>
        protected override void PrepareContainerForItemOverride(Control container, object item, int index)
        {
            switch (container)
            {
                case SettingsCard control:
                    // Each card follows this expander's threshold and border brush, and takes
                    // ItemContainerTheme as its theme. The bindings are one-way, so a card never
                    // writes back to the expander.
                    control.BindToProperty(SettingsCard.WrapThresholdProperty, this, WrapThresholdProperty, BindingMode.OneWay);
                    control.BindToProperty(BorderBrushProperty, this, BorderBrushProperty, BindingMode.OneWay);
                    control.BindToProperty(ThemeProperty, this, ItemContainerThemeProperty, BindingMode.OneWay);
                    break;
            }

            base.PrepareContainerForItemOverride(container, item, index);
        }
        
        /// <summary>
        /// Returns a <see cref="String" /> that represents the current <see cref="Object" />.
        /// </summary>
        /// <returns>
        /// A <see cref="String" /> that represents the current <see cref="Object" />.
        /// </returns>
        public override string ToString()
        {
            // A null Header gives an empty value between the quotes instead of an exception.
            return base.GetType().FullName + "[Header='" + this.Header?.ToString() + "']";
        }
        /// <summary>
        /// Gets the vertical alignment of <see cref="Header" />, <see cref="ItemsHeader" />, <see cref="ItemsFooter" />,
        /// and <see cref="Content" /> of the current <see cref="SettingsExpander" />.
        /// </summary>
        public VerticalAlignment VerticalContentAlignment
        {
            get => GetValue(VerticalContentAlignmentProperty);
            set => SetValue(VerticalContentAlignmentProperty, value);
        }
        /// <summary>
        /// Gets or sets the threshold width before the contents overlay each other.
        /// </summary>
        public double WrapThreshold
        {
            get => GetValue(WrapThresholdProperty);
            set => SetValue(WrapThresholdProperty, value);
        }
    }
}
