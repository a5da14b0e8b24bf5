using UnityEngine;
using PixelPerfectCamera = UnityEngine.Experimental.Rendering.Universal.PixelPerfectCamera;

public partial class OwnPixelPerfectCamera
{
	// The reference resolution the camera was set up with, taken on the first optimisation.
	Vector2Int baseRefResolution;

	/// <summary>
	/// Picks the whole scale at which the designed reference resolution best fills the screen and
	/// sets the reference resolution to the screen divided by it, so every art pixel takes the same
	/// number of screen pixels and no border is left: 1920x1080 with a 320x180 design gives scale 6
	/// and 320x180; 2560x1080 gives scale 6 and 426x180.
	/// </summary>
	public void OptimizeCameraForResolution(int width, int height)
	{
		if (!m_Camera) m_Camera = GetComponent<PixelPerfectCamera>();
		if (!m_Camera || width <= 0 || height <= 0) return;

		if (baseRefResolution == Vector2Int.zero)
			baseRefResolution = new Vector2Int(m_Camera.refResolutionX, m_Camera.refResolutionY);

		var scale = Mathf.Max(1, Mathf.Min(
			Mathf.RoundToInt((float)width / baseRefResolution.x),
			Mathf.RoundToInt((float)height / baseRefResolution.y)));
		m_Camera.refResolutionX = width / scale;
		m_Camera.refResolutionY = height / scale;

		if (logger.Try(out var log))
			log.Info("Pixel perfect camera: screen {0}x{1}, scale {2}, ref resolution {3}x{4}",
				width, height, scale, m_Camera.refResolutionX, m_Camera.refResolutionY);
	}
}
