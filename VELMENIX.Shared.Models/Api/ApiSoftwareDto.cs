namespace VELMENIX.Shared.Models.Api;

/// <summary>
/// A software record as the portal serves it; Version has the form "a.b.c.d".
/// </summary>
public class ApiSoftwareDto
{
    public int SoftwareId { get; set; }
    public string DisplayName { get; set; }
    public string Version { get; set; }
    public bool IsForcedUpdate { get; set; }
    public string DownloadUrl { get; set; }
    public bool ShowAnnouncement { get; set; }
}
