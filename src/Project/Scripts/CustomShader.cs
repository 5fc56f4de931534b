/*
 * Keeps a private copy of the material used by a tk2d sprite, tk2d text mesh or SpriteRenderer on
 * the same GameObject, puts a chosen shader on it and writes named shader properties into it.
 * Values come from the component's own Params list merged with the assigned preset's params.
 * UpdateShader builds or reuses the material, then writes only the params whose values differ from
 * the last ones written, which it tracks in _Params. The Dirty flag drives the work: its setter
 * also switches the component's enabled state, and the late-update callback registered with the
 * game controller runs UpdateShader. CustomParam holds one typed value and marks its owner dirty
 * when changed through its properties.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using TaldaRio.Extensions;
using static TaldaRio.UI.UITypes;

[ExecuteInEditMode]
public class CustomShader : MonoBehaviour, IUpdateHandler
{
	/// <summary>
	/// Shader property names that receive Time.time and Time.realtimeSinceStartup. Each is written
	/// only when its flag is on and the current material has that property.
	/// </summary>
	public static string TIME_PARAM_NAME = "_TimeValue";
	public static string REAL_TIME_PARAM_NAME = "_RealTimeValue";

	public Action<Material> OnUpdate;

	/// <summary>
	/// Either flag keeps the component enabled through the Dirty setter, so time values are written
	/// on every pass even when no param changed.
	/// </summary>
	public bool EnableTime;
	public bool EnableRealTime;

	/// <summary>
	/// The assigned preset. The private copy below is the preset last applied, and UpdateShader
	/// compares the two by name to detect a change.
	/// </summary>
	public TaldaRio.ShaderPreset Preset;
	[NonSerialized]
	private TaldaRio.ShaderPreset preset;

	/// <summary>
	/// When this is null, UpdateShader returns before writing params or time values. The
	/// default-shader preset path sets it to null on purpose.
	/// </summary>
	public Shader Shader;

	[NonSerialized]
	public Material CurrentMaterial;
	/// <summary>
	/// Names last seen for the sprite frame, font and Unity sprite. A change in any of them forces
	/// the material to be rebuilt.
	/// </summary>
	private string cachedSpriteName;
	private string cachedFontName;
	private string cachedUnitySpriteName;
	/// <summary>
	/// RefreshMaterial destroys CurrentMaterial only when this is true, so a source material taken
	/// directly in the default-shader path is never destroyed here.
	/// </summary>
	private bool materialCloned;

	private tk2dBaseSprite sprite;
	private tk2dTextMesh text;
	private SpriteRenderer unitySprite;

	public List<CustomParam> Params = new List<CustomParam>();
	/// <summary>
	/// Copies of the values last written to CurrentMaterial, matched by name. The list is cleared
	/// whenever a new clone is made, so every param is written again.
	/// </summary>
	private List<CustomParam> _Params = new List<CustomParam>();

	private bool dirty;
	public bool Dirty
	{
		get { return this.dirty; }
		set
		{
            this.dirty = value;
            // Setting false disables the component unless a time flag is on. Setting true enables
            // it again.
            base.enabled = this.dirty || this.EnableTime || this.EnableRealTime;
		}
	}

	void Awake()
	{
		// Initialize also runs from OnEnable, so the component is set up again each time it is
		// enabled.
		this.Initialize();
        TaldaRio.GameController.RegisterUpdateCallback(this, true);
	}

	void OnEnable()
	{
		this.Initialize();
	}

	private void Initialize()
	{
		// The negated checks use Unity's object test, so a reference to a destroyed component is
		// looked up again.
		this.sprite = !this.sprite ? this.gameObject.GetComponent<tk2dBaseSprite>() : this.sprite;
		this.text = !this.text ? this.gameObject.GetComponent<tk2dTextMesh>() : this.text;
		this.unitySprite = !this.unitySprite ? this.gameObject.GetComponent<SpriteRenderer>() : this.unitySprite;
		// Drops any previous clone, then builds at once. Passing false skips the visibility check,
		// so the first build happens even off-screen.
		this.Dirty = true;
        this.RefreshMaterial();
        this.UpdateShader(false);
	}

	private void CleanupRefs()
	{
		this.RefreshMaterial();
	}

	/// <summary>
	/// Returns the source material of the first source found, checked in the order tk2d sprite,
	/// text mesh, SpriteRenderer. The material is returned without cloning. Returns null when none
	/// is found.
	/// </summary>
	private Material GetDefaultShader()
	{
        if (this.sprite != null && this.sprite.Collection != null && this.sprite.Collection.inst != null)
        {
            return this.sprite.Collection.inst.spriteDefinitions[this.sprite.spriteId].materialInst;
        }
        else if (this.text != null && text.font != null)
        {
            return text.font.materialInst;
        }
        else if (this.unitySprite)
        {
            return this.unitySprite.material;
        }

        return null;
	}

	void OnDestroy()
	{
		this.CleanupRefs();
		TaldaRio.GameController.UnregisterUpdateCallback(this, true);
	}

	/// <summary>
	/// Unity does not allow the deferred Destroy outside play mode, so DestroyImmediate is used in
	/// the editor. Clearing CurrentMaterial makes the next UpdateShader build a new one.
	/// </summary>
	public void RefreshMaterial()
	{
		if(CurrentMaterial && materialCloned)
		{
			if(Application.isPlaying)
			{
				UnityEngine.Object.Destroy(CurrentMaterial);
			}
			else
			{
				UnityEngine.Object.DestroyImmediate(CurrentMaterial);
			}
		}

		CurrentMaterial = null;
	}

	/// <summary>
	/// Compares by reference and only marks the component dirty. The preset is actually applied
	/// later, when UpdateShader sees a different name.
	/// </summary>
	public void SetPreset(TaldaRio.ShaderPreset newPreset)
	{
        if (this.Preset != newPreset)
		{
			this.Preset = newPreset;
			this.Dirty = true;
		}
	}

	/// <summary>
	/// Matches an existing entry by both name and type, updates it in place and returns that
	/// instance, so callers should keep the returned object. A param with the same name but a
	/// different type does not match and is appended as a second entry.
	/// </summary>
	public CustomParam SetParam(CustomParam param)
	{
        this.Dirty = true;
        
		foreach(var p in this.Params)
		{
			if(param.Equals(p, true))
			{
				p.FillFrom(param);
			    p.Owner = this;
				return p;
			}
		}

		param.Owner = this;
        this.Params.Add(param);
		return param;
	}

	/// <summary>
	/// Searches only the component's own Params, not the preset's. Matches by name alone, whatever
	/// the type.
	/// </summary>
	public bool HasParam(string name)
	{
		foreach(var p in this.Params)
		{
			if(p.Name == name)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Returns the first entry with that name in Params, or null when none exists. Preset params
	/// are not searched.
	/// </summary>
	public CustomParam GetParam(string name)
	{
        foreach (var p in this.Params)
		{
			if(p.Name == name)
			{
				return p;
			}
		}

		return null;
	}

	/// <summary>
	/// Records the preset as applied and adopts its shader. Callers then call RefreshMaterial so
	/// the new shader gets a fresh material.
	/// </summary>
	private void SetupPreset()
	{
        this.preset = this.Preset;
        this.Shader = this.preset.PresetShader;
	}

    public void HandleUpdate()
    {
    }

    public void HandleLateUpdate()
    {
        // Passes true, so an object whose renderer is not visible is skipped during frame updates.
        this.UpdateShader(true);
    }

    public virtual int GetUpdateOrder()
    {
        return 0;
    }

    public virtual bool CanUpdate()
    {
        // True while the component is active and enabled and either has pending changes or has no
        // material yet.
        return (base.isActiveAndEnabled && (this.Dirty || this.CurrentMaterial == null));
    }

	public void UpdateShader(bool fromUpdate)
	{
        GameObject go = this.GetGameObjectSafe();
        // Stops when there is no object, when it is inactive, or when the call comes from an
        // update and an attached renderer is not visible.
        if (go == null || ((go.GetComponent<Renderer>() != null && fromUpdate != false && !go.GetComponent<Renderer>().isVisible) || !go.activeSelf || !go.activeInHierarchy))
        {
            return;
        }
		// Continues only when there is a tk2d sprite with a current frame, or a text mesh, or a
		// SpriteRenderer.
		if( (!sprite || sprite.CurrentSprite == null) && (!text && !this.unitySprite) )
        {
            return;
        }

        // The preset was removed, so the applied preset is forgotten and the material is dropped.
        // Shader keeps its last value.
        if (Preset == null && preset != null)
		{
			preset = null;
			this.RefreshMaterial();
		}
        else if (this.Preset != null)
		{
            // A different preset is detected by name only, so another preset asset with the same
            // name is not picked up.
            if (preset == null || !this.preset.name.Equals(this.Preset.name))
			{
				this.SetupPreset();
				this.RefreshMaterial();
			}
		}

        // A new sprite frame, font or Unity sprite may use a different source material, so the
        // material is rebuilt.
        if (sprite && sprite.CurrentSprite != null && !sprite.CurrentSprite.name.Equals(this.cachedSpriteName))
		{
            this.cachedSpriteName = sprite.CurrentSprite.name;
			this.RefreshMaterial();
		}

		if(text && text.font && !text.font.name.Equals(cachedFontName))
		{
			cachedFontName = text.font.name;
			RefreshMaterial();
		}

		if(this.unitySprite && this.unitySprite.sprite != null && !this.unitySprite.sprite.name.Equals(this.cachedUnitySpriteName))
		{
			this.cachedUnitySpriteName = this.unitySprite.sprite.name;
			RefreshMaterial();
		}

		if (CurrentMaterial == null)
		{
			// Marks the component dirty so every param is written to the new material further
			// down.
			Dirty = true;

            // Default-shader presets use the source material directly, with no clone. Setting
            // Shader to null makes the method return at the check below, so only the preset's
            // vertex colour is applied. The condition guarantees that the final else has a
            // SpriteRenderer.
            if (preset != null && preset.UseDefaultShader && (this.sprite != null || this.text != null || this.unitySprite != null))
			{
                CurrentMaterial = this.GetDefaultShader();

                // In play mode the material is assigned through Renderer.material. In edit mode it
                // goes through sharedMaterial.
                if(Application.isPlaying)
                {
                    this.GetComponent<Renderer>().material = CurrentMaterial;
                }
                else
                {
                    this.GetComponent<Renderer>().sharedMaterial = CurrentMaterial;
                }

                Shader = null;

                if(this.sprite)
                {
                    sprite.color = preset.VertextColor;
                }
                else if(this.text)
                {
                    this.text.color = preset.VertextColor;
                }
                else
                {
                    this.unitySprite.color = preset.VertextColor;
                }

                materialCloned = false;
            }
			else
			{
				// Picks the source material in the same order as GetDefaultShader. The clone is
				// flagged DontSave so it is not stored with the scene.
				if(this.sprite && this.sprite.Collection != null)
	            {
	                CurrentMaterial = this.sprite.Collection.inst.spriteDefinitions[this.sprite.spriteId].materialInst;
	            }
				else if(this.text && this.text.font != null)
	            {
	                CurrentMaterial = this.text.font.materialInst;
	            }
				else if(this.unitySprite)
				{
					CurrentMaterial = this.unitySprite.material;
				}

				if(CurrentMaterial == null)
				{
					// No source material exists, so the method returns with Dirty still true and
					// the build is tried again on a later pass.
					return;
				}

				this._Params.Clear();
				this.CurrentMaterial = (Material)Instantiate(CurrentMaterial);
	            this.CurrentMaterial.hideFlags = (HideFlags.DontSave);
				materialCloned = true;

	            if(Application.isPlaying)
	            {
	                GetComponent<Renderer>().material = this.CurrentMaterial;
	            }
	            else
	            {
	                GetComponent<Renderer>().sharedMaterial = this.CurrentMaterial;
	            }
			}
		}

		// Returning here skips the Dirty reset at the end, so the component stays dirty and
		// enabled.
		if (Shader == null)
		{
			return;
		}

		if (Dirty)
		{
			if(Shader)
			{
				// Shaders are compared by name, and the shader is assigned only when the names
				// differ.
				if(!this.CurrentMaterial.shader || !this.CurrentMaterial.shader.name.Equals(Shader.name))
				{
					this.CurrentMaterial.shader = this.Shader;
				}
			}

            // Own Params come first, and a preset param is added only when no param of the same
            // name is already present, so own values win. Example: own "_Color" plus preset
            // "_Color" and "_Speed" gives own "_Color", then preset "_Speed".
            var tmpParams = new List<CustomParam>();
            tmpParams.AddRange(this.Params);
            
            //Add preset params
            if(this.preset != null)
            {
                for(int i = 0; i < this.preset.Params.Count; ++i)
                {
                    var param = this.preset.Params[i];

                    if(tmpParams.FindIndex(x => x.Name.Equals(param.Name)) == -1) //Add only new params
                    {
                        tmpParams.Add(param);
                    }
                }
            }

			for (int i = 0; i < tmpParams.Count; ++i)
			{
				var p = tmpParams[i];

				// A name not yet in the cache is added as a copy and written even if the material
				// lacks the property. A cached name is skipped when its value and type are
				// unchanged or the material has no such property.
				int j = this._Params.FindIndex(x => x.Name == p.Name);
			    if (j == -1)
			    {
                    j = this._Params.Count;
			        this._Params.Add(new CustomParam(p));
			    }
			    else if (this._Params[j].Equals(p, false) || !this.CurrentMaterial.HasProperty(p.Name))
			    {
			        continue;
			    }

			    // Preset params get this component as Owner too. When several components share a
			    // preset, Owner ends up as whichever component wrote it last.
			    p.Owner = this;

                switch (p.GetParamType())
                {
			        case ParamType.Float:
			        {
			            this.CurrentMaterial.SetFloat(p.Name, p.FloatVal);
                        // The cache copy is brought in step without marking anything dirty. Copies
                        // have no Owner, because the copy constructor does not set one.
                        this._Params[j].SetFloatVal(p.FloatVal, false);
			            break;
			        }
			        case ParamType.Color:
			        {
			            this.CurrentMaterial.SetColor(p.Name, p.ColorVal);
                        this._Params[j].SetColorVal(p.ColorVal, false);
			            break;
			        }
			        case ParamType.Int:
			        {
			            this.CurrentMaterial.SetInt(p.Name, p.IntVal);
                        this._Params[j].SetIntVal(p.IntVal, false);
			            break;
			        }
			        case ParamType.Texture:
			        {
			            this.CurrentMaterial.SetTexture(p.Name, p.TextureVal);
                        this._Params[j].SetTextureVal(p.TextureVal, false);
			            break;
			        }
			        case ParamType.TextureOffset:
			        {
			            this.CurrentMaterial.SetTextureOffset(p.Name, p.TextureOffsetVal);
                        this._Params[j].SetTextureOffsetVal(p.TextureOffsetVal, false);
			            break;
			        }
			        case ParamType.TextureScale:
			        {
			            this.CurrentMaterial.SetTextureScale(p.Name, p.TextureScaleVal);
                        this._Params[j].SetTextureScaleVal(p.TextureScaleVal, false);
			            break;
			        }
			        case ParamType.Vector:
			        {
			            this.CurrentMaterial.SetVector(p.Name, p.VectorVal);
                        this._Params[j].SetVectorVal(p.VectorVal, false);
			            break;
			        }
			        case ParamType.Matrix:
			        {
			            this.CurrentMaterial.SetMatrix(p.Name, p.MatrixVal);
                        this._Params[j].SetMatrixVal(p.MatrixVal, false);
			            break;
			        }
			        case ParamType.Buffer:
			        {
			            this.CurrentMaterial.SetBuffer(p.Name, p.BufferVal);
                        this._Params[j].SetComputeBufferVal(p.BufferVal, false);
			            break;
			        }
                }
			}
		}

        // Time values are written on every pass that gets this far, not only when the component is
        // dirty.
        if (this.EnableTime && CurrentMaterial.HasProperty(TIME_PARAM_NAME))
        {
            CurrentMaterial.SetFloat(TIME_PARAM_NAME, Time.time);
        }

        if (this.EnableRealTime && CurrentMaterial.HasProperty(REAL_TIME_PARAM_NAME))
        {
            CurrentMaterial.SetFloat(REAL_TIME_PARAM_NAME, Time.realtimeSinceStartup);
        }

        // Clearing Dirty disables the component unless a time flag keeps it enabled.
        this.Dirty = false;
	}

	[Serializable]
	public class CustomParam
	{
		public string Name;
		[SerializeField]
		private ParamType Type;

		[SerializeField]
		private float _Float;
		[SerializeField]
		private Color _Color;
		[SerializeField]
		private int _Int;
		[SerializeField]
		private Texture _Texture;
		[SerializeField]
		private Vector2 _TextureOffset;
		[SerializeField]
		private Vector2 _TextureScale;
		[SerializeField]
		private Vector4 _Vector;
		[SerializeField]
		private Matrix4x4 _Matrix;
		[SerializeField]
		private ComputeBuffer _Buffer;

		[NonSerialized]
		public CustomShader Owner;
		
		/// <summary>
		/// Float and Int go through Convert, so any convertible number works: int 2 becomes 2f, and
		/// 2.6 becomes 3 for Int. Every other type must be boxed as exactly that type, or the cast
		/// throws InvalidCastException.
		/// </summary>
		public CustomParam(string name, ParamType type, object value)
		{
            Name = name;
            Type = type;

			switch(Type)
			{
			    case ParamType.Float:   _Float =          (float)Convert.ToDouble(value); break;
			    case ParamType.Color:   _Color =          (Color)value;            break;
			    case ParamType.Int:     _Int =            Convert.ToInt32(value);  break;
			    case ParamType.Texture: _Texture =        (Texture)value;          break;
			    case ParamType.TextureOffset: _TextureOffset = (Vector2)value;    break;
			    case ParamType.TextureScale: _TextureScale = (Vector2)value;      break;
			    case ParamType.Vector:  _Vector =         (Vector4)value;          break;
			    case ParamType.Matrix:  _Matrix =         (Matrix4x4)value;        break;
			    case ParamType.Buffer:  _Buffer =         (ComputeBuffer)value;    break;
			}
		}

        /// <summary>
        /// Copies the name and all values. Owner stays null.
        /// </summary>
        public CustomParam(CustomParam p)
        {
            this.Name = p.Name;
            this.FillFrom(p);
        }

		public float FloatVal
		{
            get { return this._Float; }
			set
			{
                this.SetFloatVal(value, true);
			}
		}

	    /// <summary>
	    /// Marks the owner dirty only when the value actually changes, an owner is set and
	    /// checkForDirty is true. The property setters pass true. Because NaN never equals NaN,
	    /// assigning NaN always counts as a change. The other setters below follow the same rule.
	    /// </summary>
	    public void SetFloatVal(float value, bool checkForDirty = false)
	    {
	        if (this._Float != value)
	        {
	            this._Float = value;
	            if (this.Owner != null)
			    {
                    if (checkForDirty)
                    {
                        this.Owner.Dirty = true;
                    }
			    }
	        }
	    }

		public Color ColorVal
		{
            get { return this._Color; }
			set
			{
                this.SetColorVal(value, true);
			}
		}

        public void SetColorVal(Color value, bool checkForDirty = false)
	    {
	        if (this._Color != value)
	        {
	            this._Color = value;
			    if (this.Owner != null)
			    {
                    if (checkForDirty)
                    {
                        this.Owner.Dirty = true;
                    }
			    }
	        }
	    }

		public int IntVal
		{
            get { return this._Int; }
			set
			{
                this.SetIntVal(value, true);
			}
		}

        public void SetIntVal(int value, bool checkForDirty = false)
	    {
            if (this._Int != value)
            {
                this._Int = value;
                if (this.Owner != null)
                {
                    if (checkForDirty)
                    {
                        this.Owner.Dirty = true;
                    }
                }
            }
	    }

		public Texture TextureVal
		{
            get { return this._Texture; }
			set
			{
                this.SetTextureVal(value, true);
			}
		}

        public void SetTextureVal(Texture value, bool checkForDirty = false)
	    {
	        if (this._Texture != value)
		    {
                this._Texture = value;
			    if (this.Owner != null)
			    {
                    if (checkForDirty)
                    {
                        this.Owner.Dirty = true;
                    }
			    }
		    }
	    }

		public Vector2 TextureOffsetVal
		{
            get { return this._TextureOffset; }
			set
			{
                this.SetTextureOffsetVal(value, true);
			}
		}

        public void SetTextureOffsetVal(Vector2 value, bool checkForDirty = false)
	    {
            if (this._TextureOffset != value)
            {
                this._TextureOffset = value;
                if (this.Owner != null)
                {
                    if (checkForDirty)
                    {
                        this.Owner.Dirty = true;
                    }
                }
            }
	    }

		public Vector2 TextureScaleVal
		{
            get { return this._TextureScale; }
			set
			{
                this.SetTextureScaleVal(value, true);
			}
		}

        public void SetTextureScaleVal(Vector2 value, bool checkForDirty = false)
	    {
            if (this._TextureScale != value)
            {
                this._TextureScale = value;
                if (this.Owner != null)
                {
                    if (checkForDirty)
                    {
                        this.Owner.Dirty = true;
                    }
                }
            }
	    }

		public Vector4 VectorVal
		{
            get { return this._Vector; }
			set
			{
                this.SetVectorVal(value, true);
			}
		}

        public void SetVectorVal(Vector4 value, bool checkForDirty = false)
	    {
            if (this._Vector != value)
            {
                this._Vector = value;
                if (this.Owner != null)
                {
                    if (checkForDirty)
                    {
                        this.Owner.Dirty = true;
                    }
                }
            }
	    }

		public Matrix4x4 MatrixVal
		{
            get { return this._Matrix; }
			set
			{
                this.SetMatrixVal(value, true);
			}
		}

        public void SetMatrixVal(Matrix4x4 value, bool checkForDirty = false)
	    {
            if (this._Matrix != value)
            {
                this._Matrix = value;
                if (this.Owner != null)
                {
                    if (checkForDirty)
                    {
                        this.Owner.Dirty = true;
                    }
                }
            }
	    }

		public ComputeBuffer BufferVal
		{
            get { return this._Buffer; }
			set
			{
                this.SetComputeBufferVal(value, true);
			}
		}

        public void SetComputeBufferVal(ComputeBuffer value, bool checkForDirty = false)
	    {
            if (this._Buffer != value)
            {
                this._Buffer = value;
                if (this.Owner != null)
                {
                    if (checkForDirty)
                    {
                        this.Owner.Dirty = true;
                    }
                }
            }
	    }

        /// <summary>
        /// Name and type must both match even when justName is true. Textures and buffers are
        /// compared through object.Equals, and the other types through their struct Equals, which
        /// is exact. A type with no case here compares as equal.
        /// </summary>
        public bool Equals(CustomParam p, bool justName = false)
	    {
	        if (ReferenceEquals(p, null))
	        {
	            return false;
	        }

	        if (this.Type != p.Type || !this.Name.Equals(p.Name))
	        {
	            return false;
	        }

	        if (justName)
	        {
	            return true;
	        }

	        switch (this.Type)
	        {
	            case ParamType.Buffer:        return object.Equals(_Buffer, p._Buffer);
	            case ParamType.Color:         return _Color.Equals(p._Color);
	            case ParamType.Float:         return _Float.Equals(p._Float);
	            case ParamType.Int:           return _Int.Equals(p._Int);
	            case ParamType.Matrix:        return _Matrix.Equals(p._Matrix);
	            case ParamType.Texture:       return object.Equals(_Texture, p._Texture);
	            case ParamType.TextureOffset: return _TextureOffset.Equals(p._TextureOffset);
	            case ParamType.TextureScale:  return _TextureScale.Equals(p._TextureScale);
	            case ParamType.Vector:        return _Vector.Equals(p._Vector);
	        }

	        return true;
	    }

	    /// <summary>
	    /// Copies the type and every value field, but not Name or Owner, and does not mark the
	    /// owner dirty.
	    /// </summary>
	    public void FillFrom(CustomParam p)
	    {
	        this.Type = p.Type;
	        this._Float = p._Float;
	        this._Color = p._Color;
	        this._Int = p._Int;
	        this._Texture = p._Texture;
	        this._TextureOffset = p._TextureOffset;
	        this._TextureScale = p._TextureScale;
	        this._Vector = p._Vector;
	        this._Matrix = p._Matrix;
	        this._Buffer = p._Buffer;
	    }

	    public ParamType GetParamType()
        {
            return this.Type;
        }
	}
	
	/// <summary>
	/// Unity stores enum fields by their underlying value, so reordering or inserting members
	/// changes the meaning of saved CustomParam data.
	/// </summary>
	public enum ParamType
	{
		Float,
		Color,
		Int,
		Texture,
		TextureOffset,
		TextureScale,
		Vector,
		Matrix,
		Buffer
	}
}
