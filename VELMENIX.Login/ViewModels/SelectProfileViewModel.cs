/*
 * Lets the user pick an account profile. The constructor fetches profile pairs from the API, fills
 * ProfileInfos and preselects the first one. SelectConfirm stores the chosen key as the profile
 * id, marks the user as logged in and sends a message asking the window to close.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using VELMENIX.Messengers;
using VELMENIX.Models;
using VELMENIX.Shared.Models;
using VELMENIX.Shared.Models.Api;
using Material.Icons;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace VELMENIX.Login.ViewModels;

public partial class SelectProfileViewModel : ObservableObject
{
    [ObservableProperty] private ObservableCollection<KeyValuePair<int, int>> _profileInfos;

    [ObservableProperty] private KeyValuePair<int, int> _selectedProfileInfo;

    [ObservableProperty] private bool _isLoading;

    [ObservableProperty] private string _title;

    [ObservableProperty] private MaterialIconKind _icon;

    public SelectProfileViewModel()
    {
        Title = "选择配置";
        Icon = MaterialIconKind.FormatWrapSquare;
        // The scheduler from the current synchronization context runs this body on the
        // constructing thread's context, so the bound properties change there. Construction
        // therefore needs a synchronization context.
        Task.Factory.StartNew(async () =>
        {
            IsLoading = true;
            var inputData = new Dictionary<int, int>
            {
                { 0, 0 },
                { 1, 0 },
                { 2, 0 }
            };
            var result = await AppState.VelmenixApi.get_account_profileinfo_Ex(inputData, AppState.CancellationTokenSource.Token);
            // Loading ends before the result is checked, so a failed call leaves ProfileInfos
            // unchanged and the spinner hidden.
            IsLoading = false;
            if (result.Success)
            {
                ProfileInfos = new ObservableCollection<KeyValuePair<int, int>>(result.Data.Select(d => new KeyValuePair<int, int>(d.Key, d.Value)));
                // Preselects the first profile when there is one.
                if (ProfileInfos.Count > 0)
                    SelectedProfileInfo = ProfileInfos[0];
            }
        }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
    }

    [RelayCommand]
    public void SelectConfirm()
    {
        // With nothing selected, SelectedProfileInfo is the default pair, so the key stored is 0.
        AppState.ProfileId = SelectedProfileInfo.Key;
        AppState.IsLogin = true;
        WeakReferenceMessenger.Default.Send(new WindowStateChangedMessage
        {
            Sender = new WeakReference(this),
            Close = true,
        });
    }
}
