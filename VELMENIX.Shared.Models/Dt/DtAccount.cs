namespace VELMENIX.Shared.Models.Dt;

/// <summary>
/// An account whose browser may load the installed extensions.
/// </summary>
public class DtAccount : Account
{
    public bool EnableExtension { get; set; }
}
