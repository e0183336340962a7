namespace VELMENIX.Shared.Models;

/// <summary>
/// An account opened in its own browser tab, with the browser permissions it allows.
/// </summary>
public class Account
{
    public string UserName { get; set; }
    public bool AllowCamera { get; set; }
    public bool AllowMicrophone { get; set; }
    public bool AllowNewWindow { get; set; }
}
