/*
 * Login window that hides or closes itself when a WindowStateChangedMessage arrives whose sender
 * target is the window's current DataContext.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;
using QuaneniaSoftware.UI.Avalonia.Controls;
using DialogHostAvalonia;
using VELMENIX.Messengers;
using VELMENIX.Shared.Models.Api;
using CommunityToolkit.Mvvm.Messaging;
using Avalonia.Layout;
namespace VELMENIX.Login.Views
{
    public partial class LoginView : Window
    {
        public LoginView()
        {
            InitializeComponent();
            // The window registers itself as the recipient on the shared default messenger.
            WeakReferenceMessenger.Default.Register<WindowStateChangedMessage>(this, (_, e) =>
            {
                // Messages for other view models are ignored.
                if (e.Sender.Target != DataContext) return;
                // If Hide and Close are both set, the window hides first and then closes.
                if (e.Hide) Hide();
                if (e.Close) Close();
            });
        }
    }
}
