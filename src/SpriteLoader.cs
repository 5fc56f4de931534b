using System.Collections.Generic;
using TaldaRio;
using UnityEngine;

// Sets its sprite from a sprite collection that comes in an asset bundle of a master bundle.
public class SpriteLoader : MonoBehaviour
{
	public string CollectionName;
	public string SpriteName;
	public bool LoadOnStart = true;
	public bool UseMasterBundle = true;

	private void Start()
	{
		if (!LoadOnStart)
		{
			return;
		}
		if (UseMasterBundle)
		{
			foreach (var masterBundle in AssetBundleManager.Instance.MasterBundles)
			{
				if (Load(masterBundle, false))
				{
					return;
				}
			}
		}
		LoadFromCurrentCollection();
	}

	// Loads the collection if the master bundle holds it (or always when force); returns whether the sprite was set.
	public bool Load(AssetBundleManager.MasterBundleConfig masterBundle, bool force)
	{
		List<AssetBundleManager.BundleConfig> bundles = masterBundle != null ? masterBundle.GetBundlesFromCollection(CollectionName) : null;
		if (!force && (bundles == null || bundles.Count == 0))
		{
			return false;
		}
		return SetFrom(AssetBundleManager.Instance.LoadCollection(CollectionName));
	}

	public void LoadFromCurrentCollection()
	{
		var sprite = GetComponent<tk2dBaseSprite>();
		if (sprite != null && sprite.Collection != null)
		{
			SetFrom(sprite.Collection);
		}
	}

	private bool SetFrom(tk2dSpriteCollectionData collection)
	{
		var sprite = GetComponent<tk2dBaseSprite>();
		if (sprite == null || collection == null || collection.GetSpriteIdByName(SpriteName) < 0)
		{
			return false;
		}
		sprite.SetSprite(collection, SpriteName);
		return true;
	}
}
