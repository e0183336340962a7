using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using Material.Icons;

namespace VELMENIX.Models;

public partial class ViewModelBase : ObservableObject
{
    [ObservableProperty]
    private string _title;

    [ObservableProperty]
    private MaterialIconKind _icon;

    [ObservableProperty]
    private bool _isLoading;

    protected Window _window;

    /// <summary>
    /// The window this view model is shown in; it owns the dialogs the view model opens.
    /// </summary>
    public Window Window
    {
        get => _window;
        set => _window = value;
    }
}
