using System.Diagnostics.CodeAnalysis;
using Avalonia.Layout;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Shows and hides controls in the overlay layer of a top level, centred above its content.
/// </summary>
public static class WindowOverlayManager {

	private sealed class WindowOverlay(OverlayLayer layer) : IWindowOverlay {
		public IEnumerable<Control> Overlays => layer.Children;
	}

	/// <summary>
	/// Finds the overlay layer of the owner.
	/// </summary>
	/// <param name="owner">The owner.</param>
	/// <param name="overlay">The overlay layer, when found.</param>
	/// <returns>Whether the owner has an overlay layer.</returns>
	public static bool TryFind(TopLevel? owner, [NotNullWhen(true)] out IWindowOverlay? overlay) {
		var layer = owner is null ? null : OverlayLayer.GetOverlayLayer(owner);
		overlay = layer is null ? null : new WindowOverlay(layer);
		return overlay != null;
	}

	/// <summary>
	/// Shows the control in the top level's overlay layer.
	/// </summary>
	public static void Show(TopLevel topLevel, Control overlay) {
		var layer = OverlayLayer.GetOverlayLayer(topLevel) ?? throw new InvalidOperationException("The top level has no overlay layer.");
		overlay.HorizontalAlignment = HorizontalAlignment.Center;
		overlay.VerticalAlignment = VerticalAlignment.Center;
		layer.Children.Add(overlay);
	}

	/// <summary>
	/// Removes the control from the top level's overlay layer.
	/// </summary>
	public static void Hide(TopLevel topLevel, Control overlay) => OverlayLayer.GetOverlayLayer(topLevel)?.Children.Remove(overlay);
}
