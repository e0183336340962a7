/*
 * Runs a tabbed browser: each tab pairs a TabPageViewModel with its own WebView2 control, and this
 * class keeps the collection and the selected tab. AddTab builds the control from this view
 * model's settings and adds and selects the tab before the control has initialized. Handlers
 * attached after initialization turn pop-ups into new tabs or in-place navigation, and decide
 * permission requests. Every tab shares one user data folder next to the executable, and the first
 * tab to initialize supplies the environment that later tabs reuse. RemoveTab and RemoveAllTab
 * detach those handlers before disposing each control, and the remaining commands move the
 * selection with wrap-around.
 */
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Tabalonia.Controls;

namespace VELMENIX.WebView2.ViewModels
{
    public partial class MainBrownerViewModel : ObservableObject
    {
        /// <summary>
        /// Like DownCpuMode and IsInPrivateMode, this is copied onto each new WebView2 and
        /// PluginViewModel when it is created. The property-changed handler forwards only
        /// IsVisible, so changing these later does not reach tabs already open.
        /// </summary>
        [ObservableProperty]
        private string profileName = string.Empty;

        /// <summary>
        /// Home page that AddTab opens when it is given no URL, or one that is not absolute.
        /// </summary>
        [ObservableProperty]
        Uri indexUri = new Uri("https://www.baidu.com");

        [ObservableProperty]
		string title = string.Empty;

        /// <summary>
        /// Read when a page asks for a new window: true opens a new tab, false loads the address in
        /// the requesting view.
        /// </summary>
        [ObservableProperty]
        bool allowNewWindow = true;

        [ObservableProperty]
        bool allowCamera;

        [ObservableProperty]
        bool allowMicrophone;

        [ObservableProperty]
        bool enableThumbDrag;

        /// <summary>
        /// The generated IsVisible property is the one that MainBrownerViewModel_PropertyChanged
        /// forwards to every tab's WebView.
        /// </summary>
        [ObservableProperty]
        public bool _isVisible;

        [ObservableProperty]
        bool downCpuMode = true;

        [ObservableProperty]
        bool isInPrivateMode = true;

        [ObservableProperty]
        int zIndex;

        [ObservableProperty]
        ObservableCollection<TabPageViewModel> _tabPages;

        [ObservableProperty]
        TabPageViewModel _selectedTabPage;


        [ObservableProperty]
        CoreWebView2Environment environment;

        [ObservableProperty]
        CoreWebView2ControllerOptions controllerOptions;

        [ObservableProperty]
        private IBrush imageBackGround;

        [ObservableProperty]
        private bool enableExtension;

        /// <summary>
        /// Set once, by the first tab whose WebView2 initializes successfully, and never cleared,
        /// even when that tab is removed.
        /// </summary>
        private WebView2 _parentWebView2;

        public MainBrownerViewModel()
        {
            // The backing field is assigned directly, so no change notification is raised and the
            // handler below is not yet attached.
            _tabPages = new ObservableCollection<TabPageViewModel>();
            this.PropertyChanged += MainBrownerViewModel_PropertyChanged;

            Title = "浏览器";
        }

        private void MainBrownerViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only IsVisible is forwarded. Each tab must already have its WebView set, which
            // AddTab does when it creates the tab.
            if (e.PropertyName == nameof(IsVisible) )
            {
                foreach (var item in TabPages)
                {
                    item.WebView.WebViewIsVisible = IsVisible;
                }
            }
        }

        [RelayCommand]
        public async Task AddTab(string url = null)
        {
            using var process = Process.GetCurrentProcess();
            // The folder is the full executable path with a suffix, so an app.exe gets an
            // app.exe.WebView2 folder beside it, and all tabs share it.
            var userFolder = $"{process.MainModule.FileName}.WebView2";
            if (!Directory.Exists(userFolder))
            {
                Directory.CreateDirectory(userFolder);
            };

            var path = Path.GetDirectoryName(process.MainModule.FileName);
            var extPath = Path.Combine(path, "Extensions");

            // Until a tab has initialized, each new control gets its own environment. After that,
            // new controls reuse the parent's environment.
            var webView = _parentWebView2 == null ? new WebView2() : new WebView2(_parentWebView2.Environment);
            webView.UserDataFolder = userFolder;
            webView.IsInPrivateMode = IsInPrivateMode;
            webView.ProfileName = ProfileName;
            webView.DownCpuMode = DownCpuMode;
            webView.ExtensionFolder = extPath;
            if (_parentWebView2 == null)
            {
                webView.EnableExtension = EnableExtension;
            }
            else
            {
                webView.EnableExtension = false;
            }
            webView.Title = "载入中...";

            // A relative string such as a bare host name fails the absolute-URI check, so null,
            // blank or relative input falls back to IndexUri.
            if (!string.IsNullOrWhiteSpace(url) && Uri.TryCreate(url, UriKind.Absolute, out var checkedUri))
            {
                webView.Source = checkedUri.AbsoluteUri;
            }
            else
            {
                webView.Source = IndexUri.AbsoluteUri;
            }
            var tabPage = new TabPageViewModel(this)
            {
                IndexUri = IndexUri,
                WebView = webView
            };

            // The tab is listed and selected right away, while its WebView2 is still initializing.
            // The handlers are attached only once initialization completes.
            TabPages.Add(tabPage);

            SelectedTabPage = tabPage;

            webView.CoreWebView2InitializationCompleted += async delegate (object? s, CoreWebView2InitializationCompletedEventArgs e)
            {
				// The first tab whose WebView2 initializes successfully becomes the parent. Tabs
				// created after that share its Environment and have extensions turned off, so
				// extensions load only in tabs created before any tab has initialized.
				if (_parentWebView2 == null && e.IsSuccess)
				{
                    _parentWebView2 = webView;
				}
				// A failed initialization leaves CoreWebView2 null, so the settings need success.
				if (e.IsSuccess)
				{
					webView.CoreWebView2.Settings.AreDevToolsEnabled = false;
					webView.CoreWebView2.Settings.IsStatusBarEnabled = false;

					webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = true;
					webView.CoreWebView2.Settings.IsPasswordAutosaveEnabled = false;
					webView.CoreWebView2.Settings.IsGeneralAutofillEnabled = false;
				}
                // The tab is shown even when initialization failed. Only the settings and the event
                // hooks depend on success.
                tabPage.IsVisible = true;
                if (e.IsSuccess)
                {
                    webView.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;
                    webView.CoreWebView2.PermissionRequested += CoreWebView2_PermissionRequested;
                }
            };

            webView.ExtensionPlugInitializationCompleted += async delegate (object? s, IList<ExtensionPlug> e) {
                // Rebuilds the tab's plugin list from the control's ExtensionPlugs each time the
                // event fires. Each plugin is numbered by its position.
                tabPage.PluginViewModels = new ObservableCollection<PluginViewModel>(webView.ExtensionPlugs.Select((ep, index) => {
                  
                    return new PluginViewModel() { 
                        IsInPrivateMode  = IsInPrivateMode,
                        ProfileName = ProfileName,
                        DownCpuMode = DownCpuMode,
                        Name = $"插件{index}", 
                        ExtensionPlug = ep, 
                        // A manifest may have no icons entry; the plugin then has no icon.
                        Icon = ep.Manifest["icons"]?.First is JProperty icon ? new Bitmap(Path.Combine(ep.BasePath, icon.Value.ToString())) : null,
                        ParentView2=webView,
                        MainBrownerViewModel =this
                    };
                }));
            };
        }

        /// <summary>
        /// AddTab contains no await, so it completes synchronously and Handled is set before this
        /// handler returns to WebView2.
        /// </summary>
        private async void CoreWebView2_NewWindowRequested(object? sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            if (AllowNewWindow)
            {
                await AddTab(e.Uri);
            }
            else
            {
                (sender as CoreWebView2)?.Navigate(e.Uri);
            }
            // Marks the request handled so WebView2 does not open its own window, whichever branch
            // ran.
            e.Handled = true;
        }

        private void CoreWebView2_PermissionRequested(object? sender, CoreWebView2PermissionRequestedEventArgs e)
        {
            // Only microphone and camera can be allowed, each by its own flag. Every other
            // permission kind is denied.
            switch (e.PermissionKind)
            {
                case CoreWebView2PermissionKind.Microphone:
                    e.State = AllowMicrophone ? CoreWebView2PermissionState.Allow : CoreWebView2PermissionState.Deny;
                    break;

                case CoreWebView2PermissionKind.Camera:
                    e.State = AllowCamera ? CoreWebView2PermissionState.Allow : CoreWebView2PermissionState.Deny;
                    break;

                default:
                    e.State = CoreWebView2PermissionState.Deny;
                    break;
            }
            // The decision is not stored in the profile, so the page's next request is decided
            // again from the current flags.
            e.SavesInProfile = false;
            e.Handled = true;
        }

        [RelayCommand]
        public void RemoveTab(DragTabItem item)
        {
            if (item.Content is not TabPageViewModel tabPage)
            {
                return;
            }

            // Both values are taken before removal. Removing C from [A, B, C] selects B, the new
            // last tab, while removing A selects the tab now at index 0, which is B.
            var isRemovingLast = TabPages.IndexOf(tabPage) == TabPages.Count - 1;
            var toBeRemovedIndex = TabPages.IndexOf(tabPage);
            TabPages.Remove(tabPage);

            if (TabPages.Count > 0)
            {
                // if removing last tab, select the previous
                SelectedTabPage = TabPages[isRemovingLast ? TabPages.Count - 1 : toBeRemovedIndex];
            }
            // CoreWebView2 is null when initialization failed or has not finished, in which case
            // no handlers were attached.
            if (tabPage.WebView.CoreWebView2 != null)
            {
                tabPage.WebView.CoreWebView2.NewWindowRequested -= CoreWebView2_NewWindowRequested;
                tabPage.WebView.CoreWebView2.PermissionRequested -= CoreWebView2_PermissionRequested;
            }
            tabPage.WebView.Dispose();
        }

        [RelayCommand]
        public void TabSelected ()
        {
            TabRight();
        }

        [RelayCommand]
        public void TabLeft()
        {
            if (TabPages.Count == 0)
            {
                return;
            }
            int index = 0;
            if (SelectedTabPage == null) index = 0;
            else
            {
                index= TabPages.IndexOf(SelectedTabPage);
                index--;
                if (index < 0)
                {
                    index = TabPages.Count - 1;
                }
            }
            SelectedTabPage = TabPages[index];
        }

        [RelayCommand]
        public void TabRight()
        {
            if (TabPages.Count == 0)
            {
                return;
            }
            int index = 0;
            if (SelectedTabPage == null) index = 0;
            else
            {
                index = TabPages.IndexOf(SelectedTabPage);
                index++;
                if (index > TabPages.Count - 1)
                {
                    index = 0;
                }
            }
            SelectedTabPage = TabPages[index];
        }

        [RelayCommand]
        public void TabUp()
        {
            if (TabPages.Count == 0)
            {
                return;
            }
            int index = 0;
            if (SelectedTabPage == null) index = 0;
            else
            {
                index = TabPages.IndexOf(SelectedTabPage);
                index--;
                if (index < 0)
                {
                    index = TabPages.Count - 1;
                }
            }
            SelectedTabPage = TabPages[index];
        }

        [RelayCommand]
        public void TabDown()
        {
            TabRight();
        }

        [RelayCommand]
        public void RemoveAllTab()
        {
            // The collection is cleared only after the loop, because removing items while
            // enumerating would throw. SelectedTabPage is not changed here.
            foreach (TabPageViewModel tabPage in TabPages)
            {
                if (tabPage.WebView.CoreWebView2 != null)
                {
                    tabPage.WebView.CoreWebView2.NewWindowRequested -= CoreWebView2_NewWindowRequested;
                    tabPage.WebView.CoreWebView2.PermissionRequested -= CoreWebView2_PermissionRequested;
                }
                tabPage.WebView.Dispose();
            }
            TabPages.Clear();
        }

    }

}
