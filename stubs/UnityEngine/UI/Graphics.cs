// Stand-in for UnityEngine.UI (uGUI, run headless): graphics (Text, Image) and layout helpers (state only; nothing draws).
namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
	}

	public class Text : Graphic
	{
		public string text = "";
		public FontStyle fontStyle = FontStyle.Normal;
		public int fontSize = 14;
		public TextAnchor alignment = TextAnchor.UpperLeft;
	}

	public class Image : Graphic
	{
		public Sprite sprite;
	}

	public class ScrollRect : MonoBehaviour
	{
		public RectTransform content;
		public bool horizontal = true;
		public bool vertical = true;
	}

	public class AspectRatioFitter : MonoBehaviour
	{
		public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }

		public AspectMode aspectMode;
		public float aspectRatio = 1f;
	}
}
