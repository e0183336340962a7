/*
 * A popup that keeps light dismiss switched off while a press is under way. Setting ClickDownPoint
 * turns it off, and setting ClickUpPoint turns it back on; if no release arrives, a one-second
 * timer restores it. Both properties reach their handlers through the PropertyChanged event hooked
 * in the constructor. A separate pair of methods attaches and detaches close-event handlers on the
 * hosting window or parent popup, and every handler leads to CloseIfEnabled.
 */
using System.Reactive.Disposables;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Threading;

namespace VELMENIX.WebView2;

/// <summary>
/// This aware popup class prevents dismissal of a popup for 1 second of attempted.
/// </summary>
public class WebViewAwarePopup : Popup
{
    /// <summary>
    /// SetAndRaise raises PropertyChanged only when the value differs, so setting the same point
    /// twice in a row starts only one press.
    /// </summary>
    public static readonly DirectProperty<WebViewAwarePopup, Point> ClickDownPointProperty = AvaloniaProperty.RegisterDirect<WebViewAwarePopup, Point>(
        nameof(ClickDownPoint),
        x => x.ClickDownPoint,
        (x, y) => x.ClickDownPoint = y,
        defaultBindingMode: BindingMode.OneWay);

    public static readonly DirectProperty<WebViewAwarePopup, Point> ClickUpPointProperty = AvaloniaProperty.RegisterDirect<WebViewAwarePopup, Point>(
        nameof(ClickUpPoint),
        x => x.ClickUpPoint,
        (x, y) => x.ClickUpPoint = y,
        defaultBindingMode: BindingMode.OneWay);

    private IDisposable _deactivatedSubscription;

    private IDisposable _lostFocusSubscription;

    private IDisposable _parentClosedSubscription;
    private Point _clickDownPoint;
    private Point _clickUpPoint;
    /// <summary>
    /// Numbers each press so that a delayed callback can tell whether it still belongs to the
    /// latest press.
    /// </summary>
    private int _pressCount;

    public Point ClickDownPoint { set => SetAndRaise(ClickDownPointProperty, ref _clickDownPoint, value); get => _clickDownPoint; }
    public Point ClickUpPoint { set => SetAndRaise(ClickUpPointProperty, ref _clickUpPoint, value); get => _clickUpPoint; }

    public void OnMouseDown(Point p)
    {
        SetValue(Popup.IsLightDismissEnabledProperty, false);

        // Light dismiss comes back after one second even if no mouse-up ever arrives. Only the
        // timer of the latest press does so, so an earlier one cannot end a later press early.
        var press = ++_pressCount;
        Dispatcher.UIThread.Post(async () =>
        {
            await Task.Delay(TimeSpan.FromSeconds(1));
            // Example: press one sets the count to 1, and press two at 0.5 s sets it to 2. The
            // first timer then sees 2 ≠ 1 and does nothing, while the second restores light
            // dismiss at 1.5 s.
            if (press == _pressCount)
                SetValue(Popup.IsLightDismissEnabledProperty, true);
        }, DispatcherPriority.Background);
    }
    public void OnMouseUp(Point p)
    {
        // Leaves _pressCount alone, so the pending timer of this press still sets the same true
        // value later.
        SetValue(Popup.IsLightDismissEnabledProperty, true);
    }

    public WebViewAwarePopup()
    {

        this.PropertyChanged += WebViewAwarePopup_PropertyChanged;
    }

    private void WebViewAwarePopup_PropertyChanged(object sender, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Property == ClickDownPointProperty)
        {
            OnMouseDown(ClickDownPoint);
        }
        else if (e.Property == ClickUpPointProperty)
        {
            OnMouseUp(ClickUpPoint);
        }
    }

    /// <summary>
    /// Each Disposable stores the matching unsubscribe action, so UnsubscribeFromCloseEvents can
    /// detach handlers without knowing which top-level kind was found.
    /// </summary>
    private void SubscribeToCloseEvents()
    {
        var topLevel = TopLevel.GetTopLevel(this);
        if (topLevel is Window window)
        {
            _deactivatedSubscription = Disposable.Create(() => window.Deactivated -= OnWindowDeactivated);
            window.Deactivated += OnWindowDeactivated;

            if (window.PlatformImpl != null)
            {
                _lostFocusSubscription = Disposable.Create(() => window.LostFocus -= OnWindowLostFocus);
                window.LostFocus += OnWindowLostFocus;
            }
        }
        else if (topLevel is PopupRoot popupRoot)
        {
            if (popupRoot.Parent is Popup parentPopup)
            {
                _parentClosedSubscription = Disposable.Create(() => parentPopup.Closed -= OnParentClosed);
                parentPopup.Closed += OnParentClosed;
            }
        }
    }

    private void UnsubscribeFromCloseEvents()
    {
        // Null-conditional calls are needed because only the subscriptions matching the found top
        // level are ever assigned.
        _deactivatedSubscription?.Dispose();
        _lostFocusSubscription?.Dispose();
        _parentClosedSubscription?.Dispose();
    }

    private void OnWindowDeactivated(object sender, EventArgs e)
    {
        CloseIfEnabled();
    }

    private void OnWindowLostFocus(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        CloseIfEnabled();
    }

    private void OnParentClosed(object sender, EventArgs e)
    {
        CloseIfEnabled();
    }

    private void CloseIfEnabled()
    {
    }
}
