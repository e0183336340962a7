using System.Threading;
using System.Threading.Tasks;
using VELMENIX.Common;
using VELMENIX.Shared.Models.Api;

namespace VELMENIX.Models;

/// <summary>
/// Process-wide state shared by the login window, the watchdog and the browser window.
/// </summary>
public static class AppState
{
    public static AppSetting AppSetting { get; set; }
    public static CancellationTokenSource CancellationTokenSource { get; set; }
    public static bool IsExiting { get; set; }
    public static LoginResult License { get; set; }
    public static VelmenixApi VelmenixApi { get; set; }
    public static TaskScheduler TaskScheduler { get; set; }
    public static ApiSoftwareDto Software { get; set; }
    public static int ProfileId { get; set; }
    public static bool IsLogin { get; set; }
}
