using QuaneniaSoftware.UI.Avalonia.Themes;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Styling;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace QuaneniaSoftware.UI.Avalonia.Animation
{
  /// <summary>
  /// Represents an animation run instance.
  /// </summary>
  internal class AnimationRunner
  {
    // Fields
    private CancellationTokenSource? cancellationTokenSource;

    /// <summary>
    /// Runs the associated animation.
    /// </summary>
    /// <param name="animationTarget">The <see cref="Control"/> that is the target of the animation.</param>
    /// <param name="fromSetters">The source setters.</param>
    /// <param name="toSetters">The destination setters.</param>
    /// <param name="duration">The duration of the animation.</param>
    /// <param name="easing">The easing to use.</param>
    [SuppressMessage("Usage", "VSTHRD002:Avoid problematic synchronous waits", Justification = "We need to be switching back to the UI thread but this is done asynchronously already")]
    public async Task RunAsync(Control animationTarget, IEnumerable<Setter>? fromSetters, IEnumerable<Setter>? toSetters, TimeSpan? duration = null, Easing? easing = null)
    {
      // Create the animation
      var animation = new global::Avalonia.Animation.Animation()
      {
        // Forward fill leaves the control at the last keyframe's values once the run ends, instead
        // of snapping back to its pre-animation values.
        FillMode = FillMode.Forward,  // Keeps the animated state
      };

      // Only use a duration and easing if animations are enabled
      if (ThemeProperties.GetIsAnimationEnabled(animationTarget))
      {
        // When animations are disabled, duration and easing keep the Animation defaults, so the
        // run ends almost at once and the forward fill applies the destination values.
        animation.Duration = duration ?? AnimationSettings.Instance.ValueChangeDuration;
        animation.Easing = easing ?? AnimationSettings.Instance.ValueChangeEasing;
      }

      // Set setter values
      if (fromSetters != null)
      {
        var fromKeyframe = new KeyFrame()
        {
          Cue = new Cue(0.0d),
        };
        // A null setter list adds no keyframe, so the animation can run from the current values or
        // toward none at all.
        fromKeyframe.Setters.AddRange(fromSetters);
        animation.Children.Add(fromKeyframe);
      }
      if (toSetters != null)
      {
        var toKeyframe = new KeyFrame()
        {
          Cue = new Cue(1.0d),
        };
        toKeyframe.Setters.AddRange(toSetters);
        animation.Children.Add(toKeyframe);
      }

      // Cancel the last animation
      if (this.cancellationTokenSource != null)
        this.cancellationTokenSource.Cancel();
      // Each run gets a new source, and any earlier run still in progress is cancelled first, so
      // only the most recent call drives the target.
      this.cancellationTokenSource = new CancellationTokenSource();
      var cancellationToken = this.cancellationTokenSource.Token;

      // Await the animation
      await animation.RunAsync(animationTarget, cancellationToken);
    }
  }
}
