/*
 * Lays out the named parts of an InfoBar template (icon, close button, title, message, action and
 * content) either on one header row or, when that row is too wide, as a text column stacked
 * between the icon and the close button. MeasureOverride finds the visible parts by name and works
 * out the header height and centring offsets into fields. It then tries the inline measure and
 * records its choice in the templated InfoBar's IsWrapped. ArrangeOverride finds the parts again
 * and reads that flag and those fields, so it relies on a measure pass having run first.
 */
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
        /// <summary>
        /// Copied from the templated InfoBar's Padding on each measure. Left is the gap after the
        /// icon, Right is the gap before the close button, and Top adds to the close button's right
        /// inset.
        /// </summary>
        private Thickness padding;
        /// <summary>
        /// These offsets and heights are written only by MeasureOverride and read by the measure
        /// and arrange helpers, so arrange uses whatever the last measure computed.
        /// </summary>
        private double closeButtonRightOffset;
        private double closeButtonOffset;
        private double iconPresenterVerticalOffset;
        private double maxHeaderHeight;
        private double textHeight;
        private double titleTopOffset;
        /// <summary>
        /// Part references set by InitializeInternalControls. Each stays null when its part is
        /// missing or not visible, and every layout step checks for null.
        /// </summary>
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
            // Both spacings default to 10.
            InfoBarPanel.HorizontalSpacingProperty = AvaloniaProperty.Register<InfoBarPanel, double>("HorizontalSpacing", 10.0, false, BindingMode.OneWay, null, null);
            InfoBarPanel.VerticalSpacingProperty = AvaloniaProperty.Register<InfoBarPanel, double>("VerticalSpacing", 10.0, false, BindingMode.OneWay, null, null);
            // Registering both as measure-affecting means a spacing change reruns MeasureOverride,
            // which can switch between the inline and wrapped layouts.
            Layoutable.AffectsMeasure<InfoBarPanel>(InfoBarPanel.HorizontalSpacingProperty, InfoBarPanel.VerticalSpacingProperty);
        }

        /// <summary>
        /// Inline arrange centres the icon, close button and text items on one row of height rowHeight.
        /// Content goes below, between the icon and close columns.
        /// </summary>
        private Size ArrangeInline(Size finalSize)
        {
            // Only the text items flow left to right here; the icon and the close button are
            // pinned to the edges below.
            List<Control> controls = new List<Control>(new Control[]
            {
        this.titleElement,
        this.messageElement,
        this.actionPresenter
            });
            // The row height is the larger of the measured header height and the tallest row item,
            // so a part taller than maxHeaderHeight still fits and everything is centred on it.
            double rowHeight = Math.Max(this.maxHeaderHeight, controls.Concat(new Control[]
            {
        this.iconPresenter,
        this.closeButton
            }).Select(x => x != null ? x.DesiredSize.Height : 0.0).Max());
            // The last present text item absorbs the remaining width up to textRight. With a title
            // and a message, the message stretches while the title keeps its desired width.
            Control lastControl = controls.LastOrDefault(x => x != null);
            Size iconSize = this.iconPresenter != null ? this.iconPresenter.DesiredSize : new Size();
            double textLeft = 0.0;
            // A zero-width icon is not arranged and adds no left indent.
            if (iconSize.Width > 0.0)
            {
                double y = (rowHeight - iconSize.Height) / 2.0;
                this.iconPresenter.Arrange(new Rect(0.0, y, iconSize.Width, iconSize.Height));
                textLeft += iconSize.Width + this.padding.Left;
            }
            Size closeButtonSize = this.closeButton != null ? this.closeButton.DesiredSize : new Size();
            double textRight = finalSize.Width;
            if (closeButtonSize.Width > 0.0)
            {
                // Example: with a width of 400, a close button 32 wide and a right offset of 4, x
                // = 364; with padding.Right 12, the text ends at 352.
                double closeButtonX = finalSize.Width - closeButtonSize.Width - this.closeButtonRightOffset;
                double y = (rowHeight - closeButtonSize.Height) / 2.0;
                this.closeButton.Arrange(new Rect(closeButtonX, y, closeButtonSize.Width, closeButtonSize.Height));
                textRight = closeButtonX - this.padding.Right;
            }
            double currentX = textLeft;
            foreach (Control control in controls)
            {
                if (control != null)
                {
                    Size desiredSize = control.DesiredSize;
                    double y = (rowHeight - desiredSize.Height) / 2.0;
                    bool isLast = control == lastControl;
                    // Continuing the example: an icon 20 wide and padding.Left 12 start the text
                    // at 32. An 80-wide title fills 32 to 112, then after a spacing of 10 a final
                    // message spans 122 to 352, a width of 230.
                    double width = isLast ? textRight - currentX : desiredSize.Width;
                    control.Arrange(new Rect(currentX, y, width, desiredSize.Height));
                    currentX += width + (isLast ? 0.0 : this.HorizontalSpacing);
                }
            }
            if (this.contentPresenter != null)
            {
                // The content spans the text column under the header row, with its width clamped
                // at zero when textRight lies left of textLeft.
                double width = Math.Max(0.0, textRight - textLeft);
                this.contentPresenter.Arrange(new Rect(textLeft, rowHeight + this.VerticalSpacing, width, this.contentPresenter.DesiredSize.Height));
            }
            return finalSize;
        }

        private Size ArrangeWrapped(Size finalSize)
        {
            // Unlike the inline layout, the content joins the vertical stack. The first present
            // item among these four sits in the header row beside the icon.
            List<Control> controls = new List<Control>(new Control[]
            {
        this.titleElement,
        this.messageElement,
        this.actionPresenter,
        this.contentPresenter
            });
            Control firstControl = controls.FirstOrDefault(x => x != null);
            // The header height starts at the measured value and grows if the icon, the close
            // button or the first item, plus its top offset, extends below it.
            double headerHeight = this.maxHeaderHeight;
            Size iconSize = this.iconPresenter != null ? this.iconPresenter.DesiredSize : new Size();
            double textRight = finalSize.Width;
            double textLeft;
            if (iconSize.Width > 0.0)
            {
                this.iconPresenter.Arrange(new Rect(0.0, this.iconPresenterVerticalOffset, iconSize.Width, iconSize.Height));
                headerHeight = Math.Max(headerHeight, iconSize.Height + this.iconPresenterVerticalOffset);
                textLeft = iconSize.Width + this.padding.Left;
            }
            else
                textLeft = 0.0;
            Size closeButtonSize = this.closeButton != null ? this.closeButton.DesiredSize : new Size();
            if (closeButtonSize.Width > 0.0)
            {
                double closeButtonX = finalSize.Width - closeButtonSize.Width - this.closeButtonRightOffset;
                this.closeButton.Arrange(new Rect(closeButtonX, this.closeButtonOffset, closeButtonSize.Width, closeButtonSize.Height));
                headerHeight = Math.Max(headerHeight, closeButtonSize.Height + this.closeButtonOffset);
                // The column's right edge reserves the close button width, its right offset and
                // padding.Right, matching the closeButtonWidth term in MeasureWrapped.
                textRight -= closeButtonSize.Width + this.padding.Right + this.closeButtonRightOffset;
            }
            double width = Math.Max(0.0, textRight - textLeft);
            if (firstControl != null)
            {
                Size desiredSize = firstControl.DesiredSize;
                // A title or message placed first is pushed down by titleTopOffset to centre its
                // single-line height in the header; an action or content placed first sits at the
                // top.
                double y = firstControl != this.iconPresenter && firstControl != this.closeButton ? (firstControl != this.titleElement && firstControl != this.messageElement ? 0.0 : this.titleTopOffset) : this.iconPresenterVerticalOffset;
                firstControl.Arrange(new Rect(textLeft, y, width, desiredSize.Height));
                headerHeight = Math.Max(headerHeight, desiredSize.Height + y);
            }
            // The next item sits VerticalSpacing below the header row, as MeasureWrapped counts it.
            double currentY = headerHeight + this.VerticalSpacing;
            // Every other present item is stacked at the full column width, each followed by
            // VerticalSpacing.
            foreach (Control child in controls)
            {
                if (child != null && child != firstControl)
                {
                    Size desiredSize = child.DesiredSize;
                    child.Arrange(new Rect(textLeft, currentY, width, desiredSize.Height));
                    currentY += desiredSize.Height + this.VerticalSpacing;
                }
            }
            return finalSize;
        }

        private InfoBar GetInfoBar()
        {
            // Null when the panel is not hosted in an InfoBar template. Callers then use zero
            // padding and the unwrapped layout.
            return this.TemplatedParent as InfoBar;
        }

        private List<Control> InitializeInternalControls()
        {
            this.iconPresenter = null;
            this.closeButton = null;
            this.titleElement = null;
            this.messageElement = null;
            this.actionPresenter = null;
            this.contentPresenter = null;
            // Hidden children are skipped, so their fields stay null and they take no space. If
            // two visible children share a part name, the later one wins.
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
            // The result lists the found parts in a fixed order with nulls removed;
            // MeasureOverride measures each of them.
            return new Control[]
            {
        this.iconPresenter,
        this.closeButton,
        this.titleElement,
        this.messageElement,
        this.actionPresenter,
        this.contentPresenter
            }.Where(x => x != null).ToList();
        }

        private bool IsWrapped
        {
            get
            {
                // Without an InfoBar parent the getter returns false and the setter does nothing,
                // so arrange then always uses the inline layout.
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
            // The desired width is the sum of the header part widths plus the paddings and gaps
            // that ArrangeInline uses; the content presenter is left out of this sum.
            double totalWidth = 0.0;
            double maxHeight = this.maxHeaderHeight;
            Control[] headerControls = new Control[]
            {
        this.iconPresenter,
        this.titleElement,
        this.messageElement,
        this.actionPresenter,
        this.closeButton
            };
            foreach (Control control in headerControls)
            {
                if (control != null)
                {
                    totalWidth += control.DesiredSize.Width;
                    maxHeight = Math.Max(maxHeight, control.DesiredSize.Height);
                }
            }
            double contentWidth = availableSize.Width;
            if (this.iconPresenter != null)
            {
                totalWidth += this.padding.Left;
                // contentWidth equals the text column width ArrangeInline gives the content, so
                // the content is measured at the width it will be arranged with.
                contentWidth -= this.iconPresenter.DesiredSize.Width + this.padding.Left;
            }
            if (this.closeButton != null)
            {
                totalWidth += this.padding.Right + this.closeButtonRightOffset;
                contentWidth -= this.closeButton.DesiredSize.Width + this.padding.Right + this.closeButtonRightOffset;
            }
            // Gaps fall only between text items. Title, message and action give 2 gaps and a
            // single item gives 0; with none the count is -1, which is clamped to 0 below.
            int gapCount = headerControls.Count(c => c != null && c != this.iconPresenter && c != this.closeButton) - 1;
            double desiredWidth = totalWidth + Math.Max(0, gapCount) * this.HorizontalSpacing;
            if (this.contentPresenter != null)
            {
                this.contentPresenter.Measure(new Size(contentWidth, double.PositiveInfinity));
                // ArrangeInline places the content VerticalSpacing below the header row.
                maxHeight += this.VerticalSpacing + this.contentPresenter.DesiredSize.Height;
            }
            return new Size(desiredWidth, maxHeight);
        }

        private Size MeasureWrapped(Size availableSize)
        {
            Control[] controls = new Control[]
      {
        this.titleElement,
        this.messageElement,
        this.actionPresenter,
        this.contentPresenter
      };
            // Uses the same first-item choice as ArrangeWrapped, so both agree on which item
            // shares the header row.
            Control firstControl = controls.FirstOrDefault(x => x != null);
            Control[] headerControls = new Control[]
            {
        this.iconPresenter,
        firstControl,
        this.closeButton
            };
            double iconWidth = this.iconPresenter != null ? this.iconPresenter.DesiredSize.Width + this.padding.Left : 0.0;
            double closeButtonWidth = this.closeButton != null ? this.closeButton.DesiredSize.Width + this.padding.Right + this.closeButtonRightOffset : 0.0;
            // This path runs only when the inline width exceeded availableSize.Width, so that
            // width is finite here.
            double textWidth = availableSize.Width - iconWidth - closeButtonWidth;
            foreach (Control control in controls)
            {
                // Re-measuring at the column width lets text wrap. These desired sizes replace the
                // ones from MeasureOverride and are the ones ArrangeWrapped reads.
                if (control != null)
                    control.Measure(new Size(textWidth, double.PositiveInfinity));
            }
            double headerHeight = this.maxHeaderHeight;
            foreach (Control control in headerControls)
            {
                if (control != null)
                {
                    double topOffset = 0.0;
                    if (control == this.iconPresenter)
                        topOffset = this.iconPresenterVerticalOffset;
                    else if (control == this.closeButton)
                        topOffset = this.closeButtonOffset;
                    else if (control == this.titleElement || control == this.messageElement)
                        topOffset = this.titleTopOffset;
                    // Each header part counts with the top offset ArrangeWrapped places it at, so
                    // the stack below starts at the same height in both passes.
                    headerHeight = Math.Max(headerHeight, control.DesiredSize.Height + topOffset);
                }
            }
            double stackedHeight = 0.0;
            // Mirrors the arrange loop: VerticalSpacing plus the item's height for every present
            // item except the first.
            foreach (Control control in controls)
            {
                if (control != null && control != firstControl)
                    stackedHeight += this.VerticalSpacing + control.DesiredSize.Height;
            }
            // The three widths sum back to availableSize.Width, so the wrapped panel asks for the
            // full available width.
            return new Size(iconWidth + textWidth + closeButtonWidth, headerHeight + stackedHeight);
        }

        /// <summary>
        /// Arranges the content of the panel.
        /// </summary>
        /// <param name="finalSize">The size available to the control (as of the last <see cref="M:Avalonia.Controls.Control.Measure(Avalonia.Size)" />).</param>
        /// <returns>The actual size used.</returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // The part fields are refreshed here as well, so arrange uses the parts that are
            // visible now.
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
            // With no InfoBar parent the padding is zero on all sides.
            this.padding = (this.GetInfoBar() is TemplatedControl templatedParent ? templatedParent.Padding : new Thickness());
            Control textElement = this.titleElement ?? this.messageElement;
            this.textHeight = 0.0;
            if (textElement != null)
            {
                // Measured with unlimited size so that textHeight is the height of unwrapped text.
                // The title is preferred, with the message as the fallback.
                textElement.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                this.textHeight = textElement.DesiredSize.Height;
            }
            // Every part is then measured against the full available size. MeasureInline reads
            // these desired sizes, and it measures the content presenter again at the column
            // width.
            controls.ForEach(x => x.Measure(availableSize));
            double iconHeight = this.iconPresenter != null ? this.iconPresenter.DesiredSize.Height : 0.0;
            double closeButtonHeight = this.closeButton != null ? this.closeButton.DesiredSize.Height : 0.0;
            // The header height is the largest of the icon, close button and single-line text
            // heights, rounded with RoundMode.Away. For example, an icon of 20, a close button of
            // 32 and text of 18 give 32.
            this.maxHeaderHeight = DoubleExtensions.Round(new double[] { iconHeight, closeButtonHeight, this.textHeight }.Max(), RoundMode.Away);
            // Each offset centres its part within that height. With 32, the text gets (32-18)/2 =
            // 7, the icon 6 and the close button 0.
            this.titleTopOffset = (this.maxHeaderHeight - this.textHeight) / 2.0;
            this.iconPresenterVerticalOffset = (this.maxHeaderHeight - iconHeight) / 2.0;
            this.closeButtonOffset = (this.maxHeaderHeight - closeButtonHeight) / 2.0;
            // The close button's distance from the right edge is its vertical centring offset plus
            // padding.Top.
            this.closeButtonRightOffset = this.closeButtonOffset + this.padding.Top;
            Size size = this.MeasureInline(availableSize);
            // The inline layout is chosen whenever its width fits; otherwise the wrapped measure
            // replaces it. IsWrapped is written before returning so that ArrangeOverride follows
            // the same choice.
            if (size.Width <= availableSize.Width)
            {
                this.IsWrapped = false;
                return size;
            }
            this.IsWrapped = true;
            return this.MeasureWrapped(availableSize);
        }

        /// <summary>
        /// Gets or sets the amount of horizontal space that exists between the title, message, and action within the <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.Primitives.InfoBarPanel" />.
        /// </summary>
        /// <value>The amount of horizontal space that exists between the title, message, and action within the panel.</value>
        public double HorizontalSpacing
        {
            get => this.GetValue(InfoBarPanel.HorizontalSpacingProperty);
            set => this.SetValue(InfoBarPanel.HorizontalSpacingProperty, value, BindingPriority.LocalValue);
        }

        /// <summary>
        /// Gets or sets the amount of vertical space that exists between the content and action within the <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.Primitives.InfoBarPanel" />.
        /// </summary>
        /// <value>The amount of vertical space that exists between the content and action within the panel.</value>
        public double VerticalSpacing
        {
            get => this.GetValue(InfoBarPanel.VerticalSpacingProperty);
            set => this.SetValue(InfoBarPanel.VerticalSpacingProperty, value, BindingPriority.LocalValue);
        }
    }
}
