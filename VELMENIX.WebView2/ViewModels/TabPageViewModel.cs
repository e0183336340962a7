using System;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace VELMENIX.WebView2.ViewModels
{
    /// <summary>
    /// One page tab of a MainBrownerViewModel: its WebView2 and the plugin bar of that WebView.
    /// </summary>
    public partial class TabPageViewModel(MainBrownerViewModel owner) : ObservableObject
    {
        public MainBrownerViewModel Owner { get; } = owner;

        [ObservableProperty]
        Uri indexUri;

        [ObservableProperty]
        WebView2 webView;

        [ObservableProperty]
        bool isVisible;

        [ObservableProperty]
        ObservableCollection<PluginViewModel> pluginViewModels;
    }
}
