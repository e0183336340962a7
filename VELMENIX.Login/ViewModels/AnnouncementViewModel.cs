/*
 * Bindable announcement data: the toolkit generates change-notifying Uri, Title and Icon
 * properties from these fields.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Material.Icons;

namespace VELMENIX.Login.ViewModels;

public partial class AnnouncementViewModel : ObservableObject
{
    [ObservableProperty]
    private Uri _uri;

    [ObservableProperty]
    private string _title;

    [ObservableProperty]
    private MaterialIconKind _icon;

    public AnnouncementViewModel()
    {
        // The defaults go through the generated setters, and Uri is left unset.
        Title = "软件公告";
        Icon = MaterialIconKind.Bullhorn;
    }
}
