using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Utilities;
using Avalonia.Threading;
using Avalonia.VisualTree;

using QuaneniaSoftware;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.UI.Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives
{
  /// <summary>
  /// Implements an adorner that supports a <see cref="Badge"/> instance.
  /// </summary>
  internal class BadgeAdorner : Canvas, IDisposable
  {
    private readonly Visual adorned;
    private AdornerLayer adornerLayer;
    private bool isDisposed;
    private readonly Badge badge;

    /// <summary>
    /// Initializes a new instance of the <see cref="BadgeAdorner"/> class.
    /// </summary>
    /// <param name="badge">The badge that the <see cref="BadgeAdorner"/> displays.</param>
    /// <param name="adorned">The adorned element.</param>
    /// <exception cref="ArgumentNullException"><paramref name="badge"/> is a null reference (<c>Nothing</c> in Visual Basic).</exception>
    /// <exception cref="ArgumentNullException"><paramref name="adorned"/> is a null reference (<c>Nothing</c> in Visual Basic).</exception>
    public BadgeAdorner(Badge badge, Visual adorned)
    {
      this.badge = badge ?? throw new ArgumentNullException(nameof(badge));
      this.adorned = adorned ?? throw new ArgumentNullException(nameof(adorned));

      // The badge binds to the adorned element's enabled state, so it appears disabled whenever
      // the target is.
      badge[!IsEnabledProperty] = adorned[!IsEnabledProperty];
      // An explicit data context on the badge is kept; only a badge without one inherits the
      // adorned element's.
      if (this.badge.DataContext == null)
        badge[!DataContextProperty] = adorned[!DataContextProperty];
      this.Children.Add(badge);

      //Attach
      if (adorned.IsAttachedToVisualTree())
        this.OnSubjectAttachedToVisualTree();
      this.adorned.AttachedToVisualTree += this.SubjectAttachedToVisualTreeHandler;
      this.adorned.DetachedFromVisualTree += this.SubjectDetachedFromVisualTreeHandler;
      this.adorned.PropertyChanged += this.AdornedPropertyChangedHandler;
      this.badge.SizeChanged += this.BadgeSizeChangedHandler;
    }

    /// <summary>
    /// Releases all resources used by this instance.
    /// </summary>
    public void Dispose()
    {
      // Repeated Dispose calls skip the unhooking, which must only run once.
      if (!this.isDisposed)
      {
        //Detach
        this.adorned.AttachedToVisualTree -= this.SubjectAttachedToVisualTreeHandler;
        this.adorned.DetachedFromVisualTree -= this.SubjectDetachedFromVisualTreeHandler;
        this.adorned.PropertyChanged -= this.AdornedPropertyChangedHandler;
        this.badge.SizeChanged -= this.BadgeSizeChangedHandler;
        // Removing the badge lets it be placed in another adorner after this one is disposed.
        this.Children.Clear();
        // Leaving the layer here keeps a disposed adorner from remaining visible when the target
        // is still attached.
        this.OnSubjectDetachedFromVisualTree();

        this.isDisposed = true;
      }

      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Called when <see cref="Visual.AttachedToVisualTree"/> is raised.
    /// </summary>
    private void OnSubjectAttachedToVisualTree()
    {
      // Find the adorner layer of the adorned element
      while (this.adornerLayer is null)
      {
        // GetAdornerLayer returns null when no layer exists above the element, in which case the
        // adorner stays out of the tree until the next attach.
        this.adornerLayer = AdornerLayer.GetAdornerLayer(adorned);
        if (this.adornerLayer is null)
          // Nothing could be found, so leave gracefully
          return;
      }

      // Adding again while already a child of the layer is not guarded; attach relies on detach
      // having removed it first.
      adornerLayer.Children.Add(this);

      // Set the adorned element
      this.SetValue(AdornerLayer.AdornedElementProperty, adorned);

      // Visibility is bound here rather than in the constructor, so it only follows the target
      // once the adorner sits in a layer.
      badge[!Visual.IsVisibleProperty] = adorned[!Visual.IsVisibleProperty];

      // Positioning is deferred to the UI dispatcher so the badge has been measured and its Bounds
      // hold a real size; run immediately, the size could still be zero and the badge would land
      // at the unsized position.
      Dispatcher.UIThread.InvokeAsync(UpdatePosition);
    }

    /// <summary>
    /// Handles the <see cref="Visual.AttachedToVisualTree"/> event of the subject.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="VisualTreeAttachmentEventArgs"/> instance containing the event data.</param>
    private void SubjectAttachedToVisualTreeHandler(object sender, VisualTreeAttachmentEventArgs e)
    {
      this.OnSubjectAttachedToVisualTree();
    }

    /// <summary>
    /// Handles the <see cref="Visual.DetachedFromVisualTree"/> event of the subject.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="VisualTreeAttachmentEventArgs"/> instance containing the event data.</param>
    private void SubjectDetachedFromVisualTreeHandler(object sender, VisualTreeAttachmentEventArgs e)
    {
      this.OnSubjectDetachedFromVisualTree();
    }

    /// <summary>
    /// Handles the <see cref="AvaloniaObject.PropertyChanged"/> event of the subject.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="AvaloniaPropertyChangedEventArgs"/> instance containing the event data.</param>
    private void AdornedPropertyChangedHandler(object sender, AvaloniaPropertyChangedEventArgs e)
    {
      // Bounds changes cover both moves and resizes of the target, each of which shifts the badge.
      if (e.Property == Visual.IsVisibleProperty)
        this.badge.IsAdornedElementVisible = e.GetNewValue<bool>();
      else if (e.Property == Visual.BoundsProperty)
        this.UpdatePosition();
    }

    /// <summary>
    /// Handles the <see cref="Control.SizeChanged"/> event of the badge.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="SizeChangedEventArgs"/> instance containing the event data.</param>
    private void BadgeSizeChangedHandler(object sender, SizeChangedEventArgs e)
    {
      this.UpdatePosition();
    }

    /// <summary>
    /// Called when <see cref="Visual.DetachedFromVisualTree"/> is raised.
    /// </summary>
    private void OnSubjectDetachedFromVisualTree()
    {
      if (this.adornerLayer != null)
      {
        this.adornerLayer.Children.Remove(this);

        // Clear the adorned element
        this.SetValue(AdornerLayer.AdornedElementProperty, null);
      }
    }

    /// <summary>
    /// Updates the position.
    /// </summary>
    internal void UpdatePosition()
    {
      var badgeSize = this.badge.Bounds.Size;
      var adornedSize = adorned.Bounds.Size;

      // Canvas placement assumes top-left anchoring; other alignments would shift the badge away
      // from the computed coordinates.
      badge.HorizontalAlignment = HorizontalAlignment.Left;
      badge.VerticalAlignment = VerticalAlignment.Top;

      // Calculate the horizontal position
      double left;
      switch (BadgeService.GetHorizontalAlignment(adorned))
      {
        case AdornmentHorizontalAlignment.Center:
          // Center rounds the centered offset, e.g. a 101-wide target and 20-wide badge give 40.5,
          // rounded to 41.
          left = ((adornedSize.Width - badgeSize.Width) / 2).Round(RoundMode.MidpointAwayFromZero);
          break;
        case AdornmentHorizontalAlignment.LeftCenter:
          // LeftCenter ends the badge at the target's rounded midpoint: width 101 gives midpoint
          // 51, so a 20-wide badge starts at 31.
          left = (adornedSize.Width / 2).Round(RoundMode.MidpointAwayFromZero) - badgeSize.Width;
          break;
        case AdornmentHorizontalAlignment.RightCenter:
          left = (adornedSize.Width / 2).Round(RoundMode.MidpointAwayFromZero);
          break;
        case AdornmentHorizontalAlignment.Left:
          left = 0;
          break;
        case AdornmentHorizontalAlignment.Leftmost:
          left = -badgeSize.Width;
          break;
        case AdornmentHorizontalAlignment.LeftmostCenter:
          // Negative values place the badge partly or wholly outside the target; here half the
          // badge hangs past the left edge.
          left = -(badgeSize.Width / 2).Round(RoundMode.MidpointAwayFromZero);
          break;
        case AdornmentHorizontalAlignment.Right:
          left = adornedSize.Width - badgeSize.Width;
          break;
        case AdornmentHorizontalAlignment.Rightmost:
          left = adornedSize.Width;
          break;
        case AdornmentHorizontalAlignment.RightmostCenter:
          // RightmostCenter centers the badge on the right edge: target 100, badge 21 gives 100 -
          // 11 = 89.
          left = adornedSize.Width - (badgeSize.Width / 2).Round(RoundMode.MidpointAwayFromZero);
          break;
        // Unknown alignment values fall back to the left edge.
        default:
          left = 0;
          break;
      }

      // Calculate the vertical position
      double top;
      switch (BadgeService.GetVerticalAlignment(adorned))
      {
        case AdornmentVerticalAlignment.Center:
          top = ((adornedSize.Height - badgeSize.Height) / 2).Round(RoundMode.MidpointAwayFromZero);
          break;
        case AdornmentVerticalAlignment.TopCenter:
          top = (adornedSize.Height / 2).Round(RoundMode.MidpointAwayFromZero) - badgeSize.Height;
          break;
        case AdornmentVerticalAlignment.BottomCenter:
          top = (adornedSize.Height / 2).Round(RoundMode.MidpointAwayFromZero);
          break;
        case AdornmentVerticalAlignment.Top:
          top = 0;
          break;
        case AdornmentVerticalAlignment.Topmost:
          top = -badgeSize.Height;
          break;
        case AdornmentVerticalAlignment.TopmostCenter:
          top = -(badgeSize.Height / 2).Round(RoundMode.MidpointAwayFromZero);
          break;
        case AdornmentVerticalAlignment.Bottom:
          top = adornedSize.Height - badgeSize.Height;
          break;
        case AdornmentVerticalAlignment.Bottommost:
          top = adornedSize.Height;
          break;
        case AdornmentVerticalAlignment.BottommostCenter:
          top = adornedSize.Height - (badgeSize.Height / 2).Round(RoundMode.MidpointAwayFromZero);
          break;
        // Unknown alignment values fall back to the top edge.
        default:
          top = 0;
          break;
      }

      // Apply the offset values
      left += BadgeService.GetHorizontalOffset(adorned);
      // Offsets are added after alignment, so they shift the badge from any alignment anchor.
      top += BadgeService.GetVerticalOffset(adorned);

      // Position the adorner
      Canvas.SetLeft(badge, left);
      Canvas.SetTop(badge, top);

      // The rectangle uses the computed left/top, which are local to the adorned element, so it is
      // compared against the element's own size rather than its offset Bounds.
      var badgeRect = new Rect(left, top, badge.Bounds.Width, badge.Bounds.Height);
      bool isBadgeWithinBounds = new Rect(adorned.Bounds.Size).Contains(badgeRect);
      // Clipping is only touched when the result changes, so repeated size or bounds events do not
      // force a new arrange of the whole adorner layer each time.
      if (AdornerLayer.GetIsClipEnabled(this) != isBadgeWithinBounds)
      {
        AdornerLayer.SetIsClipEnabled(this, isBadgeWithinBounds);
        // The layer must re-arrange for the new clip setting to take effect; it may be null when
        // the adorned element was never attached.
        adornerLayer?.InvalidateArrange();
      }
    }
  }
}
