// Stand-in for 2D Toolkit (tk2d, a renderer): camera, camera anchors and the tk2d system, state only.
using UnityEngine;

public class tk2dCamera : MonoBehaviour
{
	public Camera ScreenCamera
	{
		get { return GetComponent<Camera>(); }
	}

	// The visible screen in world units, relative to the camera: from the orthographic camera, else one unit a pixel.
	public Rect ScreenExtents
	{
		get
		{
			var cam = ScreenCamera;
			float h = cam != null && cam.orthographic ? 2 * cam.orthographicSize : Screen.height;
			float w = cam != null && cam.orthographic ? h * cam.aspect : Screen.width;
			return new Rect(-w / 2, -h / 2, w, h);
		}
	}
}

public class tk2dCameraAnchor : MonoBehaviour
{
	public Camera AnchorCamera;
	public Vector2 AnchorOffsetPixels;
}

public static class tk2dSystem
{
	public static string CurrentPlatform = "";

	public static T LoadResourceByName<T>(string name) where T : Object
	{
		return Resources.Load<T>(name);
	}
}
