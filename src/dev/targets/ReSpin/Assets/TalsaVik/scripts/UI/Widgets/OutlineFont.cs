/*
 * Pushes the inspector's font and outline settings into the renderer's material shader properties,
 * in edit mode as well as play mode. Update swaps in a per-object copy of a material whose name
 * marks it as neither a clone nor an instance. It then writes only the values that differ from the
 * private shadow copies and that the shader declares.
 */
using UnityEngine;

using TaldaRio;

[ExecuteInEditMode]
public class OutlineFont : Node
{
	public Color	fontColor		= Color.white;
	public Color	outlineColor	= Color.black;
	public float	fontLimit		= 0.50f;
	public float	outlineLimit	= 0.40f;
	public float	smooth			= 0.025f;

	private Color	_fontColor		= Color.white;
	private Color	_outlineColor	= Color.black;
	private float	_fontLimit		= 0.50f;
	private float	_outlineLimit	= 0.40f;
	private float	_smooth			= 0.025f;

	protected override void OnActiveChanged(bool bEnable)
	{
		base.OnActiveChanged(bEnable);

		if (bEnable)
		{
			// Fills the shadow copies with out-of-range values so the next Update sees every
			// setting as changed and writes all five.
			_fontColor		= new Color(-1,-1,-1,-1);
			_outlineColor	= new Color(-1,-1,-1,-1);
			_fontLimit		= -5;
			_outlineLimit	= -5;
			_smooth			= -5;
			Update();
		}
	}

	// Update is called once per frame
	void Update()
	{
		Material mat = Application.isPlaying ? GetComponent<Renderer>().material : GetComponent<Renderer>().sharedMaterial;
		if(mat == null)
		{
			return;
		}

		// A material already named as a clone or instance is treated as per-object. Any other is
		// copied so edits do not reach the shared asset, and DontSave keeps the copy out of saved
		// scenes.
		if(!mat.name.Contains("(Clone)") && !mat.name.Contains("(Instance)"))
		{
			mat = (Material) Instantiate(mat);
			mat.hideFlags = HideFlags.DontSave;
			if(Application.isPlaying)
			{
				GetComponent<Renderer>().material = mat;
			}
			else
				GetComponent<Renderer>().sharedMaterial = mat;
		}

		if (_fontLimit != fontLimit && mat.HasProperty("_edgeLimit")) { _fontLimit = fontLimit; mat.SetFloat("_edgeLimit", fontLimit); }
		if (_outlineLimit != outlineLimit && mat.HasProperty("_outlineLimit")) { _outlineLimit = outlineLimit; mat.SetFloat("_outlineLimit", outlineLimit); }
		if (_smooth != smooth && mat.HasProperty("_smoothFactor")) { _smooth = smooth; mat.SetFloat("_smoothFactor", smooth); }
		if (_fontColor != fontColor && mat.HasProperty("_fontColor")) { _fontColor = fontColor; mat.SetColor("_fontColor", fontColor); }
		if (_outlineColor != outlineColor && mat.HasProperty("_secondColor")) { _outlineColor = outlineColor; mat.SetColor("_secondColor", outlineColor); }
	}
}
