/*
 * A window that closes itself when a WindowStateChangedMessage with Close set names its own
 * DataContext.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.Messaging;
using VELMENIX.Messengers;

namespace VELMENIX.Login.Views;

public partial class SelectProfileView : Window
{
    public SelectProfileView()
    {
        InitializeComponent();
        WeakReferenceMessenger.Default.Register<WindowStateChangedMessage>(this, (s, e) =>
        {
            // Each registered window gets every message, so it skips those whose target is another
            // view model.
            if (e.Sender.Target != DataContext)
            {
                return;
            }
            if (e.Close)
            {
                Close();
            }
        });
    }
}
