/*
 * Drives the login window's view model: at construction it runs a startup sequence on the UI
 * scheduler that resolves the server address, loads the software entry, checks for the WebView2
 * runtime and checks for updates, in that order, because each step relies on API settings or
 * selections made by the one before. Login sends the entered credentials for the selected
 * software, saves them on success, shows a profile dialog and then raises LoginSucceed.
 * CheckThread is a separate background loop that revalidates the session every 30 seconds and
 * exits the process when the license is revoked or the server stays unreachable. All of these
 * share state through AppState.
 */
using QuaneniaSoftware.UI.Avalonia.Controls;
using VELMENIX.Login.Views;
using VELMENIX.Login.XrayCore;
using VELMENIX.Common;
using VELMENIX.Models;
using VELMENIX.Shared.Models.Api;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Flurl.Http;
using Material.Icons;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace VELMENIX.Login.ViewModels
{
    public partial class LoginViewModel : ViewModelBase
    {
        [ObservableProperty]
        private string _userName;

        [ObservableProperty]
        private string _password;

        [ObservableProperty]
        private bool _rememberMe;

        [ObservableProperty]
        private ObservableCollection<ApiSoftwareDto> _apiSoftwareDtos;

        [ObservableProperty]
        private ApiSoftwareDto _selectedApiSoftwareDto;

        /// <summary>
        /// Starts as true but is always overwritten from the saved settings in the constructor.
        /// </summary>
        [ObservableProperty]
        private bool _isForcedLogin = true;

        /// <summary>
        /// Holds the scheduler of the constructing thread, so the startup work and its property
        /// changes run on the UI context.
        /// </summary>
        [ObservableProperty]
        private TaskScheduler _taskScheduler;

        /// <summary>
        /// Passed as the name argument to GetSoftware when the software list is loaded.
        /// </summary>
        [ObservableProperty]
        private string _softwareName;

        public event EventHandler<EventArgs> LoginSucceed;

        public LoginViewModel()
        {
            // 启用长路径支持
            EnableLongPathSupport();
            // Saved credentials and options are loaded before the startup task runs, so the form
            // is filled even if the server calls fail.
            Title = "用户登录";
            Icon = MaterialIconKind.Login;
            IsForcedLogin = AppState.AppSetting.IsForcedLogin;
            RememberMe = AppState.AppSetting.RememberMe;
            UserName = AppState.AppSetting.UserName;
            Password = AppState.AppSetting.Password;
            // FromCurrentSynchronizationContext throws InvalidOperationException when the current
            // thread has no synchronization context, so the view model must be built on the UI
            // thread.
            TaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            // The lambda is async, so the task returned by StartNew finishes at the first await;
            // nothing here waits for the whole sequence.
            Task.Factory.StartNew(async () => {
                IsLoading = true;
                try
                {
                    // 获取服务器URL
                    await GetServer();
                    // 获取软件列表
                    await LoadSoftwares();
                    // Runs after GetServer, which may already have called XrayController.Init.
                    XrayController.DeleteConfig();
                    // InitializeWebView2
                    await InitializeWebView2();
                    // 检查版本更新
                    await CheckVersion();
                }
                catch (Exception e)
                {
                    // Any exception from the steps above ends the sequence early, so later steps,
                    // such as the version check, are skipped.
                    Console.WriteLine("Failed to start: " + e.Message);
                }
                finally
                {
                    IsLoading = false;
                }
            }, AppState.CancellationTokenSource.Token, TaskCreationOptions.None, TaskScheduler);
        }

        /// <summary>
        /// Sets the Windows LongPathsEnabled DWORD to 1 when it is absent or holds another value;
        /// on other platforms nothing happens.
        /// </summary>
        private void EnableLongPathSupport()
        {
            if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
            {
                try
                {
                    // Opening HKLM for writing needs administrator rights; without them the call
                    // throws and the empty catch ignores it, so the login continues either way.
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\FileSystem", true))
                    {
                        if (key != null)
                        {
                            object currentValue = key.GetValue("LongPathsEnabled");
                            // A stored value of a type other than int makes this cast throw, which
                            // the same catch swallows.
                            if (currentValue == null || (int)currentValue != 1)
                            {
                                key.SetValue("LongPathsEnabled", 1, RegistryValueKind.DWord);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Starts a background loop that runs until AppState.IsExiting becomes true and stops the
        /// Xray core when it ends.
        /// </summary>
        public void CheckThread()
        {
            Task.Factory.StartNew(async () => {
                var errorCount = 0;
                while (AppState.IsExiting is false)
                {
                    // While no license or API exists, nothing is checked and errorCount does not
                    // change, so clearing License below stops further checks.
                    if (AppState.License != null && AppState.VelmenixApi != null)
                    {
                        XrayCore.XrayController.CheckRunning();
                        var result = await AppState.VelmenixApi.ValidateSession(AppState.CancellationTokenSource.Token);
                        if (result.Ret)
                        {
                            // SessionValid resets the failure counter; any other code that is not
                            // one of the three fatal ones counts as a failure.
                            if (result.Code == ApiStatus.SessionValid)
                            {
                                errorCount = 0;
                            }
                            else if (result.Code == ApiStatus.InvalidApiToken ||
                                     result.Code == ApiStatus.LicenseExpired ||
                                     result.Code == ApiStatus.DeviceLimitExceeded)
                            {
                                // Clearing the bearer token and License before the prompt means
                                // later iterations skip validation while the user reads the
                                // message.
                                AppState.VelmenixApi.Client.WithOAuthBearerToken("");
                                AppState.License = null;

                                // The prompt must run on the UI scheduler; awaiting the outer task
                                // only waits for the prompt to start, and Environment.Exit then
                                // ends the process after OK is pressed.
                                await Task.Factory.StartNew(async () => {
                                    await UserPromptBuilder.Configure()
                                        .WithTitle("信息")
                                        .WithHeaderContent("警告")
                                        .WithContent(result.Message)
                                        .WithStandardButtons(MessageBoxButtons.OK)
                                        .WithStatusImage(MessageBoxImage.Warning)
                                        .WithDisplayMode(UserPromptDisplayMode.Modal)
                                        .Show();
                                    Environment.Exit(0);
                                }, CancellationToken.None, TaskCreationOptions.None, AppState.TaskScheduler);
                            }
                            else
                            {
                                errorCount++;
                            }
                        }
                        else
                        {
                            errorCount++;
                        }
                    }
                    // With a 30 second delay per round, 120 failures in a row is about 120 × 30 =
                    // 3600 seconds, or one hour without a valid answer.
                    if (errorCount >= 120)
                    {
                        AppState.VelmenixApi.Client.WithOAuthBearerToken("");
                        AppState.License = null;

                        // Reset so the same exit prompt is not scheduled again on the next round
                        // before the process exits.
                        errorCount = 0;
                        await Task.Factory.StartNew(async () => {
                            await UserPromptBuilder.Configure()
                                .WithTitle("信息")
                                .WithHeaderContent("警告")
                                .WithContent("与服务器的连接异常，即将关闭软件！")
                                .WithStandardButtons(MessageBoxButtons.OK)
                                .WithStatusImage(MessageBoxImage.Warning)
                                .WithDisplayMode(UserPromptDisplayMode.Modal)
                                .Show();
                            Environment.Exit(0);
                        }, CancellationToken.None, TaskCreationOptions.None, AppState.TaskScheduler);
                    }
                    // 延迟30秒
                    await Task.Delay(TimeSpan.FromSeconds(30));
                }
                XrayCore.XrayController.XrayStop();
            });
        }

        [RelayCommand]
        public void Register()
        {
            // UseShellExecute is needed for a URL, so the default browser opens it instead of it
            // being run as a program.
            Process.Start(new ProcessStartInfo { FileName = "https://portal.example/Home/Register", UseShellExecute = true });
        }

        [RelayCommand]
        public async Task Login()
        {
            // With no software selected, nothing happens and no message is shown; this happens
            // when LoadSoftwares did not succeed.
            if (SelectedApiSoftwareDto is null)
                return;
            if (string.IsNullOrWhiteSpace(UserName) || string.IsNullOrWhiteSpace(Password))
            {
                await UserPromptBuilder.Configure()
                    .WithTitle("信息")
                    .WithHeaderContent("信息")
                    .WithContent($"账号密码不能为空，请重新输入！")
                    .WithStandardButtons(MessageBoxButtons.OK)
                    .WithStatusImage(MessageBoxImage.Warning)
                    .WithDisplayMode(UserPromptDisplayMode.Modal)
                    .Show();
                return;
            }
            // The credentials are copied into the shared API object before the call, so they are
            // there for any later requests it makes.
            AppState.VelmenixApi.UserName = UserName;
            AppState.VelmenixApi.Password = Password;
            IsLoading = true;
            var loginResult = await AppState.VelmenixApi.LoginToSoftware(SelectedApiSoftwareDto.SoftwareId, IsForcedLogin, AppState.CancellationTokenSource.Token);
            IsLoading = false;
            // Ret false takes the Stop-icon branch below; Ret true with any code other than
            // Success shows the server's message with a warning icon.
            if (loginResult.Ret)
            {
                if (loginResult.Code == ApiStatus.Success)
                {
                    // 保存账号密码
                    AppState.AppSetting.IsForcedLogin = IsForcedLogin;
                    AppState.AppSetting.RememberMe = RememberMe;
                    AppState.AppSetting.UserName = UserName;
                    AppState.AppSetting.Password = Password;
                    AppState.AppSetting.SoftwareId = SelectedApiSoftwareDto.SoftwareId;
                    AppState.AppSetting.WriteConfig();
                    AppState.Software = SelectedApiSoftwareDto;
                    // timeSpan is negative while the license is still valid. Example: expiry 2.125
                    // days ahead gives -2.125 days, days = -2, partOfDay = -0.125 days = -3 hours,
                    // so the negation below shows 2天 03时 00分 00秒.
                    var timeSpan = DateTime.UtcNow - loginResult.Data.ExpirationDate;
                    var days = (int)timeSpan.TotalDays;
                    var partOfDay = TimeSpan.FromDays(timeSpan.TotalDays - days);
                    var hours = partOfDay.Hours;
                    var minutes = partOfDay.Minutes;
                    var seconds = partOfDay.Seconds;
                    var timeRemaining = $"{-days}天 {-hours:D2}时 {-minutes:D2}分 {-seconds:D2}秒";
                    var message = "恭喜你、登录成功！\n剩余可用时间为 " + timeRemaining;
                    await UserPromptBuilder.Configure()
                        .WithTitle("信息")
                        .WithHeaderContent("信息")
                        .WithContent(message)
                        .WithStandardButtons(MessageBoxButtons.OK)
                        .WithStatusImage(MessageBoxImage.Question)
                        .WithDisplayMode(UserPromptDisplayMode.Modal)
                        .Show();
                    // The profile dialog is modal and awaited, so LoginSucceed is raised only
                    // after it closes.
                    await new SelectProfileView()
                    {
                        DataContext = new SelectProfileViewModel(),
                        ShowActivated = true
                    }.ShowDialog(_window);
                    On_LoginSucceed();
                }
                else
                {
                    await UserPromptBuilder.Configure()
                        .WithTitle("信息")
                        .WithHeaderContent("警告")
                        .WithContent(loginResult.Message)
                        .WithStandardButtons(MessageBoxButtons.OK)
                        .WithStatusImage(MessageBoxImage.Warning)
                        .WithDisplayMode(UserPromptDisplayMode.Modal)
                        .Show();
                }
            }
            else
            {
                await UserPromptBuilder.Configure()
                        .WithTitle("信息")
                        .WithHeaderContent("警告")
                        .WithContent(loginResult.Message)
                        .WithStandardButtons(MessageBoxButtons.OK)
                        .WithStatusImage(MessageBoxImage.Stop)
                        .WithDisplayMode(UserPromptDisplayMode.Modal)
                        .Show();
            }
        }

        private async Task InitializeWebView2()
        {
            // GetAvailableBrowserVersionString throws when no WebView2 runtime is found; the catch
            // leaves version empty, which is the signal for the prompt below.
            var version = string.Empty;
            try
            {
                version = CoreWebView2Environment.GetAvailableBrowserVersionString();
            }
            catch (Exception) { }
            // Short-circuit evaluation means the prompt appears only when no runtime version was
            // found, and the installer runs only if the user answers Yes.
            if (string.IsNullOrEmpty(version) &&
                await UserPromptBuilder.Configure()
                    .WithTitle("信息")
                    .WithHeaderContent("警告")
                    .WithContent($"软件运行插件没有安装，软件无法正常运行，是否进行自动下载安装？")
                    .WithStandardButtons(MessageBoxButtons.YesNo)
                    .WithStatusImage(MessageBoxImage.Information)
                    .WithDisplayMode(UserPromptDisplayMode.Modal)
                    .Show() == MessageBoxResult.Yes)
            {
                await WebView2AutoInstaller.CheckAndInstallAsync();
            }
        }

        /// <summary>
        /// Chooses how the API client reaches the server; this must run before any other API call
        /// in the startup sequence.
        /// </summary>
        private async Task GetServer()
        {
            var result = await AppState.VelmenixApi.GetServerUri();
            if (result.Success)
            {
                // A bare IP address is used directly as an HTTPS base URI; anything else is passed
                // to XrayController.Init, and API traffic goes through the local HTTP proxy on
                // XrayController.HttpPort with a fixed base URI.
                if (IPAddress.TryParse(result.ServerUri, out System.Net.IPAddress notUsed))
                {
                    AppState.AppSetting.ServerUri = $"https://{result.ServerUri}";
                    AppState.VelmenixApi.SetBaseUri(AppState.AppSetting.ServerUri);
                }
                else
                {
                    XrayController.Init(result.ServerUri);
                    AppState.AppSetting.ServerUri = "https://portal.example";
                    AppState.VelmenixApi.SetBaseUri(AppState.AppSetting.ServerUri);
                    AppState.VelmenixApi.Proxy = $"http://127.0.0.1:{XrayController.HttpPort}";
                    AppState.VelmenixApi.InitClient();
                }
            }
            else
            {
                // When the address cannot be resolved, the process exits after the prompt, so the
                // later startup steps never run.
                await UserPromptBuilder.Configure()
                    .WithTitle("信息")
                    .WithHeaderContent("警告")
                    .WithContent("连接服务器失败，程序即将退出，请联系软件管理员！")
                    .WithStandardButtons(MessageBoxButtons.OK)
                    .WithStatusImage(MessageBoxImage.Warning)
                    .WithDisplayMode(UserPromptDisplayMode.Modal)
                    .Show();
                Environment.Exit(0);
            }
        }

        private async Task LoadSoftwares()
        {
            var result = await AppState.VelmenixApi.GetSoftware(null, SoftwareName, AppState.CancellationTokenSource.Token);
            if (result.Ret)
            {
                // The collection expression wraps result.Data as its only item, so the list always
                // holds exactly one entry and the count check below always passes.
                ApiSoftwareDtos = new ObservableCollection<ApiSoftwareDto>([result.Data]);
                if (ApiSoftwareDtos.Count > 0)
                {
                    // The saved SoftwareId is preferred; if no entry matches, the first entry is
                    // selected. When Ret is false, the selection stays null.
                    SelectedApiSoftwareDto = ApiSoftwareDtos.FirstOrDefault(software => software.SoftwareId == AppState.AppSetting.SoftwareId);
                    if (SelectedApiSoftwareDto is null)
                    {
                        SelectedApiSoftwareDto = ApiSoftwareDtos[0];
                    }
                }
            }
        }

        private async Task CheckVersion()
        {
            var checkVersionResult = await AppState.VelmenixApi.CheckVersion(AppState.CancellationTokenSource.Token);
            // The announcement returned by the version check is shown as an awaited modal dialog
            // before the version comparison starts.
            if (checkVersionResult.Ret && checkVersionResult.Data.ShowAnnouncement)
            {
                var announcementUri = new Uri(new Uri(AppState.AppSetting.ServerUri), $"/Home/Announcement?softwareId={checkVersionResult.Data.SoftwareId}");
                await new AnnouncementView()
                {
                    DataContext = new AnnouncementViewModel()
                    {
                        Uri = announcementUri,
                    }
                }.ShowDialog(_window);
            }
            var software = SelectedApiSoftwareDto;
            if (software is null)
                return;
            var versionInfo = FileVersionInfo.GetVersionInfo(Process.GetCurrentProcess().MainModule.FileName);
            // Version compares numeric parts, so 1.2.10 is newer than 1.2.9. A missing or
            // malformed version string throws, which ends the startup sequence in the
            // constructor's catch.
            if (new Version(software.Version) > new Version(versionInfo.FileVersion))
            {
                // An optional update asks first; a forced update skips the question and starts the
                // updater at once.
                if (!software.IsForcedUpdate)
                {
                    if (await UserPromptBuilder.Configure()
                        .WithTitle("信息")
                        .WithHeaderContent("提示")
                        .WithContent($"发现新版本，是否更新软件?")
                        .WithStandardButtons(MessageBoxButtons.YesNo)
                        .WithStatusImage(MessageBoxImage.Information)
                        .WithDisplayMode(UserPromptDisplayMode.Modal)
                        .Show() == MessageBoxResult.Yes)
                    {
                        var folder = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                        // The updater gets the download URL, the install folder and the path of
                        // the running executable; ArgumentList quotes each one separately, so
                        // paths with spaces stay whole.
                        var arguments = new List<string>
                        {
                           software.DownloadUrl,
                            folder,
                            Process.GetCurrentProcess().MainModule.FileName
                        };
                        var updaterStartInfo = new ProcessStartInfo { FileName = Path.Combine(folder, "VELMENIX.Updater.Desktop.exe"), UseShellExecute = true };
                        foreach (var argument in arguments)
                        {
                            updaterStartInfo.ArgumentList.Add(argument);
                        }
                        Process.Start(updaterStartInfo);
                        // The process exits right after the updater starts, so the executable it
                        // may replace is no longer running.
                        Environment.Exit(0);
                    }
                }
                else
                {
                    var folder = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                    var arguments = new List<string>
                    {
                        software.DownloadUrl,
                        folder,
                        Process.GetCurrentProcess().MainModule.FileName
                    };
                    var updaterStartInfo = new ProcessStartInfo { FileName = Path.Combine(folder, "VELMENIX.Updater.Desktop.exe"), UseShellExecute = true };
                    foreach (var argument in arguments)
                    {
                        updaterStartInfo.ArgumentList.Add(argument);
                    }
                    Process.Start(updaterStartInfo);
                    Environment.Exit(0);
                }
            }
            // This second announcement comes from the software entry and is shown without
            // awaiting, so the startup sequence finishes while the dialog stays open.
            if (software.ShowAnnouncement)
            {
                var announcementUri = new Uri(new Uri(AppState.AppSetting.ServerUri), $"/Home/Announcement?softwareId={software.SoftwareId}");
                var announcementView = new AnnouncementView()
                {
                    DataContext = new AnnouncementViewModel()
                    {
                        Uri = announcementUri,
                    }
                };
                _ = announcementView.ShowDialog(_window);
            }
        }

        /// <summary>
        /// Raises LoginSucceed for its subscribers; with none attached, the null-conditional call
        /// does nothing.
        /// </summary>
        public void On_LoginSucceed()
        {
            LoginSucceed?.Invoke(this, EventArgs.Empty);
        }
    }
}
