namespace QuaneniaSoftware.Properties.Shared;

/// <summary>
/// Specifies the names of the strings shared by the libraries.
/// </summary>
public enum SRName {
	Confirmation,
	Error,
	Information,
	Question,
	Warning,
}
