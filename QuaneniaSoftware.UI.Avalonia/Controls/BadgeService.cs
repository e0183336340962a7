/*
 * Attaches badges to any Avalonia Visual through five attached properties, and keeps one
 * BadgeAdorner per badged visual in a static, lock-guarded map. Setting or replacing the Badge
 * property disposes the visual's old adorner and creates a new one. Changing any of the alignment
 * or offset properties looks up the existing adorner and asks it to reposition. The class is used
 * only through its static members.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Data;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;


#nullable disable
namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Provides the badge service.
/// </summary>
public class BadgeService
{
  /// <summary>
  /// Keys are WeakReference objects compared by reference, so a visual cannot be looked up
  /// directly; every lookup scans all entries and matches the live target with Equals. Entries
  /// whose visual was collected never match.
  /// </summary>
  private static readonly Dictionary<WeakReference<Visual>, BadgeAdorner> adorners = new();
  /// <summary>
  /// Held for every read and write of adorners in both the rebuild and reposition paths.
  /// </summary>
  private static readonly object adornersLock = new object();

  public static readonly AttachedProperty<Badge> BadgeProperty;
  public static readonly AttachedProperty<AdornmentHorizontalAlignment> HorizontalAlignmentProperty;
  public static readonly AttachedProperty<double> HorizontalOffsetProperty;
  public static readonly AttachedProperty<AdornmentVerticalAlignment> VerticalAlignmentProperty;
  public static readonly AttachedProperty<double> VerticalOffsetProperty;

  /// <summary>
  /// The Badge property rebuilds the adorner, and the other four only reposition it. The offsets
  /// keep the double default of 0.
  /// </summary>
  static BadgeService()
  {
    BadgeService.BadgeProperty = AvaloniaProperty.RegisterAttached<Visual, Badge>(nameof(Badge), typeof(BadgeService));
    BadgeService.HorizontalAlignmentProperty = AvaloniaProperty.RegisterAttached<Visual, AdornmentHorizontalAlignment>("HorizontalAlignment", typeof(BadgeService), AdornmentHorizontalAlignment.CenterOnTargetRight);
    BadgeService.HorizontalOffsetProperty = AvaloniaProperty.RegisterAttached<Visual, double>("HorizontalOffset", typeof(BadgeService));
    BadgeService.VerticalAlignmentProperty = AvaloniaProperty.RegisterAttached<Visual, AdornmentVerticalAlignment>("VerticalAlignment", typeof(BadgeService), AdornmentVerticalAlignment.CenterOnTargetTop);
    BadgeService.VerticalOffsetProperty = AvaloniaProperty.RegisterAttached<Visual, double>("VerticalOffset", typeof(BadgeService));
    BadgeService.BadgeProperty.Changed.AddClassHandler<Visual>(BadgeService.OnBadgePropertyChanged);
    BadgeService.HorizontalAlignmentProperty.Changed.AddClassHandler<Visual>(BadgeService.OnBadgeAdornmentPropertyChanged);
    BadgeService.HorizontalOffsetProperty.Changed.AddClassHandler<Visual>(BadgeService.OnBadgeAdornmentPropertyChanged);
    BadgeService.VerticalAlignmentProperty.Changed.AddClassHandler<Visual>(BadgeService.OnBadgeAdornmentPropertyChanged);
    BadgeService.VerticalOffsetProperty.Changed.AddClassHandler<Visual>(BadgeService.OnBadgeAdornmentPropertyChanged);
  }

  private BadgeService()
  {
  }

  /// <summary>
  /// If the visual has no adorner, for example because no badge is set yet, the new value is only
  /// stored and nothing is repositioned.
  /// </summary>
  private static void OnBadgeAdornmentPropertyChanged(
    AvaloniaObject sender,
    AvaloniaPropertyChangedEventArgs e)
  {
    if (!(sender is Visual visual) || !BadgeService.TryGetAdorner(visual, out BadgeAdorner adorner))
      return;
    adorner.UpdatePosition();
  }

  private static void OnBadgePropertyChanged(
    AvaloniaObject sender,
    AvaloniaPropertyChangedEventArgs e)
  {
    if (!(sender is Visual visual))
      return;
    (Badge old, Badge badge) = e.GetOldAndNewValue<Badge>();
    // Clearing an already empty Badge, or any other null-to-null change, does no work and takes no
    // lock.
    if (old == null && badge == null)
      return;
    lock (BadgeService.adornersLock)
    {
      // With a badge A replaced by B, the scan finds A's adorner, removes and disposes it, and the
      // next block creates a fresh adorner for B. If no entry matches, nothing is removed.
      if (old != null)
      {
        foreach (KeyValuePair<WeakReference<Visual>, BadgeAdorner> keyValuePair in BadgeService.adorners)
        {
          if (keyValuePair.Key.TryGetTarget(out Visual target) && target.Equals(visual))
          {
            BadgeService.adorners.Remove(keyValuePair.Key);
            keyValuePair.Value.Dispose();
            // Leaving the loop right after Remove is required, because continuing to enumerate a
            // modified Dictionary throws.
            break;
          }
        }
      }
      if (badge != null)
      {
        // A new WeakReference is created for every assignment, so the old entry must already be
        // gone or the visual would have two entries.
        BadgeService.adorners[new WeakReference<Visual>(visual)] = new BadgeAdorner(badge, visual);
      }
    }
  }

  /// <summary>
  /// Runs a linear scan under the lock and returns the first entry whose live target equals visual.
  /// </summary>
  private static bool TryGetAdorner(
    Visual visual,
    [NotNullWhen(true)] out BadgeAdorner adorner)
  {
    lock (BadgeService.adornersLock)
    {
      foreach (KeyValuePair<WeakReference<Visual>, BadgeAdorner> keyValuePair in BadgeService.adorners)
      {
        if (keyValuePair.Key.TryGetTarget(out Visual target) && target.Equals(visual))
        {
          adorner = keyValuePair.Value;
          return true;
        }
      }
      adorner = null;
      return false;
    }
  }

  public static Badge GetBadge(AvaloniaObject obj) => obj.GetValue(BadgeService.BadgeProperty);

  public static void SetBadge(AvaloniaObject obj, Badge value)
  {
    if (value == null)
    {
      obj.SetValue(BadgeService.BadgeProperty, value);
    }
    else
    {
      // The badge is stored with IsActive set to false. Its original IsActive value is restored
      // only after SetValue has run the change handler that creates the adorner. A null value
      // skips this step.
      bool isActive = value.IsActive;
      if (isActive)
        value.IsActive = false;
      obj.SetValue(BadgeService.BadgeProperty, value);
      value.IsActive = isActive;
    }
  }

  public static AdornmentHorizontalAlignment GetHorizontalAlignment(AvaloniaObject obj)
  {
    return obj.GetValue(BadgeService.HorizontalAlignmentProperty);
  }

  public static void SetHorizontalAlignment(
    AvaloniaObject obj,
    AdornmentHorizontalAlignment value)
  {
    obj.SetValue(BadgeService.HorizontalAlignmentProperty, value);
  }

  public static double GetHorizontalOffset(AvaloniaObject obj)
  {
    return obj.GetValue(BadgeService.HorizontalOffsetProperty);
  }

  public static void SetHorizontalOffset(AvaloniaObject obj, double value)
  {
    obj.SetValue(BadgeService.HorizontalOffsetProperty, value);
  }

  public static AdornmentVerticalAlignment GetVerticalAlignment(AvaloniaObject obj)
  {
    return obj.GetValue(BadgeService.VerticalAlignmentProperty);
  }

  public static void SetVerticalAlignment(
    AvaloniaObject obj,
    AdornmentVerticalAlignment value)
  {
    obj.SetValue(BadgeService.VerticalAlignmentProperty, value);
  }

  public static double GetVerticalOffset(AvaloniaObject obj)
  {
    return obj.GetValue(BadgeService.VerticalOffsetProperty);
  }

  public static void SetVerticalOffset(AvaloniaObject obj, double value)
  {
    obj.SetValue(BadgeService.VerticalOffsetProperty, value);
  }
}
