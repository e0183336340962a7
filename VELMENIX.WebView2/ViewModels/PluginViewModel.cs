using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Web.WebView2.Core;

namespace VELMENIX.WebView2.ViewModels
{
    /// <summary>
    /// A browser extension's button in a tab's plugin bar. Its popup holds a WebView2 that shares the
    /// parent WebView's environment and profile and shows the extension's popup page.
    /// </summary>
    public partial class PluginViewModel : ObservableObject
    {
        public bool IsInPrivateMode { get; set; }
        public string ProfileName { get; set; }
        public bool DownCpuMode { get; set; }
        public string Name { get; set; }
        public ExtensionPlug ExtensionPlug { get; set; }
        public Bitmap Icon { get; set; }
        public WebView2 ParentView2 { get; set; }
        public MainBrownerViewModel MainBrownerViewModel { get; set; }
        public double Width { get; set; } = 400;
        public double Height { get; set; } = 600;

        [ObservableProperty]
        bool isPopupOpen;

        [ObservableProperty]
        WebView2 webView;

        [RelayCommand]
        public void TogglePopup()
        {
            if (WebView == null)
            {
                // The extension's files are served through the virtual host named after its id
                // (mapped per WebView, as WebView2.InitializeWebView2 does for the parent).
                var popup = (ExtensionPlug.Manifest["action"] ?? ExtensionPlug.Manifest["browser_action"])?["default_popup"];
                var webView = new WebView2(ParentView2.Environment)
                {
                    UserDataFolder = ParentView2.UserDataFolder,
                    IsInPrivateMode = IsInPrivateMode,
                    ProfileName = ProfileName,
                    DownCpuMode = DownCpuMode,
                    Source = $"https://{ExtensionPlug.Id}/{popup}"
                };
                webView.CoreWebView2InitializationCompleted += (s, e) =>
                    webView.CoreWebView2?.SetVirtualHostNameToFolderMapping(ExtensionPlug.Id, ExtensionPlug.BasePath, CoreWebView2HostResourceAccessKind.Allow);
                WebView = webView;
            }
            IsPopupOpen = !IsPopupOpen;
        }
    }
}
