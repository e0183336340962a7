using Avalonia.Controls;

namespace VELMENIX.WebBrowner.Views
{
    /// <summary>
    /// The accounts' tabs, each showing its account's browser.
    /// </summary>
    public partial class WebBrownerView : UserControl
    {
        public WebBrownerView()
        {
            InitializeComponent();
        }
    }
}
