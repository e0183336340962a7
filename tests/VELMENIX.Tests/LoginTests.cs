/*
 * Tests the login window against answers set through Flurl's HttpTest: the server lookup, the
 * software list and a login the server refuses. It also covers the announcement window and the
 * settings file. Each test gets its own temporary config path, deleted in Dispose, and fresh
 * AppState values. StartAsync waits for the view model's startup loading before a test acts.
 */
using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using Flurl.Http.Testing;
using QuaneniaSoftware.UI.Avalonia.Controls;
using VELMENIX.Common;
using VELMENIX.Login.ViewModels;
using VELMENIX.Login.Views;
using VELMENIX.Models;
using VELMENIX.Shared.Models.Api;

namespace VELMENIX.Tests;

public class LoginTests : IDisposable
{
    public LoginTests()
    {
        // A new GUID file name per test keeps tests from reading each other's settings;
        // File.Delete in Dispose does nothing when no file was written.
        AppSetting.ConfigPath = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.json");
        AppState.AppSetting = new AppSetting { UserName = "alice", Password = "secret", SoftwareId = 2, ServerUri = "https://127.0.0.1" };
        AppState.CancellationTokenSource = new CancellationTokenSource();
        AppState.VelmenixApi = new VelmenixApi(AppState.AppSetting.ServerUri);
    }

    public void Dispose() => File.Delete(AppSetting.ConfigPath);

    // The server as the stand-in answers: its address is an IP, one software, and every login refused.
    private static HttpTest Serve()
    {
        var server = new HttpTest();
        server.ForCallsTo("*/api/server").RespondWithJson(new ServerUriResult { Success = true, ServerUri = "127.0.0.1" });
        server.ForCallsTo("*/api/software*").RespondWithJson(new ApiResult<ApiSoftwareDto> { Ret = true, Data = new ApiSoftwareDto { SoftwareId = 2, DisplayName = "VELMENIX", Version = "1.0.0.0" } });
        server.ForCallsTo("*/api/login").RespondWithJson(new ApiResult<LoginResult> { Ret = true, Code = ApiStatus.LoginFailed, Message = "refused" });
        return server;
    }

    private static async Task<LoginViewModel> StartAsync()
    {
        var viewModel = new LoginViewModel();
        // Waits up to about 2 seconds for a software to be selected, then 100 ms more before
        // handing the view model over.
        for (var i = 0; i < 100 && viewModel.SelectedApiSoftwareDto is null; i++)
            await Task.Delay(20);
        await Task.Delay(100);
        return viewModel;
    }

    [AvaloniaFact]
    public async Task Start_fills_the_combo_and_stops_at_the_refused_WebView2_prompt()
    {
        using var server = Serve();
        var viewModel = await StartAsync();
        var view = new LoginView { DataContext = viewModel };
        view.Show();
        var combo = view.GetVisualDescendants().OfType<ComboBox>().Single();
        Assert.Equal("用户登录", view.Title);
        // One software comes back, and its SoftwareId 2 matches the setting, so it is the selected
        // item.
        Assert.Equal(1, combo.ItemCount);
        Assert.Equal(2, ((ApiSoftwareDto)combo.SelectedItem).SoftwareId);
        // The setting's ServerUri is unchanged by the server lookup's answer.
        Assert.Equal("https://127.0.0.1", AppState.AppSetting.ServerUri);
        Assert.False(viewModel.IsLoading);
        // No RingSpinner is left in the tree once loading has ended.
        Assert.Empty(view.GetVisualDescendants().OfType<RingSpinner>());
        // No version call is made at start.
        server.ShouldNotHaveCalled("*/api/version*");
    }

    [AvaloniaFact]
    public async Task Login_with_an_empty_password_calls_no_server_and_its_prompt_is_refused()
    {
        using var server = Serve();
        var viewModel = await StartAsync();
        // With an empty password, Login makes no server call; its prompt's licence refusal comes
        // out of Login as LicenseException.
        viewModel.Password = "";
        await Assert.ThrowsAsync<LicenseException>(viewModel.Login);
        server.ShouldNotHaveCalled("*/api/login");
    }

    [AvaloniaFact]
    public async Task Login_passes_the_refusal_of_the_server_on_to_a_refused_prompt()
    {
        using var server = Serve();
        var viewModel = await StartAsync();
        await Assert.ThrowsAsync<LicenseException>(viewModel.Login);
        // The request body carries the user name from the settings, and the login call is made
        // exactly once.
        server.ShouldHaveCalled("*/api/login").WithRequestBody("*\"UserName\":\"alice\"*").Times(1);
        Assert.False(viewModel.IsLoading);
        // A refused login leaves License null, resets IsLoading and writes no config file.
        Assert.Null(AppState.License);
        Assert.False(File.Exists(AppSetting.ConfigPath));
    }

    [AvaloniaFact]
    public void AnnouncementView_shows_its_page_in_the_web_view()
    {
        var uri = new Uri("https://127.0.0.1/Home/Announcement?softwareId=2");
        var view = new AnnouncementView { DataContext = new AnnouncementViewModel { Uri = uri } };
        view.Show();
        Assert.Equal("软件公告", view.Title);
        Assert.NotNull(view.Icon);
        // The web view's Source is the absolute form of the page address.
        Assert.Equal(uri.AbsoluteUri, view.GetVisualDescendants().OfType<VELMENIX.WebView2.WebView2>().Single().Source);
    }

    [Fact]
    public void Settings_round_trip_through_the_config_file()
    {
        // With no config file, ReadConfig returns the defaults.
        Assert.Equivalent(new AppSetting(), AppSetting.ReadConfig());
        var setting = new AppSetting { IsForcedLogin = false, RememberMe = true, UserName = "bob", Password = "pw", SoftwareId = 3, ServerUri = "https://127.0.0.1", XrayPath = "xray" };
        // WriteConfig saves to ConfigPath, and ReadConfig must read back every property set here.
        setting.WriteConfig();
        Assert.Equivalent(setting, AppSetting.ReadConfig());
    }
}
