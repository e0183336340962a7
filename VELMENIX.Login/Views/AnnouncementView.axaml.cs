using Avalonia.Controls;

namespace VELMENIX.Login.Views;

/// <summary>
/// Shows the announcement page of its view model's Uri in the program's web view.
/// </summary>
public partial class AnnouncementView : Window
{
    public AnnouncementView()
    {
        InitializeComponent();
    }
}
