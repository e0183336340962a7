using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Flurl.Http;
using Microsoft.Web.WebView2.Core;

namespace VELMENIX.Common;

public static class WebView2AutoInstaller
{
    /// <summary>
    /// On Windows without the WebView2 runtime, downloads the Evergreen bootstrapper and runs it
    /// silently until it exits. Other systems have no such runtime, so it returns at once.
    /// </summary>
    public static async Task CheckAndInstallAsync()
    {
        if (!OperatingSystem.IsWindows())
            return;
        try
        {
            if (!string.IsNullOrEmpty(CoreWebView2Environment.GetAvailableBrowserVersionString()))
                return;
        }
        catch (Exception) { }
        var setup = await "https://go.microsoft.com/fwlink/p/?LinkId=2124703".DownloadFileAsync(Path.GetTempPath(), "MicrosoftEdgeWebview2Setup.exe");
        using var process = Process.Start(setup, "/silent /install");
        await process.WaitForExitAsync();
    }
}
