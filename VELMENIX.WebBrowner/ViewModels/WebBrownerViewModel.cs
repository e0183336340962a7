/*
 * Keeps a collection of browser tabs and makes sure only the selected one is visible. AddTab
 * builds a MainBrownerViewModel from the tab's account settings, opens the tab's source in it, and
 * then adds and selects the tab. Removal disposes the tabs. TabUp and TabDown move the selection
 * in a cycle. Every path goes through the SelectedTab setter, which needs Tabs to be non-null; the
 * constructor creates that collection.
 */
using Avalonia.Threading;
using VELMENIX.Models;
using VELMENIX.Shared.Models.Dt;
using VELMENIX.WebBrowner.Models;
using VELMENIX.WebBrowner.Views;
using VELMENIX.WebView2.ViewModels;
using VELMENIX.WebView2.Views;
using VELMENIX.WebView2.VirtualizationMain.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Material.Icons;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Window = Avalonia.Controls.Window;

namespace VELMENIX.WebBrowner.ViewModels
{
    public partial class WebBrownerViewModel : ViewModelBase
    {
        #region Properties
        BaseTabItem _selectedTab;
        public BaseTabItem SelectedTab
        {
            get => _selectedTab;
            set
            {
                // A null value is never stored, but change is still raised, so a binding that
                // pushed null is reset to the current tab.
                if (Equals(value, _selectedTab)) return;
                if (value == null)
                {
                    OnPropertyChanged(nameof(SelectedTab));
                    return;
                }

                _selectedTab = value;
                // Selecting a tab clears its shaking flag and shows it, then hides every other
                // tab, so at most one tab stays visible.
                _selectedTab.IsShaking = false;
                _selectedTab.IsVisible = true;
                OnPropertyChanged(nameof(SelectedTab));
                foreach (var item in Tabs.Except(new List<BaseTabItem>() { _selectedTab }))
                {
                    item.IsVisible = false;
                }
            }
        }
        BaseTabItem _prevSelectTab;
        #endregion
        #region Ctors
        public WebBrownerViewModel()
        {
            Icon = MaterialIconKind.Web;
            Tabs = new ObservableCollection<BaseTabItem>();
        }
        #endregion
        #region Method
        public async Task AddTab(BaseTabItem baseTabItem)
        {
            try
            {
                // A tab whose account user name matches an open tab is dropped silently. Any
                // exception is written to the console and swallowed, so the returned task
                // completes either way.
                if (Tabs.Any(tab => tab.Account.UserName == baseTabItem.Account.UserName)) return;

                MainBrownerViewModel browner = new MainBrownerViewModel()
                {
                    ProfileName = baseTabItem.ProfileName,
                    IsInPrivateMode = baseTabItem.IsInPrivateMode,
                    AllowCamera = baseTabItem.Account.AllowCamera,
                    AllowMicrophone = baseTabItem.Account.AllowMicrophone,
                    AllowNewWindow = baseTabItem.Account.AllowNewWindow,
                    DownCpuMode = baseTabItem.DownCpuMode,
                };
                // EnableExtension is copied only for DtAccount accounts; other account types leave
                // the browser's default.
                if (baseTabItem.Account is DtAccount dtAccount)
                {
                    browner.EnableExtension = dtAccount.EnableExtension;
                }

                // The tab is added and selected only after the browser's AddTab completes, so a
                // throw here leaves Tabs unchanged.
                await browner.AddTab(baseTabItem.Source);
                baseTabItem.Browner = browner;
                Tabs.Add(baseTabItem);
                SelectedTab = baseTabItem;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to add the tab: " + ex.Message);
            }
        }
        [RelayCommand]
        public void RemoveTab(BaseTabItem tabPage)
        {
            if (Tabs.Contains(tabPage))
            {
                // The index is read before removal to pick the replacement. With three tabs,
                // closing the selected last one at index 2 gives Math.Min(2, 1), which is index 1.
                var index = Tabs.IndexOf(tabPage);
                Tabs.Remove(tabPage);
                tabPage.Dispose();
                // A closed selected tab gives way to the tab that slides into its place, or to the
                // new last tab.
                if (tabPage == SelectedTab && Tabs.Count > 0)
                    SelectedTab = Tabs[Math.Min(index, Tabs.Count - 1)];
            }
        }
        [RelayCommand]
        public void RemoveAllTab()
        {
            // Each tab is disposed before Clear so every instance is released exactly once.
            foreach (var item in Tabs)
            {
                item.Dispose();
            }
            Tabs.Clear();
        }
        [RelayCommand]
        public void TabSelected()
        {
            // Moves to the next tab without awaiting the task.
            _ = TabDown();
        }
        [RelayCommand]
        public async Task TabUp()
        {
            // With no tabs this does nothing, and with no selection it picks the first tab. From
            // index 0, the decrement gives -1, which wraps to the last tab (index 2 of three).
            if (Tabs.Count == 0) return;
            int index = 0;
            if (SelectedTab == null)
            {
                index = 0;
            }
            else
            {
                index = Tabs.IndexOf(SelectedTab);
                index--;
                // 如果超出左侧边界，则跳转到末尾
                if (index < 0)
                {
                    index = Tabs.Count - 1;
                }
            }
            SelectedTab = Tabs[index];
        }
        [RelayCommand]
        public async Task TabDown()
        {
            if (Tabs.Count == 0) return;
            int index = 0;
            if (SelectedTab == null)
            {
                index = 0;
            }
            else
            {
                // With three tabs, index 2 becomes 3, which is past Count - 1 and wraps to 0. A
                // selection that is not in Tabs gives an IndexOf of -1, so the result is the first
                // tab.
                index = Tabs.IndexOf(SelectedTab);
                index++;
                // 如果超出右边界，则跳转到开始
                if (index > Tabs.Count - 1)
                {
                    index = 0;
                }
            }

            SelectedTab = Tabs[index];
        }
        [ObservableProperty]
        private ObservableCollection<BaseTabItem> _tabs;
        [ObservableProperty]
        private double _width;
        [ObservableProperty]
        private double _height;
        #endregion
    }
}
