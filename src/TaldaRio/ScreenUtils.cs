using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
	public static class ScreenUtils
	{
		private const float DefaultDpi = 160f;
		private const float DesignAspect = 16f / 9f;

		private static readonly float[] aspectValues = { 16f / 9f, 16f / 10f, 3f / 2f, 4f / 3f, 3f / 4f };
		private static readonly ScreenAspectRatio[] aspectRatios =
		{
			ScreenAspectRatio.Ratio16X9, ScreenAspectRatio.Ratio16X10, ScreenAspectRatio.Ratio3X2, ScreenAspectRatio.Ratio4X3, ScreenAspectRatio.Ratio3X4
		};

		/// <summary>The tk2d platform (texture scale) that fits the screen height: "1x", "2x" or "4x".</summary>
		public static string CurrentScreenTk2dPlatform()
		{
			var height = Mathf.Min(Screen.width, Screen.height);
			return height >= 1536 ? "4x" : height >= 640 ? "2x" : "1x";
		}

		/// <summary>A drag distance given in density independent points, in screen pixels.</summary>
		public static float GetDragThreshold(float points)
		{
			var dpi = Screen.dpi > 0f ? Screen.dpi : DefaultDpi;
			return points * dpi / DefaultDpi;
		}

		/// <summary>The known aspect ratio nearest to the given one (Unknown when none is within 0.05).</summary>
		public static ScreenAspectRatio GetAspectRatio(float aspect)
		{
			var best = ScreenAspectRatio.Unknown;
			var bestDistance = 0.05f;

			for (var i = 0; i < aspectValues.Length; i++)
			{
				var distance = Mathf.Abs(aspectValues[i] - aspect);
				if (distance <= bestDistance)
				{
					bestDistance = distance;
					best = aspectRatios[i];
				}
			}

			return best;
		}

		private static float LongToShortSide()
		{
			var w = (float)Screen.width;
			var h = (float)Screen.height;
			return Mathf.Min(w, h) > 0f ? Mathf.Max(w, h) / Mathf.Min(w, h) : DesignAspect;
		}

		/// <summary>True for screens close to 4:3 (iPad-like).</summary>
		public static bool IsSquareDevice()
		{
			return LongToShortSide() < 1.45f;
		}

		/// <summary>True for screens of 7 inches or more in diagonal.</summary>
		public static bool IsTabletDevice()
		{
			if (Screen.dpi <= 0f)
			{
				return false;
			}

			var w = Screen.width / Screen.dpi;
			var h = Screen.height / Screen.dpi;
			return Mathf.Sqrt(w * w + h * h) >= 7f;
		}

		/// <summary>Margins in screen pixels (left, top, right, bottom) between the screen edges and the box's bounds.</summary>
		public static Vector4 GetScreenMarginsFromBox(Transform box, Camera camera)
		{
			var bounds = box.GetMaxBounds();
			var min = camera.WorldToScreenPoint(bounds.min);
			var max = camera.WorldToScreenPoint(bounds.max);

			return new Vector4(
				Mathf.Max(0f, min.x),
				Mathf.Max(0f, Screen.height - max.y),
				Mathf.Max(0f, Screen.width - max.x),
				Mathf.Max(0f, min.y));
		}

		/// <summary>Scale that makes a loading screen made for 16:9 cover screens of any other aspect.</summary>
		public static float GetLoadingScreenSizeMultiplier()
		{
			var aspect = Screen.height > 0 ? (float)Screen.width / Screen.height : DesignAspect;
			return Mathf.Max(aspect / DesignAspect, DesignAspect / aspect);
		}
	}
}
