// Stand-in for 2D Toolkit (tk2d, a renderer): text meshes and fonts, state only.
using System;
using UnityEngine;

public class tk2dFontData : MonoBehaviour
{
	public Material material;
	public Material materialInst;
	// height of a line in local units
	public float lineHeight;
}

public class tk2dTextMesh : MonoBehaviour
{
	public string text = "";
	public Color color = Color.white;
	public Color color2 = Color.white;
	public Vector3 scale = Vector3.one;
	public tk2dFontData font;
	public int maxChars = 16;
	// width of a line in local units before it wraps; 0: no wrapping
	public int wordWrapWidth;
	public TextAnchor anchor = TextAnchor.MiddleCenter;

	void Awake()
	{
		if (GetComponent<Renderer>() == null)
		{
			gameObject.AddComponent<MeshRenderer>();
		}
	}

	// Builds the mesh: the renderer's bounds take the size of the text.
	public void Commit()
	{
		var size = GetEstimatedMeshBoundsForString(text).size;
		transform.viewSize = new Vector2(Mathf.Abs(size.x), Mathf.Abs(size.y));
	}

	// Local bounds of the string as this mesh would lay it out: a glyph is half a line high wide;
	// a line is the font's line height, or the height the view gives the label.
	public Bounds GetEstimatedMeshBoundsForString(string str)
	{
		str = str ?? "";
		if (str.Length > maxChars)
		{
			str = str.Substring(0, maxChars);
		}
		float lineHeight = font != null && font.lineHeight > 0 ? font.lineHeight : transform.viewSize.y;
		float charWidth = lineHeight * 0.5f;
		float width = 0;
		int lines = 0;
		foreach (var line in str.Split('\n'))
		{
			float w = line.Length * charWidth;
			if (wordWrapWidth > 0 && w > wordWrapWidth)
			{
				lines += (int)Math.Ceiling(w / wordWrapWidth);
				w = wordWrapWidth;
			}
			else
			{
				lines++;
			}
			width = Math.Max(width, w);
		}
		var size = new Vector3(width * Mathf.Abs(scale.x), lines * lineHeight * Mathf.Abs(scale.y), 0);
		string a = anchor.ToString();
		float cx = a.EndsWith("Left") ? size.x / 2 : a.EndsWith("Right") ? -size.x / 2 : 0;
		float cy = a.StartsWith("Upper") ? -size.y / 2 : a.StartsWith("Lower") ? size.y / 2 : 0;
		return new Bounds(new Vector3(cx, cy, 0), size);
	}
}
