using UnityEngine;

public static class RenderUtils
{
	/// <summary>Replaces the object's renderer (a tk2d sprite) with a plain 1x1 quad mesh, ready to show a texture.</summary>
	public static void ConvertToQuadMesh(GameObject go, bool keepSorting)
	{
		var old = go.GetComponent<Renderer>();
		var layer = old != null ? old.sortingLayerName : null;
		var order = old != null ? old.sortingOrder : 0;

		var sprite = go.GetComponent<tk2dBaseSprite>();
		if (sprite != null)
		{
			Object.DestroyImmediate(sprite);
		}

		if (old != null && !(old is MeshRenderer))
		{
			Object.DestroyImmediate(old);
		}

		var filter = go.GetComponent<MeshFilter>();
		if (filter == null)
		{
			filter = go.AddComponent<MeshFilter>();
		}

		filter.sharedMesh = new Mesh
		{
			name = "Quad",
			vertices = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f) },
			uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) },
			normals = new[] { Vector3.back, Vector3.back, Vector3.back, Vector3.back },
			triangles = new[] { 0, 2, 1, 2, 3, 1 },
			bounds = new Bounds(Vector3.zero, new Vector3(1f, 1f, 0f))
		};

		var renderer = go.GetComponent<MeshRenderer>();
		if (renderer == null)
		{
			renderer = go.AddComponent<MeshRenderer>();
		}

		if (keepSorting && layer != null)
		{
			renderer.sortingLayerName = layer;
			renderer.sortingOrder = order;
		}
	}

	/// <summary>Shows the texture on the given renderer (as a sprite on a SpriteRenderer, as main texture otherwise).</summary>
	public static Renderer CreateSpriteFromTexture(Texture2D texture, Renderer reuse)
	{
		return CreateSpriteFromTexture<Renderer>(texture, reuse);
	}

	/// <summary>Shows the texture on reuse when it is a T, else on a new GameObject with a T (a SpriteRenderer when T allows it).</summary>
	public static T CreateSpriteFromTexture<T>(Texture2D texture, Renderer reuse) where T : Renderer
	{
		var renderer = reuse as T;
		if (renderer == null)
		{
			var go = new GameObject(texture.name);
			renderer = typeof(T).IsAssignableFrom(typeof(SpriteRenderer)) ? (T)(Renderer)go.AddComponent<SpriteRenderer>() : go.AddComponent<T>();
		}

		var spriteRenderer = renderer as SpriteRenderer;
		if (spriteRenderer != null)
		{
			spriteRenderer.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 1f);
		}
		else
		{
			renderer.material.mainTexture = texture;
		}

		return renderer;
	}
}
