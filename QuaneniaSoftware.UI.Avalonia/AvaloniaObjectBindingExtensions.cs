namespace QuaneniaSoftware.UI.Avalonia;

/// <summary>
/// Provides extension methods that bind one object's property to another's.
/// </summary>
public static class AvaloniaObjectBindingExtensions {

	/// <summary>
	/// Binds the target property to the source object's property.
	/// </summary>
	/// <param name="target">The object whose property is bound.</param>
	/// <param name="targetProperty">The bound property.</param>
	/// <param name="source">The source object.</param>
	/// <param name="sourceProperty">The source property.</param>
	/// <param name="mode">The binding mode.</param>
	/// <returns>An object that removes the binding when disposed.</returns>
	public static IDisposable BindToProperty(this AvaloniaObject target, AvaloniaProperty targetProperty, AvaloniaObject source, AvaloniaProperty sourceProperty, BindingMode mode) {
		return target.Bind(targetProperty, new Binding { Path = sourceProperty.Name, Mode = mode, Source = source });
	}
}
