using QuaneniaSoftware.Properties.Fundamentals;
using QuaneniaSoftware.UI.Avalonia.Themes;

namespace QuaneniaSoftware.UI.Avalonia;

/// <summary>
/// Registers this library with the themes.
/// </summary>
public static class BootstrapperFundamentals {

	/// <summary>
	/// Registers this library's assembly information, so that a <see cref="ModernTheme"/> adds its
	/// control themes; calling it again does nothing.
	/// </summary>
	public static void Initialize() => UIAssemblyInfoBase.Register(AssemblyInfo.Instance);
}
