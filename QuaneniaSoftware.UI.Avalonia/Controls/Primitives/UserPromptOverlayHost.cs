#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Input.Platform;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Represents a host for a <see cref="UserPromptControl"/>.
/// </summary>
public class UserPromptOverlayHost : OverlayHost {
  /// <summary>
  /// Set once in the constructor and read in OnApplyTemplate to decide whether the shadow and
  /// corner radius move from the prompt onto this host.
  /// </summary>
  private readonly bool hasTitle;
  private readonly string title;
  private readonly UserPromptControl userPromptControl;

  /// <summary>
  /// Initializes a new instance of the <see cref="UserPromptOverlayHost"/> class.
  /// </summary>
  /// <param name="userPromptControl">The <see cref="UserPromptControl"/> to host.</param>
  /// <param name="title">The title text to display, if applicable.</param>
  /// <exception cref="ArgumentNullException"><paramref name="userPromptControl"/> is <see langword="null"/>.</exception>
  public UserPromptOverlayHost(UserPromptControl userPromptControl, string? title = null) : base() {
    this.userPromptControl = userPromptControl ?? throw new ArgumentNullException(nameof(userPromptControl));

    this.title = title;
    if (!string.IsNullOrEmpty(this.title)) {
      // Wrap the UserPromptControl in a Panel with the title above

      hasTitle = true;

      // The close button is given an action only when the prompt allows closing, so a prompt that
      // forbids closing shows a title bar without a working close action.
      OverlayTitleBar titleElement = new(userPromptControl.IsCloseAllowed ? new Action(RequestClose) : null) {
        Content = new TextBlock { IsHitTestVisible = false, Text = this.title },
        ZIndex = 100,
        [DockPanel.DockProperty] = Dock.Top,
        // Bind the background to the background of the UserPromptControl
        [!TemplatedControl.BackgroundProperty] = userPromptControl[!TemplatedControl.BackgroundProperty],
      };

      // A DockPanel lets the title bar dock at the top while the prompt fills the remaining space
      // below it.
      DockPanel wrapperPanel = new();
      wrapperPanel.Children.Add(titleElement);
      wrapperPanel.Children.Add(userPromptControl);

      Content = wrapperPanel;
    }
    else {
      // CornerRadius is on the OverlayHost when there's a Title; otherwise, it gets set on the UserPromptControl

      // There's no title so just set the shadow properties on the UserPromptControl, turn off the OverlayHost's shadow, and remove its corner radius
      CornerRadius = new CornerRadius(0);
      // With no title the prompt keeps its own shadow, so this host's shadow is turned off to
      // avoid drawing two shadows.
      IsShadowEnabled = false;

      // Put the UserPromptControl directly into the OverlayHost
      Content = userPromptControl;
    }
  }

  private void RequestClose() {
    // A null CloseResult becomes the enum default value, so the prompt always ends up with some
    // result.
    userPromptControl.Result = userPromptControl.CloseResult.GetValueOrDefault();
  }

  /// <summary>
  /// A null gesture list, for example when no platform settings are available, never matches.
  /// </summary>
  private static bool MatchesGesture(List<KeyGesture>? gestures, KeyEventArgs e)
    => (gestures != null) && gestures.Any(g => g.Matches(e));

  protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
    base.OnApplyTemplate(e);

    if (hasTitle) {
      // When there is a Title, the OverlayHost mimics the shadow and corner radius of the UserPromptControl,
      // so those properties are moved from the UserPromptControl onto the OverlayHost

      // Save necessary shadow and corner radius properties and remove them from the UserPromptControl
      CornerRadius = userPromptControl.CornerRadius;
      // These values are copied here only after the template is applied, once the prompt's own
      // values are available, and are then cleared on the prompt so the shadow, border and
      // rounding appear only once, around the title and prompt together.
      Elevation = userPromptControl.Elevation;
      ShadowColor = userPromptControl.ShadowColor;
      IsShadowEnabled = userPromptControl.IsShadowEnabled;
      ShadowOpacity = userPromptControl.ShadowOpacity;

      userPromptControl.IsShadowEnabled = false;
      userPromptControl.BorderThickness = new Thickness(0);
      userPromptControl.CornerRadius = new CornerRadius(0);
    }
  }

  protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e) {
    base.OnAttachedToVisualTree(e);

    // Focus moves to the default button each time the host enters the visual tree, so keyboard
    // input such as Enter goes to it right away.
    userPromptControl?.DetectAndFocusDefaultButton();
  }

  protected override void OnKeyDown(KeyEventArgs e) {
    bool isHandled = false;

    PlatformHotkeyConfiguration? hotkeyConfiguration = Application.Current?.PlatformSettings?.HotkeyConfiguration;
    // Handle Copy key strokes specially
    if (MatchesGesture(hotkeyConfiguration?.Copy, e)) {
      // The title is passed along so the copied text can include it; it is null when no title was
      // given.
      userPromptControl.CopyToClipboard(title);
      isHandled = true;
    }
    // Handle Escape key strokes specially, closing if close is allowed
    else if (e.Key == Key.Escape) {
      // Escape is marked handled even when closing is not allowed, so the key does not reach the
      // base handler or parent elements.
      if (userPromptControl.IsCloseAllowed)
        RequestClose();
      isHandled = true;
    }
    // Handle F1 key strokes specially to execute the HelpCommand command
    else if (e.Key == Key.F1) {
      // F1 is marked handled even when HelpCommand is null.
      userPromptControl.HelpCommand?.Execute(userPromptControl.HelpCommandParameter);
      isHandled = true;
    }

    if (isHandled) {
      e.Handled = true;
      return;
    }

    // Only keys this method did not handle are passed to the base handler.
    base.OnKeyDown(e);
  }

  /// <summary>
  /// The host reuses the OverlayHost styles and template instead of needing a style of its own.
  /// </summary>
  protected override Type StyleKeyOverride => typeof(OverlayHost);
}
