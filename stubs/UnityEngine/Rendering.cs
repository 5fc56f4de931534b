// Stand-in for UnityEngine (Unity engine, run headless): renderers, sprites, meshes, materials, shaders, textures (state only; nothing renders).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] shared = new Material[1];
		// Instance id of the renderer whose own copies `shared` holds (a clone made by Instantiate copies again on use).
		int instancedFor;

		public bool enabled = true;
		public string sortingLayerName = "Default";
		public int sortingLayerID;
		public int sortingOrder;

		/// <summary>
		/// Unity's isVisible is true only while some camera sees the renderer. Here it means just
		/// enabled and active in the hierarchy.
		/// </summary>
		public bool isVisible => enabled && gameObject.activeInHierarchy;

		// World bounds of the view rectangle (transform.viewSize centred on the position, or the sprite) under the transform.
		public Bounds bounds
		{
			get
			{
				var local = LocalBounds;
				var b = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
				// Only the four corners of the local rectangle, at its centre depth, are
				// transformed. A mesh's local z extent is therefore lost, unlike Unity's
				// three-dimensional bounds.
				for (int i = 1; i < 4; i++)
					b.Encapsulate(transform.TransformPoint(new Vector3(i % 2 == 0 ? local.min.x : local.max.x, i < 2 ? local.min.y : local.max.y, local.center.z)));
				return b;
			}
		}

		protected virtual Bounds LocalBounds => new Bounds(Vector3.zero, new Vector3(transform.viewSize.x, transform.viewSize.y, 0f));

		public Material sharedMaterial
		{
			get => shared.Length > 0 ? shared[0] : null;
			set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; instancedFor = 0; }
		}

		public Material[] sharedMaterials { get => (Material[])shared.Clone(); set { shared = (Material[])value.Clone(); instancedFor = 0; } }

		// The renderer's own copy of its materials, made on first use.
		public Material material
		{
			get { Instance(); return sharedMaterial; }
			set => sharedMaterial = value;
		}

		public Material[] materials
		{
			get { Instance(); return sharedMaterials; }
			set => sharedMaterials = value;
		}

		void Instance()
		{
			if (instancedFor == GetInstanceID())
				return;
			for (int i = 0; i < shared.Length; i++)
				shared[i] = new Material(shared[i] ?? new Material((Shader)null));
			instancedFor = GetInstanceID();
		}
	}

	public class MeshRenderer : Renderer
	{
		protected override Bounds LocalBounds
		{
			get
			{
				var mesh = GetComponent<MeshFilter>()?.sharedMesh;
				return mesh != null && mesh.bounds.size != Vector3.zero ? mesh.bounds : base.LocalBounds;
			}
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
		public bool flipX, flipY;

		protected override Bounds LocalBounds => sprite != null ? sprite.bounds : base.LocalBounds;
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;

		public Mesh mesh
		{
			get { if (sharedMesh != null && ownFor != GetInstanceID()) { sharedMesh = new Mesh(sharedMesh); ownFor = GetInstanceID(); } return sharedMesh; }
			set { sharedMesh = value; ownFor = 0; }
		}

		// Instance id of the filter that owns sharedMesh as its own copy.
		int ownFor;
	}

	public class Mesh : Object
	{
		Vector3[] verts = new Vector3[0];

		public Bounds bounds;
		public Vector2[] uv;
		public Vector3[] normals;
		public int[] triangles;

		public Mesh() { }

		/// <summary>
		/// Only the name, vertices and bounds are copied, so uv, normals and triangles stay null.
		/// The copy made by MeshFilter.mesh loses them, unlike Unity's full duplicate.
		/// </summary>
		public Mesh(Mesh other)
		{
			name = other.name;
			verts = (Vector3[])other.verts.Clone();
			bounds = other.bounds;
		}

		public Vector3[] vertices { get => (Vector3[])verts.Clone(); set { verts = (Vector3[])value.Clone(); RecalculateBounds(); } }

		public void RecalculateBounds()
		{
			bounds = verts.Length == 0 ? new Bounds() : new Bounds(verts[0], Vector3.zero);
			foreach (var v in verts)
				bounds.Encapsulate(v);
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		// Pivot in pixels from the rect's lower left corner.
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; } = 100f;

		public Bounds bounds => new Bounds(
			new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0f),
			new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));

		// pivot is normalized (0..1) within rect.
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			return new Sprite
			{
				texture = texture,
				rect = rect,
				pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
				pixelsPerUnit = pixelsPerUnit,
				name = texture != null ? texture.name : ""
			};
		}
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> byName = new Dictionary<string, Shader>();
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

		// Stand-in only: the property names the shader declares (a view may list them).
		public List<string> properties = new List<string>();

		/// <summary>
		/// Unity returns null for a shader name it doesn't know, but this stub makes and caches a
		/// shader for any name.
		/// </summary>
		public static Shader Find(string name)
		{
			if (!byName.TryGetValue(name, out var s))
				byName[name] = s = new Shader { name = name };
			return s;
		}

		public static int PropertyToID(string name)
		{
			if (!ids.TryGetValue(name, out var id))
				ids[name] = id = ids.Count + 1;
			return id;
		}
	}

	public class Material : Object
	{
		// Property values by kind; a copy made by Instantiate shares them until it first writes (copy on write).
		Dictionary<string, object>[] props = NewProps();
		int propsOwner;

		public Shader shader;
		public int renderQueue = -1;

		public Material() { propsOwner = GetInstanceID(); }

		public Material(Shader shader) : this()
		{
			this.shader = shader;
			name = shader != null ? shader.name : "";
		}

		public Material(Material source) : this()
		{
			name = source.name;
			shader = source.shader;
			renderQueue = source.renderQueue;
			props = CopyProps(source.props);
		}

		static Dictionary<string, object>[] NewProps()
		{
			var p = new Dictionary<string, object>[Kinds];
			for (int i = 0; i < Kinds; i++)
				p[i] = new Dictionary<string, object>();
			return p;
		}

		static Dictionary<string, object>[] CopyProps(Dictionary<string, object>[] from)
		{
			var p = new Dictionary<string, object>[Kinds];
			for (int i = 0; i < Kinds; i++)
				p[i] = new Dictionary<string, object>(from[i]);
			return p;
		}

		const int Kinds = 8, Float = 0, Col = 1, Vec = 2, Mat = 3, Tex = 4, TexOffset = 5, TexScale = 6, Buffer = 7;

		void Set(int kind, string name, object value)
		{
			if (propsOwner != GetInstanceID())
			{
				props = CopyProps(props);
				propsOwner = GetInstanceID();
			}
			props[kind][name] = value;
		}

		T Get<T>(int kind, string name, T def) => props[kind].TryGetValue(name, out var v) && v is T t ? t : def;

		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

		// A property the shader declares or that was set on this material.
		public bool HasProperty(string name)
		{
			if (shader != null && shader.properties.Contains(name))
				return true;
			foreach (var p in props)
				if (p.ContainsKey(name))
					return true;
			return false;
		}

		public void SetFloat(string name, float value) => Set(Float, name, value);
		public float GetFloat(string name) => Get(Float, name, 0f);
		public void SetInt(string name, int value) => Set(Float, name, (float)value);
		public int GetInt(string name) => (int)GetFloat(name);
		public void SetColor(string name, Color value) => Set(Col, name, value);
		public Color GetColor(string name) => Get(Col, name, Color.white);
		public void SetVector(string name, Vector4 value) => Set(Vec, name, value);
		public Vector4 GetVector(string name) => Get(Vec, name, Vector4.zero);
		public void SetMatrix(string name, Matrix4x4 value) => Set(Mat, name, value);
		public Matrix4x4 GetMatrix(string name) => Get(Mat, name, Matrix4x4.identity);
		public void SetTexture(string name, Texture value) => Set(Tex, name, value);
		public Texture GetTexture(string name) => Get<Texture>(Tex, name, null);
		public void SetTextureOffset(string name, Vector2 value) => Set(TexOffset, name, value);
		public Vector2 GetTextureOffset(string name) => Get(TexOffset, name, Vector2.zero);
		public void SetTextureScale(string name, Vector2 value) => Set(TexScale, name, value);
		public Vector2 GetTextureScale(string name) => Get(TexScale, name, Vector2.one);
		public void SetBuffer(string name, ComputeBuffer value) => Set(Buffer, name, value);
	}

	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Texture : Object
	{
		protected int m_Width = 2, m_Height = 2;

		public virtual int width => m_Width;
		public virtual int height => m_Height;
		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
	}

	public class Texture2D : Texture
	{
		Color[] pixels;
		byte[] imageBytes;

		public TextureFormat format { get; private set; } = TextureFormat.RGBA32;

		public Texture2D() : this(2, 2) { }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		/// <summary>
		/// The mipmap argument is ignored.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			m_Width = width;
			m_Height = height;
			this.format = format;
		}

		Color[] Pixels => pixels ??= new Color[m_Width * m_Height];

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < m_Width && y < m_Height)
				Pixels[y * m_Width + x] = color;
		}

		/// <summary>
		/// Out-of-range coordinates are always clamped, whatever wrapMode says. Unity repeats them
		/// under Repeat, the default.
		/// </summary>
		public Color GetPixel(int x, int y) =>
			Pixels[Mathf.Clamp(y, 0, m_Height - 1) * m_Width + Mathf.Clamp(x, 0, m_Width - 1)];

		public void SetPixels(Color[] colors) => colors.CopyTo(Pixels, 0);
		public Color[] GetPixels() => (Color[])Pixels.Clone();
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }

		// Keeps the bytes; a PNG's header gives the size (nothing is decoded).
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length == 0)
				return false;
			imageBytes = (byte[])data.Clone();
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				m_Width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				m_Height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
				pixels = null;
			}
			// Any non-empty bytes give true, where Unity returns false for data it cannot decode.
			// After a PNG load, pixels read back as all-zero colours until they are set.
			return true;
		}

		// The bytes given to LoadImage (stand-in only; nothing is encoded).
		public byte[] GetRawData() => imageBytes;
	}

	public class ComputeBuffer : System.IDisposable
	{
		public int count { get; }
		public int stride { get; }

		public ComputeBuffer(int count, int stride)
		{
			this.count = count;
			this.stride = stride;
		}

		/// <summary>
		/// Empty here, whereas Unity frees the buffer's GPU memory.
		/// </summary>
		public void Release() { }
		public void Dispose() => Release();
	}
}
