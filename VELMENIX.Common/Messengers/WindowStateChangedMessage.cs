using System;

namespace VELMENIX.Messengers;

/// <summary>
/// Asks the window whose DataContext is Sender.Target to hide and/or close.
/// </summary>
public class WindowStateChangedMessage
{
    public WeakReference Sender { get; set; }
    public bool Close { get; set; }
    public bool Hide { get; set; }
}
