/*
 * Holds settable data for one WebView2 browser extension, with no logic: its id, name, base path,
 * manifest JSON object and extension handle.
 */
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json.Linq;

namespace VELMENIX.WebView2;

public class ExtensionPlug
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string BasePath { get; set; }
    public JObject Manifest { get; set; }
    public CoreWebView2BrowserExtension ExtensionInfo { get; set; }
}
