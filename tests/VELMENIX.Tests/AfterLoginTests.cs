/*
 * Drives the parts that follow the login: profile selection, the browser tabs of
 * WebBrownerViewModel, and the switch from the login window to the main window with its session
 * check. The constructor resets the static AppState for each test. Flurl's HttpTest intercepts API
 * calls, so each test sets only the answers it needs. Until polls a condition for work that
 * finishes asynchronously.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using CommunityToolkit.Mvvm.Messaging;
using Flurl.Http;
using Flurl.Http.Testing;
using VELMENIX.Common;
using VELMENIX.Desktop;
using VELMENIX.Login.ViewModels;
using VELMENIX.Login.Views;
using VELMENIX.Messengers;
using VELMENIX.Models;
using VELMENIX.Shared.Models;
using VELMENIX.Shared.Models.Api;
using VELMENIX.Shared.Models.Dt;
using VELMENIX.WebBrowner.Models;
using VELMENIX.WebBrowner.ViewModels;
using VELMENIX.WebBrowner.Views;

namespace VELMENIX.Tests;

// Behind the login, which the stand-in always refuses: each test starts from the state a login leaves.
public class AfterLoginTests
{
    public AfterLoginTests()
    {
        // AppState is static and xUnit builds a new instance per test, so this resets values an
        // earlier test may have changed, such as IsExiting, which the last test sets.
        AppState.AppSetting = new AppSetting { ServerUri = "https://127.0.0.1", SoftwareId = 2 };
        AppState.CancellationTokenSource = new CancellationTokenSource();
        AppState.VelmenixApi = new VelmenixApi(AppState.AppSetting.ServerUri);
        AppState.IsExiting = false;
    }

    /// <summary>
    /// Polls up to 100 times with 20 ms pauses, about 2 seconds. It returns without failing when
    /// the condition never holds, leaving the following asserts to fail.
    /// </summary>
    private static async Task Until(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++)
            await Task.Delay(20);
    }

    [AvaloniaFact]
    public async Task SelectProfile_lists_the_server_profiles_and_confirm_stores_the_choice_and_closes()
    {
        using var server = new HttpTest();
        // The profile data maps index to value; the list shows three pairs and starts on the
        // first, (0, 2).
        server.ForCallsTo("*/api/profileinfo").RespondWithJson(new ProfileInfoResult { Success = true, Data = new() { [0] = 2, [1] = 1, [2] = 3 } });
        var viewModel = new SelectProfileViewModel();
        var view = new SelectProfileView { DataContext = viewModel };
        view.Show();
        await Until(() => viewModel.ProfileInfos != null);

        var list = view.GetVisualDescendants().OfType<ListBox>().Single();
        Assert.Equal(3, list.ItemCount);
        Assert.Equal(new KeyValuePair<int, int>(0, 2), list.SelectedItem);
        list.SelectedIndex = 2;
        // The confirm button is found by its caption, and its command is executed directly rather
        // than clicked.
        view.GetVisualDescendants().OfType<Button>().Single(b => (string)b.Content == "确认").Command!.Execute(null);

        // Index 2 is the pair (2, 3), and ProfileId becomes 2, so the stored choice is the
        // selected pair's key.
        Assert.Equal(2, AppState.ProfileId);
        Assert.True(AppState.IsLogin);
        Assert.False(view.IsVisible);
    }

    /// <summary>
    /// Builds a tab whose profile name and source address come from the account's user name, with
    /// CPU-down mode off.
    /// </summary>
    private static BaseTabItem Tab(Account account) => new() { Account = account, ProfileName = account.UserName, DownCpuMode = false, Source = $"https://{account.UserName}.example/" };

    [AvaloniaFact]
    public async Task AddTab_opens_one_browser_per_user_name_with_the_account_settings()
    {
        var viewModel = new WebBrownerViewModel();
        var alice = Tab(new DtAccount { UserName = "alice", AllowCamera = true, AllowNewWindow = false, EnableExtension = true });
        await viewModel.AddTab(alice);
        // A second tab for the same user name adds no tab, and the first tab keeps its browser.
        await viewModel.AddTab(Tab(new Account { UserName = "alice" }));

        var browner = Assert.Single(viewModel.Tabs).Browner;
        Assert.Same(alice.Browner, browner);
        // The browser takes the account's camera, new-window and extension settings; microphone
        // stays false because that account does not set it, and DownCpuMode comes from the tab.
        Assert.Equal(("alice", true, false, false, true, false), (browner.ProfileName, browner.AllowCamera, browner.AllowMicrophone, browner.AllowNewWindow, browner.EnableExtension, browner.DownCpuMode));
        // The browser starts with one page at the tab's source.
        Assert.Equal("https://alice.example/", Assert.Single(browner.TabPages).WebView.Source.ToString());
    }

    [AvaloniaFact]
    public async Task Only_the_selected_tab_is_visible_selection_wraps_and_removed_tabs_are_disposed()
    {
        var viewModel = new WebBrownerViewModel();
        var tabs = new[] { "alice", "bob", "carol" }.Select(name => Tab(new Account { UserName = name })).ToArray();
        foreach (var tab in tabs)
            await viewModel.AddTab(tab);

        // The last tab added becomes selected, and only its web view is visible.
        Assert.Same(tabs[2], viewModel.SelectedTab);
        Assert.Equal(new[] { false, false, true }, tabs.Select(t => t.Browner.TabPages[0].WebView.WebViewIsVisible));
        // TabDown from the last tab wraps to the first, and TabUp from the first wraps back to the
        // last.
        await viewModel.TabDown();
        Assert.Same(tabs[0], viewModel.SelectedTab);
        await viewModel.TabUp();
        Assert.Same(tabs[2], viewModel.SelectedTab);
        Assert.Equal(new[] { false, false, true }, tabs.Select(t => t.IsVisible));

        viewModel.RemoveTab(tabs[1]);
        // Removing a tab empties its browser's pages.
        Assert.Empty(tabs[1].Browner.TabPages);
        viewModel.RemoveTab(tabs[2]);
        // Removing the selected tab selects the one left and makes it visible.
        Assert.Same(tabs[0], viewModel.SelectedTab);
        Assert.True(tabs[0].IsVisible);
        viewModel.RemoveAllTab();
        Assert.Empty(viewModel.Tabs);
        Assert.Empty(tabs[0].Browner.TabPages);
    }

    [AvaloniaFact]
    public async Task LoginSucceed_opens_the_main_window_and_the_watchdog_ends_an_invalid_session()
    {
        using var server = new HttpTest();
        // The session check answers with InvalidApiToken, the answer that must end the session.
        server.ForCallsTo("*/api/session").RespondWithJson(new ApiResult<object> { Ret = true, Code = ApiStatus.InvalidApiToken, Message = "invalid" });
        AppState.License = new LoginResult();
        // A token is put on the client so the test can see that ending the session takes it off
        // again.
        AppState.VelmenixApi.Client.WithOAuthBearerToken("token");
        var login = new LoginViewModel();
        var loginView = new LoginView { DataContext = login };
        loginView.Show();

        // With desktop null, the main window is shown but belongs to no lifetime.
        var mainWindow = App.ShowMainWindow(login, null);
        Assert.IsType<WebBrownerView>(mainWindow.Content);
        Assert.IsType<WebBrownerViewModel>(mainWindow.DataContext);
        Assert.True(mainWindow.IsVisible);
        // The login window is hidden by the message ShowMainWindow sends.
        Assert.False(loginView.IsVisible);

        // License becomes null once the session check has handled the invalid-token answer.
        await Until(() => AppState.License == null);
        // IsExiting is set right away so the check started by CheckThread is told to stop before
        // the next test.
        AppState.IsExiting = true;
        Assert.Null(AppState.License);
        // FirstOrDefault gives null when no Authorization header is left, hence the empty-string
        // fallback.
        Assert.DoesNotContain("token", AppState.VelmenixApi.Client.Headers.FirstOrDefault("Authorization") ?? "");
        server.ShouldHaveCalled("*/api/session");
    }
}
