// Nothing lives here yet; VELMENIX.WebBrowner's WebBrownerViewModel imports this namespace, so it must exist.
namespace VELMENIX.WebView2.VirtualizationMain.ViewModels { internal static class NamespaceMarker { } }
