// Stand-in for 2D Toolkit (tk2d, a renderer): sprites, state only; the mesh size is written to transform.viewSize.
using System;
using UnityEngine;

public abstract class tk2dBaseSprite : MonoBehaviour
{
	public tk2dSpriteCollectionData collection;
	public int _spriteId;
	// stand-in: the sprite a view names; without a collection the sprite gets its own holding just this name
	public string spriteName;
	public Color color = Color.white;
	public Vector3 _scale = Vector3.one;

	// local patch of the game's tk2d: fired when the sprite changes
	public event Action OnSpriteChanged;

	bool initialized;
	Vector2 viewNativeSize;
	tk2dSpriteDefinition viewDefinition;

	public tk2dSpriteCollectionData Collection
	{
		get { EnsureInit(); return collection; }
	}

	// Before the sprite is set up (while a view fills it) the setters only keep the value.
	public int spriteId
	{
		get { EnsureInit(); return _spriteId; }
		set { if (initialized) SetSprite(value); else _spriteId = value; }
	}

	public Vector3 scale
	{
		get { return _scale; }
		set { _scale = value; if (initialized) Build(); }
	}

	// The current definition; one without a size is given the size of the view.
	public tk2dSpriteDefinition CurrentSprite
	{
		get
		{
			EnsureInit();
			var def = Definition;
			if (def == null || (def.boundsData != null && def.boundsData.Length > 1))
			{
				return def;
			}
			if (viewDefinition == null || viewDefinition.name != def.name || viewDefinition.materialInst != def.materialInst)
			{
				viewDefinition = new tk2dSpriteDefinition
				{
					name = def.name, material = def.material, materialInst = def.materialInst,
					boundsData = new[] { Vector3.zero, new Vector3(viewNativeSize.x, viewNativeSize.y, 0) }
				};
			}
			return viewDefinition;
		}
	}

	public int SortingOrder
	{
		get { var r = GetComponent<Renderer>(); return r != null ? r.sortingOrder : 0; }
		set { var r = GetComponent<Renderer>(); if (r != null) r.sortingOrder = value; }
	}

	tk2dSpriteDefinition Definition
	{
		get
		{
			var defs = collection != null ? collection.inst.spriteDefinitions : null;
			return defs != null && _spriteId >= 0 && _spriteId < defs.Length ? defs[_spriteId] : null;
		}
	}

	// Size of the sprite before scale: the definition's size, else the size given in the view.
	protected Vector2 NativeSize
	{
		get
		{
			EnsureInit();
			var def = Definition;
			return def != null && def.boundsData != null && def.boundsData.Length > 1 ? (Vector2)def.boundsData[1] : viewNativeSize;
		}
	}

	protected virtual Vector2 MeshSize
	{
		get { var n = NativeSize; return new Vector2(n.x * _scale.x, n.y * _scale.y); }
	}

	void Awake()
	{
		EnsureInit();
	}

	protected bool Initialized { get { return initialized; } }

	// Sets the sprite up: the view's size is the mesh size; a sprite without a collection gets its own.
	protected void EnsureInit()
	{
		if (initialized)
		{
			return;
		}
		initialized = true;
		if (GetComponent<Renderer>() == null)
		{
			gameObject.AddComponent<MeshRenderer>();
		}
		var size = transform.viewSize;
		viewNativeSize = new Vector2(_scale.x != 0 ? size.x / Mathf.Abs(_scale.x) : size.x, _scale.y != 0 ? size.y / Mathf.Abs(_scale.y) : size.y);
		if (collection == null)
		{
			collection = gameObject.AddComponent<tk2dSpriteCollectionData>();
			collection.spriteNames = new[] { string.IsNullOrEmpty(spriteName) ? name : spriteName };
		}
		if (!string.IsNullOrEmpty(spriteName))
		{
			int id = collection.GetSpriteIdByName(spriteName);
			if (id >= 0)
			{
				_spriteId = id;
			}
			else
			{
				Debug.LogError(string.Format("tk2d: sprite '{0}' not found in collection '{1}'", spriteName, collection.name));
			}
		}
		OnInit();
		Build();
	}

	protected virtual void OnInit()
	{
	}

	// Writes the mesh size to the transform, which the renderer's bounds read.
	protected void Build()
	{
		var s = MeshSize;
		transform.viewSize = new Vector2(Mathf.Abs(s.x), Mathf.Abs(s.y));
	}

	public void ForceBuild()
	{
		EnsureInit();
		Build();
	}

	// Local bounds of the mesh, centred on the object.
	public Bounds GetBounds()
	{
		EnsureInit();
		var s = MeshSize;
		return new Bounds(Vector3.zero, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), 0));
	}

	public bool SetSprite(string name)
	{
		EnsureInit();
		int id = collection.GetSpriteIdByName(name);
		if (id < 0)
		{
			Debug.LogError(string.Format("tk2d: SetSprite - sprite '{0}' not found in collection '{1}'", name, collection.name));
			return false;
		}
		return SetSprite(id);
	}

	public bool SetSprite(int newSpriteId)
	{
		return SetSprite(Collection, newSpriteId);
	}

	public bool SetSprite(tk2dSpriteCollectionData newCollection, string name)
	{
		if (newCollection == null)
		{
			Debug.LogError(string.Format("tk2d: SetSprite - no collection given for sprite '{0}'", name));
			return false;
		}
		int id = newCollection.GetSpriteIdByName(name);
		if (id < 0)
		{
			Debug.LogError(string.Format("tk2d: SetSprite - sprite '{0}' not found in collection '{1}'", name, newCollection.name));
			return false;
		}
		return SetSprite(newCollection, id);
	}

	public bool SetSprite(tk2dSpriteCollectionData newCollection, int newSpriteId)
	{
		EnsureInit();
		if (newCollection == null || newSpriteId < 0 || newSpriteId >= newCollection.Count)
		{
			Debug.LogError(string.Format("tk2d: SetSprite - invalid sprite id {0}", newSpriteId));
			return false;
		}
		bool changed = newCollection != collection || newSpriteId != _spriteId;
		collection = newCollection;
		_spriteId = newSpriteId;
		spriteName = collection.inst.spriteDefinitions[_spriteId].name;
		Build();
		if (changed && OnSpriteChanged != null)
		{
			OnSpriteChanged();
		}
		return true;
	}
}
