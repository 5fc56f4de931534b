using System.Collections.Generic;
using UnityEngine;

// Asset-bundle description of a tk2d sprite collection: the names of its sprites.
public class CollectionDefinitionConfig : ScriptableObject
{
	public List<string> SpriteNames = new List<string>();

	public tk2dSpriteCollectionData CreateCollectionData(string collectionName, GameObject parent)
	{
		var go = new GameObject(collectionName);
		if (parent != null)
		{
			go.transform.parent = parent.transform;
		}
		var data = go.AddComponent<tk2dSpriteCollectionData>();
		data.spriteNames = SpriteNames.ToArray();
		return data;
	}
}
