using System;
using System.IO;
using System.Text.Json;

namespace VELMENIX.Models;

/// <summary>
/// The user's settings, kept as JSON in ConfigPath beside the program.
/// </summary>
public class AppSetting
{
    public static string ConfigPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "config.json");

    public bool IsForcedLogin { get; set; } = true;
    public bool RememberMe { get; set; }
    public string UserName { get; set; }
    public string Password { get; set; }
    public int SoftwareId { get; set; }
    public string ServerUri { get; set; } = "https://portal.example";

    /// <summary>
    /// The proxy program XrayController starts; a name is looked up beside the program, then on PATH.
    /// Debian's v2ray reads the same config as Xray.
    /// </summary>
    public string XrayPath { get; set; } = "v2ray";

    /// <summary>
    /// Reads ConfigPath; a missing file gives the defaults.
    /// </summary>
    public static AppSetting ReadConfig()
    {
        return File.Exists(ConfigPath) ? JsonSerializer.Deserialize<AppSetting>(File.ReadAllText(ConfigPath)) : new AppSetting();
    }

    public void WriteConfig()
    {
        File.WriteAllText(ConfigPath, JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }));
    }
}
