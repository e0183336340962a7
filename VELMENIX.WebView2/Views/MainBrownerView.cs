/*
 * Defines an Avalonia user control whose constructor loads its markup-defined content.
 */
namespace VELMENIX.WebView2.Views {
    public partial class MainBrownerView : Avalonia.Controls.UserControl {
        public MainBrownerView() {
            this.InitializeComponent(true);
        }
    }
}
