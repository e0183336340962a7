/*
 * Tests XrayController against a shell script in a temporary folder that appends each launch's
 * arguments to a log, so launches can be counted and read back. Each test gets a fresh folder and
 * a fresh AppState.AppSetting from the constructor. Dispose stops the program and deletes the
 * config afterwards. The first two tests read the JSON config that Init writes, and the last one
 * runs a real v2ray to watch its HTTP port open and close.
 */
using System.Net.Sockets;
using System.Text.Json.Nodes;
using VELMENIX.Login.XrayCore;
using VELMENIX.Models;

namespace VELMENIX.Tests;

public class XrayControllerTests : IDisposable
{
    /// <summary>
    /// Init is expected to write its config next to the test assembly.
    /// </summary>
    private static readonly string ConfigPath = Path.Combine(AppContext.BaseDirectory, "xray.json");
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

    // A stand-in proxy program: it writes its arguments to a log and exits.
    public XrayControllerTests()
    {
        var program = Path.Combine(_folder, "proxy");
        File.WriteAllText(program, $"#!/bin/sh\necho \"$@\" >> {_folder}/log\n");
        // File.SetUnixFileMode is not supported on Windows, so these tests need a Unix host.
        File.SetUnixFileMode(program, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        // Replaces the static settings object for every test, which also undoes the last test's
        // change to XrayPath.
        AppState.AppSetting = new AppSetting { XrayPath = program };
    }

    public void Dispose()
    {
        XrayController.XrayStop();
        XrayController.DeleteConfig();
        Directory.Delete(_folder, true);
    }

    /// <summary>
    /// Returns an empty array until the script has run at least once.
    /// </summary>
    private string[] Log() => File.Exists($"{_folder}/log") ? File.ReadAllLines($"{_folder}/log") : [];

    [Fact]
    public void Init_writes_the_config_the_address_implies_and_DeleteConfig_removes_it()
    {
        XrayController.Init("vmess://b831381d-6324-4d53-ad4f-8cda48b30811@proxy.example:10086");
        var config = JsonNode.Parse(File.ReadAllText(ConfigPath))!;
        var inbound = config["inbounds"]![0]!;
        Assert.Equal(("127.0.0.1", XrayController.HttpPort, "http"), ((string)inbound["listen"]!, (int)inbound["port"]!, (string)inbound["protocol"]!));
        var outbound = config["outbounds"]![0]!;
        var server = outbound["settings"]!["vnext"]![0]!;
        Assert.Equal("vmess", (string)outbound["protocol"]!);
        // From user@host:port, the host and port go to vnext and the part before @ becomes the
        // user id.
        Assert.Equal(("proxy.example", 10086), ((string)server["address"]!, (int)server["port"]!));
        Assert.Equal("b831381d-6324-4d53-ad4f-8cda48b30811", (string)server["users"]![0]!["id"]!);
        XrayController.DeleteConfig();
        Assert.False(File.Exists(ConfigPath));
    }

    [Fact]
    public void CheckRunning_starts_the_exited_program_again()
    {
        XrayController.Init("socks://127.0.0.1:1080");
        // A socks address fills settings.servers instead of vnext.
        var server = JsonNode.Parse(File.ReadAllText(ConfigPath))!["outbounds"]![0]!["settings"]!["servers"]![0]!;
        Assert.Equal(("127.0.0.1", 1080), ((string)server["address"]!, (int)server["port"]!));
        // Each script run exits at once, so a second log line means CheckRunning launched it
        // again; the loop tries for up to 50 × 100 ms, about 5 s.
        for (var i = 0; i < 50 && Log().Length < 2; i++)
        {
            Thread.Sleep(100);
            XrayController.CheckRunning();
        }
        Assert.Equal($"-c {ConfigPath}", Log()[1]);
    }

    // With Debian's v2ray: Init returns once its HTTP inbound listens, and XrayStop closes it.
    [Fact]
    public void XrayStop_ends_the_program()
    {
        // A bare name, so the v2ray program must be found on the PATH.
        AppState.AppSetting.XrayPath = "v2ray";
        XrayController.Init("socks://127.0.0.1:1080");
        // Throws SocketException, failing the test, unless Init left the inbound listening.
        new TcpClient("127.0.0.1", XrayController.HttpPort).Dispose();
        XrayController.XrayStop();
        var ended = false;
        for (var i = 0; i < 50 && !ended; i++)
        {
            // A successful connection means the port is still open; the first refused one ends the
            // wait.
            try { new TcpClient("127.0.0.1", XrayController.HttpPort).Dispose(); Thread.Sleep(100); }
            catch (SocketException) { ended = true; }
        }
        Assert.True(ended);
    }
}
