using CommunityToolkit.Mvvm.ComponentModel;
using VELMENIX.Shared.Models;
using VELMENIX.WebView2.ViewModels;
using System;

namespace VELMENIX.WebBrowner.Models
{
    /// <summary>
    /// An account's tab: the account, the browser settings it opens with and, once opened, its browser.
    /// </summary>
    public partial class BaseTabItem : ObservableObject, IDisposable
    {
        [ObservableProperty]
        private Account _account;

        [ObservableProperty]
        private string _profileName;

        [ObservableProperty]
        private bool _isInPrivateMode;

        [ObservableProperty]
        private bool _downCpuMode;

        [ObservableProperty]
        private string _source;

        [ObservableProperty]
        private bool _isShaking;

        [ObservableProperty]
        private bool _isVisible;

        [ObservableProperty]
        private MainBrownerViewModel _browner;

        // The tab's visibility is handed to its browser, which passes it on to its web views.
        partial void OnIsVisibleChanged(bool value)
        {
            if (Browner != null) Browner.IsVisible = value;
        }

        partial void OnBrownerChanged(MainBrownerViewModel value)
        {
            if (value != null) value.IsVisible = IsVisible;
        }

        public void Dispose()
        {
            Browner?.RemoveAllTab();
        }
    }
}
