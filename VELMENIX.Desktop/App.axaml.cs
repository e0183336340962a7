using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using VELMENIX.Common;
using VELMENIX.Login.ViewModels;
using VELMENIX.Login.Views;
using VELMENIX.Models;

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
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            AppState.AppSetting = AppSetting.ReadConfig();
            AppState.CancellationTokenSource = new CancellationTokenSource();
            AppState.TaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            AppState.VelmenixApi = new VelmenixApi(AppState.AppSetting.ServerUri);
            var viewModel = new LoginViewModel();
            var view = new LoginView { DataContext = viewModel };
            viewModel.Window = view;
            desktop.MainWindow = view;
            desktop.Exit += (_, _) =>
            {
                AppState.IsExiting = true;
                AppState.CancellationTokenSource.Cancel();
            };
        }
        base.OnFrameworkInitializationCompleted();
    }
}
