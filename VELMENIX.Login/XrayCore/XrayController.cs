using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using VELMENIX.Models;

namespace VELMENIX.Login.XrayCore;

/// <summary>
/// Runs the proxy program (AppSetting.XrayPath, started as "-c config") with a config beside the
/// program: an HTTP inbound on 127.0.0.1:HttpPort and one outbound to the server the address names.
/// Addresses: socks://host:port, http://host:port or vmess://uuid@host:port.
/// The program is stopped when this process exits (Environment.Exit included; a signal skips it).
/// </summary>
public static class XrayController
{
    private static readonly string ConfigPath = Path.Combine(AppContext.BaseDirectory, "xray.json");
    private static Process _process;

    static XrayController() => AppDomain.CurrentDomain.ProcessExit += (_, _) => XrayStop();

    /// <summary>
    /// The local port of the HTTP inbound, free when Init picked it.
    /// </summary>
    public static int HttpPort { get; private set; }

    /// <summary>
    /// Starts the program and returns once its HTTP inbound takes connections (at most 5 s), or it has exited.
    /// </summary>
    public static void Init(string serverUri)
    {
        var uri = new Uri(serverUri);
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        HttpPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        object settings = uri.Scheme == "vmess"
            ? new { vnext = new[] { new { address = uri.Host, port = uri.Port, users = new[] { new { id = uri.UserInfo } } } } }
            : new { servers = new[] { new { address = uri.Host, port = uri.Port } } };
        File.WriteAllText(ConfigPath, JsonSerializer.Serialize(new
        {
            inbounds = new[] { new { listen = "127.0.0.1", port = HttpPort, protocol = "http" } },
            outbounds = new[] { new { protocol = uri.Scheme, settings } },
        }));
        _process = Process.Start(AppState.AppSetting.XrayPath, ["-c", ConfigPath]);
        for (var i = 0; i < 50 && !_process.HasExited; i++)
        {
            try { new TcpClient("127.0.0.1", HttpPort).Dispose(); break; }
            catch (SocketException) { Thread.Sleep(100); }
        }
    }

    public static void DeleteConfig()
    {
        File.Delete(ConfigPath);
    }

    /// <summary>
    /// Starts the proxy program again if it was started and has exited since.
    /// </summary>
    public static void CheckRunning()
    {
        if (_process is { HasExited: true })
            _process = Process.Start(AppState.AppSetting.XrayPath, ["-c", ConfigPath]);
    }

    public static void XrayStop()
    {
        _process?.Kill();
        _process = null;
    }
}
