// Stand-in for 2D Toolkit (tk2d, a renderer): sprite collections and sprite definitions, state only.
using System;
using UnityEngine;

[Serializable]
public class tk2dSpriteDefinition
{
	public string name;
	// [0] = centre, [1] = size, in local units
	public Vector3[] boundsData;
	public Material material;
	public Material materialInst;

	public Vector3 Size { get { return boundsData != null && boundsData.Length > 1 ? boundsData[1] : Vector3.zero; } }
}

// A collection of named sprites. Built from a view: the sprite names in `spriteNames` (or `spriteDefinitions` given in full).
public class tk2dSpriteCollectionData : MonoBehaviour
{
	public string[] spriteNames;
	public tk2dSpriteDefinition[] spriteDefinitions;
	public Material material;

	public tk2dSpriteCollectionData inst
	{
		get { EnsureDefinitions(); return this; }
	}

	public int Count
	{
		get { EnsureDefinitions(); return spriteDefinitions.Length; }
	}

	public int GetSpriteIdByName(string name)
	{
		return GetSpriteIdByName(name, -1);
	}

	public int GetSpriteIdByName(string name, int defaultValue)
	{
		EnsureDefinitions();
		for (int i = 0; i < spriteDefinitions.Length; i++)
		{
			if (spriteDefinitions[i] != null && spriteDefinitions[i].name == name)
			{
				return i;
			}
		}
		return defaultValue;
	}

	void EnsureDefinitions()
	{
		if (spriteDefinitions != null && spriteDefinitions.Length > 0)
		{
			return;
		}
		var names = spriteNames ?? new string[0];
		spriteDefinitions = new tk2dSpriteDefinition[names.Length];
		for (int i = 0; i < names.Length; i++)
		{
			// no size given: the sprite using it is sized by its view
			spriteDefinitions[i] = new tk2dSpriteDefinition { name = names[i], material = material, materialInst = material };
		}
	}
}
