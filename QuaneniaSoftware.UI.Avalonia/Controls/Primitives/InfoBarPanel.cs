using System;
using System.Collections.Generic;
using System.Linq;
using QuaneniaSoftware.Extensions;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using QuaneniaSoftware.UI.Avalonia.Controls;
using Avalonia.Layout;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives
{
    /// <summary>
    /// Represents a panel control for the <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.InfoBar" />.
    /// </summary>
    public class InfoBarPanel : Panel
    {
        private Thickness padding;
        private double closeButtonRightOffset;
        private double closeButtonOffset;
        private double iconPresenterVerticalOffset;
        private double maxHeaderHeight;
        private double textHeight;
        private double titleTopOffset;
        private Control actionPresenter;
        private Control closeButton;
        private Control contentPresenter;
        private Control iconPresenter;
        private Control messageElement;
        private Control titleElement;
        /// <summary>
        /// Identifies the <see cref="P:QuaneniaSoftware.UI.Avalonia.Controls.Primitives.InfoBarPanel.HorizontalSpacing" /> dependency property.
        /// </summary>
        public static readonly StyledProperty<double> HorizontalSpacingProperty;
        /// <summary>
        /// Identifies the <see cref="P:QuaneniaSoftware.UI.Avalonia.Controls.Primitives.InfoBarPanel.VerticalSpacing" /> dependency property.
        /// </summary>
        public static readonly StyledProperty<double> VerticalSpacingProperty;

        static InfoBarPanel()
        {
            InfoBarPanel.HorizontalSpacingProperty = AvaloniaProperty.Register<InfoBarPanel, double>("HorizontalSpacing", 10.0, false, BindingMode.OneWay, null, null);
            InfoBarPanel.VerticalSpacingProperty = AvaloniaProperty.Register<InfoBarPanel, double>("VerticalSpacing", 10.0, false, BindingMode.OneWay, null, null);
            AvaloniaProperty[] affectsMeasure = new AvaloniaProperty[2]
            {
        InfoBarPanel.HorizontalSpacingProperty,
        InfoBarPanel.VerticalSpacingProperty
            };
            Layoutable.AffectsMeasure<InfoBarPanel>(affectsMeasure);
        }

        /// <summary>
        /// Inline arrange centres the icon, close button and text items on one row of height d1.
        /// Content goes below, between the icon and close columns.
        /// </summary>
        private Size ArrangeInline(Size finalSize)
        {
            List<Control> controls = new List<Control>(new Control[3]
            {
        this.titleElement,
        this.messageElement,
        this.actionPresenter
            });
            double d1 = Math.Max(this.maxHeaderHeight, controls.Concat(new Control[2]
            {
        this.iconPresenter,
        this.closeButton
            }).Select(x => x != null ? x.DesiredSize.Height : 0.0).Max());
            Control lastControl = controls.LastOrDefault(x => x != null);
            Size desiredSize1 = this.iconPresenter != null ? this.iconPresenter.DesiredSize : new Size();
            double x1 = 0.0;
            if (desiredSize1.Width > 0.0)
            {
                double y = (d1 - desiredSize1.Height) / 2.0;
                this.iconPresenter.Arrange(new Rect(0.0, y, desiredSize1.Width, desiredSize1.Height));
                x1 += desiredSize1.Width + this.padding.Left;
            }
            Size size = this.closeButton != null ? this.closeButton.DesiredSize : new Size();
            double x2 = finalSize.Width;
            if (size.Width > 0.0)
            {
                double num = finalSize.Width - size.Width - this.closeButtonRightOffset;
                double y = (d1 - size.Height) / 2.0;
                this.closeButton.Arrange(new Rect(num, y, size.Width, size.Height));
                x2 = num - this.padding.Right;
            }
            double currentX = x1;
            foreach (Control control3 in controls)
            {
                if (control3 != null)
                {
                    Size desiredSize3 = control3.DesiredSize;
                    double y = (d1 - desiredSize3.Height) / 2.0;
                    bool flag = control3 == lastControl;
                    // The last text item stretches to the close button column, so an action is
                    // pushed against it.
                    double width = flag ? x2 - currentX : desiredSize3.Width;
                    control3.Arrange(new Rect(currentX, y, width, desiredSize3.Height));
                    currentX += width + (flag ? 0.0 : this.HorizontalSpacing);
                }
            }
            if (this.contentPresenter != null)
            {
                double width = Math.Max(0.0, x2 - x1);
                this.contentPresenter.Arrange(new Rect(x1, d1 + this.VerticalSpacing, width, this.contentPresenter.DesiredSize.Height));
            }
            return finalSize;
        }

        /// <summary>
        /// Wrapped arrange places the first text item at the header offset. Later items follow in a
        /// column, each VerticalSpacing apart.
        /// </summary>
        private Size ArrangeWrapped(Size finalSize)
        {
            List<Control> controls = new List<Control>(new Control[4]
            {
        (Control) this.titleElement,
        (Control) this.messageElement,
        (Control) this.actionPresenter,
        this.contentPresenter
            });
            Control control = ((IEnumerable<Control>)controls).FirstOrDefault<Control>((Func<Control, bool>)(x => x != null));
            double num1 = this.maxHeaderHeight;
            Size desiredSize1 = this.iconPresenter != null ? ((Layoutable)this.iconPresenter).DesiredSize : new Size();
            double x1 = finalSize.Width;
            double num2;
            if (desiredSize1.Width > 0.0)
            {
                double iconPresenterVerticalOffset = this.iconPresenterVerticalOffset;
                Layoutable iconPresenter = (Layoutable)this.iconPresenter;
                Rect rect1 = new Rect(0.0, iconPresenterVerticalOffset, desiredSize1.Width, desiredSize1.Height);
                iconPresenter.Arrange(rect1);
                num1 = Math.Max(num1, desiredSize1.Height + this.iconPresenterVerticalOffset);
                num2 = 0.0 + desiredSize1.Width + (double)(((Thickness)this.padding).Left);
            }
            else
                num2 = 0.0;
            double num4 = num2;
            Size desiredSize2 = this.closeButton != null ? ((Layoutable)this.closeButton).DesiredSize : new Size();
            if (desiredSize2.Width > 0.0)
            {
                double num3 = finalSize.Width - desiredSize2.Width - this.closeButtonRightOffset;
                double closeButtonOffset = this.closeButtonOffset;
                Layoutable closeButton = (Layoutable)this.closeButton;
                Rect rect2 = new Rect(num3, closeButtonOffset, desiredSize2.Width, desiredSize2.Height);
                closeButton.Arrange(rect2);
                num1 = Math.Max(num1, desiredSize2.Height + this.closeButtonOffset);
                x1 -= desiredSize2.Width + (double)(((Thickness)this.padding).Right) + this.closeButtonRightOffset;
            }
            // Clamped at zero, so a narrow bar never passes a negative width to Arrange.
            double width = (double)Math.Max(0.0, x1 - num4);
            if (control != null)
            {
                Size desiredSize3 = ((Layoutable)control).DesiredSize;
                double x2 = num4;
                // Only title or message uses titleTopOffset here. An action or content item that
                // comes first sits at the top.
                double y = control != this.iconPresenter && control != this.closeButton ? (control != this.titleElement && control != this.messageElement ? 0.0 : this.titleTopOffset) : this.iconPresenterVerticalOffset;
                Layoutable layoutable = (Layoutable)control;
                double height2 = desiredSize3.Height;
                Rect rect3 = new Rect(x2, y, width, height2);
                layoutable.Arrange(rect3);
                num1 = Math.Max(num1, desiredSize3.Height + y);
            }
            // The next item sits VerticalSpacing below the header row, as MeasureWrapped counts it.
            double num5 = num1 + this.VerticalSpacing;
            foreach (Control child in controls)
            {
                if (child != null && child != control)
                {
                    Size desiredSize3 = ((Layoutable)child).DesiredSize;
                    double x2 = num4;
                    double num3 = num5;
                    Rect rect3 = new Rect(x2, num3, width, desiredSize3.Height);
                    ((Layoutable)child).Arrange(rect3);
                    num5 += desiredSize3.Height + this.VerticalSpacing;
                }
            }
            return finalSize;
        }

        private InfoBar GetInfoBar()
        {
            return ((AvaloniaObject)this.TemplatedParent) is InfoBar templatedParent ? templatedParent : (InfoBar)null;
        }

        private List<Control> InitializeInternalControls()
        {
            this.iconPresenter = (Control)null;
            this.closeButton = (Control)null;
            this.titleElement = (Control)null;
            this.messageElement = (Control)null;
            this.actionPresenter = (Control)null;
            this.contentPresenter = (Control)null;
            // Only visible children are matched, by template part name. Any unnamed or unknown
            // child is never measured or arranged by this panel.
            foreach (Control child in this.Children.Where(x => x.IsVisible))
            {
                switch (child.Name)
                {
                    case "PART_IconPresenter":
                        this.iconPresenter = child;
                        break;
                    case "PART_CloseButton":
                        this.closeButton = child;
                        break;
                    case "PART_TitleElement":
                        this.titleElement = child;
                        break;
                    case "PART_MessageElement":
                        this.messageElement = child;
                        break;
                    case "PART_ActionPresenter":
                        this.actionPresenter = child;
                        break;
                    case "PART_ContentPresenter":
                        this.contentPresenter = child;
                        break;
                }
            }
            // The list keeps a fixed order and drops missing parts. Every entry is non-null, so
            // callers can measure each one directly.
            return ((IEnumerable<Control>)new Control[6]
            {
        this.iconPresenter,
        this.closeButton,
        this.titleElement,
        this.messageElement,
        this.actionPresenter,
        this.contentPresenter
            }).Where<Control>((Func<Control, bool>)(x => x != null)).ToList<Control>();
        }

        /// <summary>
        /// Without an InfoBar templated parent, the getter reports false and the setter does
        /// nothing. The panel then always arranges inline.
        /// </summary>
        private bool IsWrapped
        {
            get
            {
                return GetInfoBar() is InfoBar infoBar ? infoBar.IsWrapped : false;
            }
            set
            {
                InfoBar infoBar = GetInfoBar();
                if (infoBar == null)
                    return;
                infoBar.IsWrapped = value;
            }
        }

        private Size MeasureInline(Size availableSize)
        {
            double num1 = 0.0;
            double maxHeight = this.maxHeaderHeight;
            Control[] controlArray = new Control[5]
            {
        this.iconPresenter,
        (Control) this.titleElement,
        (Control) this.messageElement,
        (Control) this.actionPresenter,
        this.closeButton
            };
            foreach (Control control in controlArray)
            {
                if (control != null)
                {
                    double width = ((Layoutable)control).DesiredSize.Width;
                    double height = ((Layoutable)control).DesiredSize.Height;
                    num1 += width;
                    maxHeight = Math.Max(maxHeight, height);
                }
            }
            // The content width left under the header excludes the icon and close button columns.
            double width1 = availableSize.Width;
            if (this.iconPresenter != null)
            {
                // Icon and close button are separated from the text by the parent's left and right
                // padding, not by HorizontalSpacing.
                num1 += (double)(((Thickness)this.padding).Left);
                width1 -= ((Layoutable)this.iconPresenter).DesiredSize.Width + (double)(((Thickness)this.padding).Left);
            }
            if (this.closeButton != null)
            {
                num1 += (double)(((Thickness)this.padding).Right) + this.closeButtonRightOffset;
                width1 -= ((Layoutable)this.closeButton).DesiredSize.Width + (double)(((Thickness)this.padding).Right) + this.closeButtonRightOffset;
            }
            // Spacing is added only between text-row items, so the gap count is their number minus
            // one, clamped at zero. Three items add two gaps.
            int num2 = controlArray.Where<Control>((Func<Control, bool>)(c => c != null && c != this.iconPresenter && c != this.closeButton)).Count<Control>() - 1;
            double num3 = num1 + (double)Math.Max(0, num2) * this.HorizontalSpacing;
            if (this.contentPresenter != null)
            {
                ((Layoutable)this.contentPresenter).Measure(new Size(width1, double.PositiveInfinity));
                // ArrangeInline places the content VerticalSpacing below the header row.
                maxHeight += this.VerticalSpacing + ((Layoutable)this.contentPresenter).DesiredSize.Height;
            }
            return new Size(num3, maxHeight);
        }

        /// <summary>
        /// In the stacked layout, the first present text item shares the header row with the icon
        /// and close button. Every later item is stacked below it.
        /// </summary>
        private Size MeasureWrapped(Size availableSize)
        {
            Control[] controlArray1 = new Control[4]
      {
        (Control) this.titleElement,
        (Control) this.messageElement,
        (Control) this.actionPresenter,
        this.contentPresenter
      };
            Control control1 = ((IEnumerable<Control>)controlArray1).FirstOrDefault<Control>((Func<Control, bool>)(x => x != null));
            Control[] controlArray2 = new Control[3]
            {
        (Control) this.iconPresenter,
        control1,
        (Control) this.closeButton
            };
            double iconWidth = this.iconPresenter != null ? this.iconPresenter.DesiredSize.Width + this.padding.Left : 0.0;
            double closeButtonWidth = this.closeButton != null ? this.closeButton.DesiredSize.Width + this.padding.Right + this.closeButtonRightOffset : 0.0;
            // This width can go negative when the icon and close button exceed the available
            // width.
            double num1 = availableSize.Width - iconWidth - closeButtonWidth;
            foreach (Control control2 in controlArray1)
            {
                if (control2 != null)
                    ((Layoutable)control2).Measure(new Size(num1, double.PositiveInfinity));
            }
            double num2 = this.maxHeaderHeight;
            foreach (Control control2 in controlArray2)
            {
                if (control2 != null)
                {
                    double num3 = 0.0;
                    if (control2 == this.iconPresenter)
                        num3 = this.iconPresenterVerticalOffset;
                    else if (control2 == this.closeButton)
                        num3 = this.closeButtonOffset;
                    else if (control2 == this.titleElement || control2 == this.messageElement)
                        num3 = this.titleTopOffset;
                    double num4 = num2;
                    double num5 = ((Layoutable)control2).DesiredSize.Height;
                    double num6 = num5 + num3;
                    num2 = Math.Max(num4, num6);
                }
            }
            // This sums the height of each stacked item below the header, with VerticalSpacing
            // before each one.
            double num7 = 0.0;
            foreach (Control control2 in controlArray1)
            {
                if (control2 != null && control2 != control1)
                {
                    double num3 = num7;
                    double verticalSpacing = this.VerticalSpacing;
                    double height = ((Layoutable)control2).DesiredSize.Height;
                    double num4 = verticalSpacing + height;
                    num7 = num3 + num4;
                }
            }
            double num8 = num2 + num7;
            // The desired width is the available width itself. With an unbounded width, it is
            // infinite.
            return new Size(iconWidth + num1 + closeButtonWidth, num8);
        }

        /// <summary>
        /// Arranges the content of the panel.
        /// </summary>
        /// <param name="finalSize">The size available to the control (as of the last <see cref="M:Avalonia.Controls.Control.Measure(Avalonia.Size)" />).</param>
        /// <returns>The actual size used.</returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // The part fields are rebuilt on every pass, because visibility may have changed since
            // measure. Hidden parts are treated as absent.
            this.InitializeInternalControls();
            return this.IsWrapped ? this.ArrangeWrapped(finalSize) : this.ArrangeInline(finalSize);
        }

        /// <summary>
        /// Measures the content of the panel.
        /// </summary>
        /// <param name="availableSize">The size available to the control (as of the last measure).</param>
        /// <returns>The desired size of the control.</returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            List<Control> controls = this.InitializeInternalControls();
            this.padding = (this.GetInfoBar() is TemplatedControl templatedParent ? templatedParent.Padding : new Thickness());
            Control textElement = this.titleElement ?? this.messageElement;
            this.textHeight = 0.0;
            if (textElement != null)
            {
                // The text is measured with unlimited width so that its height is that of a single
                // line. That height sets the header row even if the text wraps later.
                textElement.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                this.textHeight = textElement.DesiredSize.Height;
            }
            // Every visible part is measured against the full available size first. The inline
            // check below reads these desired sizes.
            controls.ForEach(x => x.Measure(availableSize));
            double iconHeight = this.iconPresenter != null ? this.iconPresenter.DesiredSize.Height : 0.0;
            double closeButtonHeight = this.closeButton != null ? this.closeButton.DesiredSize.Height : 0.0;
            // Header height is the tallest of icon, close button and unwrapped text, rounded away
            // from zero so the centring offsets below start from a whole number. For example,
            // heights 16, 32 and 19.4 give 32.
            this.maxHeaderHeight = DoubleExtensions.Round(new double[3] { iconHeight, closeButtonHeight, this.textHeight }.Max(), RoundMode.Away);
            // Each offset centres its element within the header row. A 20-high text in a 32-high
            // header sits 6 down.
            this.titleTopOffset = (this.maxHeaderHeight - this.textHeight) / 2.0;
            this.iconPresenterVerticalOffset = (this.maxHeaderHeight - iconHeight) / 2.0;
            this.closeButtonOffset = (this.maxHeaderHeight - closeButtonHeight) / 2.0;
            // The close button keeps the same gap from the right edge as from the top, plus the
            // top padding.
            this.closeButtonRightOffset = this.closeButtonOffset + this.padding.Top;
            // Inline layout is tried first and used only when its total width fits. Otherwise the
            // panel switches to the stacked layout.
            Size size = this.MeasureInline(availableSize);
            if (size.Width <= availableSize.Width)
            {
                this.IsWrapped = false;
                return size;
            }
            // IsWrapped is stored on the owning InfoBar, and ArrangeOverride reads it back.
            // Arrange therefore follows whichever mode the last measure chose.
            this.IsWrapped = true;
            return this.MeasureWrapped(availableSize);
        }

        /// <summary>
        /// Gets or sets the amount of horizontal space that exists between the title, message, and action within the <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.Primitives.InfoBarPanel" />.
        /// </summary>
        /// <value>The amount of horizontal space that exists between the title, message, and action within the panel.</value>
        public double HorizontalSpacing
        {
            get => this.GetValue<double>(QuaneniaSoftware.UI.Avalonia.Controls.Primitives.InfoBarPanel.HorizontalSpacingProperty);
            set => this.SetValue<double>(QuaneniaSoftware.UI.Avalonia.Controls.Primitives.InfoBarPanel.HorizontalSpacingProperty, value, BindingPriority.LocalValue);
        }

        /// <summary>
        /// Gets or sets the amount of vertical space that exists between the content and action within the <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.Primitives.InfoBarPanel" />.
        /// </summary>
        /// <value>The amount of vertical space that exists between the content and action within the panel.</value>
        public double VerticalSpacing
        {
            get => this.GetValue<double>(QuaneniaSoftware.UI.Avalonia.Controls.Primitives.InfoBarPanel.VerticalSpacingProperty);
            set => this.SetValue<double>(QuaneniaSoftware.UI.Avalonia.Controls.Primitives.InfoBarPanel.VerticalSpacingProperty, value, BindingPriority.LocalValue);
        }
    }
}
