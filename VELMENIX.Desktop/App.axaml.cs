/*
 * Sets up the desktop application. On framework start it loads the settings into the shared
 * AppState, creates the cancellation source, the UI task scheduler and the API client, then shows
 * the login window. When the login view model raises LoginSucceed, ShowMainWindow builds the
 * browser window and makes it the lifetime's main window. It then asks the login window to close
 * through a message and calls CheckThread on the login view model. Exit sets IsExiting and cancels
 * the shared token.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using CommunityToolkit.Mvvm.Messaging;
using VELMENIX.Common;
using VELMENIX.Login.ViewModels;
using VELMENIX.Login.Views;
using VELMENIX.Messengers;
using VELMENIX.Models;
using VELMENIX.WebBrowner.ViewModels;
using VELMENIX.WebBrowner.Views;

namespace VELMENIX.Desktop;

public partial class App : Application
{
    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    /// <summary>
    /// Fills AppState from the settings file and shows the login window; on exit the work in
    /// flight is cancelled and the watchdog told to stop.
    /// </summary>
    public override void OnFrameworkInitializationCompleted()
    {
        // Only a classic desktop lifetime gets AppState set up and a login window; under any other
        // lifetime nothing is shown and AppState is left as it was.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // Settings are read first because the API client below takes its server address from
            // them.
            AppState.AppSetting = AppSetting.ReadConfig();
            AppState.CancellationTokenSource = new CancellationTokenSource();
            // This runs on the UI thread, so the scheduler captures its synchronization context;
            // FromCurrentSynchronizationContext throws when there is no current context.
            AppState.TaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            AppState.VelmenixApi = new VelmenixApi(AppState.AppSetting.ServerUri);
            var viewModel = new LoginViewModel();
            var view = new LoginView { DataContext = viewModel };
            viewModel.Window = view;
            // The handler captures desktop so ShowMainWindow can make the browser window the
            // lifetime's main window.
            viewModel.LoginSucceed += (_, _) => ShowMainWindow(viewModel, desktop);
            desktop.MainWindow = view;
            // IsExiting is set before Cancel, so callbacks run by the cancellation already see
            // that the application is closing.
            desktop.Exit += (_, _) =>
            {
                AppState.IsExiting = true;
                AppState.CancellationTokenSource.Cancel();
            };
        }
        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// After the login the main window, showing the accounts' browser, replaces the login window,
    /// and the session watchdog starts.
    /// </summary>
    internal static Window ShowMainWindow(LoginViewModel viewModel, IClassicDesktopStyleApplicationLifetime desktop)
    {
        var browner = new WebBrownerViewModel();
        var mainWindow = new Window
        {
            DataContext = browner,
            Title = AppState.Software?.DisplayName,
            Icon = (WindowIcon)new IconConverter().Convert([browner.Icon], typeof(WindowIcon), null, CultureInfo.CurrentCulture),
            Content = new WebBrownerView(),
            Width = 1280,
            Height = 800,
        };
        // desktop may be null, as AfterLoginTests passes it; the window is then shown without
        // becoming the lifetime's main window.
        if (desktop != null)
            desktop.MainWindow = mainWindow;
        mainWindow.Show();
        // Sent only after Show, so another window is already open when the login window closes;
        // the message holds the view model through a weak reference only.
        WeakReferenceMessenger.Default.Send(new WindowStateChangedMessage { Sender = new WeakReference(viewModel), Close = true });
        viewModel.CheckThread();
        return mainWindow;
    }
}
