using Common.DI;
using Common.Log;
using Common.Unity.Ext;
using UnityEngine;
using UnityEngine.UI;
using PixelPerfectCamera = UnityEngine.Experimental.Rendering.Universal.PixelPerfectCamera;

[DisallowMultipleComponent]
[RequireComponent(typeof(PixelPerfectCamera))]
public partial class OwnPixelPerfectCamera : MonoBehaviour
{
	PixelPerfectCamera m_Camera;

	readonly Inject<Common.Log.Logger> logger;

	// Start is called before the first frame update
	void Start()
	{
		// Cached here and used only by the resolution setup on the next line.
		this.m_Camera = GetComponent<PixelPerfectCamera>();
		this.OptimizeCameraForResolution(Screen.width, Screen.height);
	}

	/// <summary>
	/// Fullscreen event for UI
	/// </summary>
	/// <param name="value">UI toggle value</param>
	public void SetFullScreen(Toggle value)
	{
		Screen.fullScreen = value.isOn;
	}

	/// <summary>
	/// Upscaling Render Texture event for UI
	/// </summary>
	/// <param name="toggle">UI toggle value</param>
	public void SetUpScale(Toggle toggle)
	{
		// Fetches the component on each call rather than using m_Camera, so it works even before
		// Start has cached it.
		GetComponent<PixelPerfectCamera>().upscaleRT = toggle.isOn;
	}

	/// <summary>
	/// Pixel Snapping event for UI
	/// </summary>
	/// <param name="toggle">UI toggle value</param>
	public void SetPixelSnapping(Toggle toggle)
	{
		GetComponent<PixelPerfectCamera>().pixelSnapping = toggle.isOn;
	}
}
