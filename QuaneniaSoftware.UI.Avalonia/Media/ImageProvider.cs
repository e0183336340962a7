using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Media;

/// <summary>
/// Provides the images that the controls show, looked up by resource key in the application's resources.
/// </summary>
public class ImageProvider {

	/// <summary>
	/// Identifies the CanAdapt attached property: whether an image may be adapted to the theme, for
	/// example recoloured for a dark theme. A multicoloured logo sets it to <c>false</c>.
	/// </summary>
	public static readonly AttachedProperty<bool> CanAdaptProperty = AvaloniaProperty.RegisterAttached<ImageProvider, AvaloniaObject, bool>("CanAdapt", true);

	/// <summary>
	/// Gets the provider that the controls use.
	/// </summary>
	public static ImageProvider Default { get; set; } = new ImageProvider();

	/// <summary>
	/// Gets the value of the CanAdapt attached property.
	/// </summary>
	public static bool GetCanAdapt(AvaloniaObject obj) => obj.GetValue(CanAdaptProperty);

	/// <summary>
	/// Sets the value of the CanAdapt attached property.
	/// </summary>
	public static void SetCanAdapt(AvaloniaObject obj, bool value) => obj.SetValue(CanAdaptProperty, value);

	/// <summary>
	/// Returns the image stored under the resource key, or <c>null</c> when there is none.
	/// </summary>
	/// <param name="resourceKey">The resource key.</param>
	/// <returns>The image.</returns>
	public IImage? GetImageSource(string resourceKey) {
		var application = Application.Current;
		return application != null && application.TryGetResource(resourceKey, application.ActualThemeVariant, out var value)
			? value as IImage
			: null;
	}
}
