/*
 * The assertion helpers log failures as errors instead of throwing. GetLoadedResources lists every
 * loaded object of each requested type, with an estimated memory size. Only textures are counted,
 * at four bytes per pixel; other objects count as zero.
 */
using System;
using System.Collections.Generic;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
	public static class DebugUtils
	{
		public class ResourceObject
		{
			public string Name;
			public string ResourceInfo;
			public long Size;
			public string HumanReadableSize { get { return Size.ToHumanReadableSize(); } }
		}

		public static void Assert(bool condition, string format, params object[] args)
		{
			if (!condition)
				Assert(format, args);
		}

		// A failed assertion (no condition to check).
		public static void Assert(string format, params object[] args)
		{
			// Args are formatted only when present, so a message with braces and no args is logged
			// as it is.
			UnityEngine.Debug.LogError("Assertion failed: " + (args == null || args.Length == 0 ? format : string.Format(format, args)));
		}

		public static void LogException(string message)
		{
			UnityEngine.Debug.LogException(new Exception(message));
		}

		// Loaded objects of each type, with their total estimated size.
		public static List<Tuple3<List<ResourceObject>, int, Type>> GetLoadedResources(List<Type> types)
		{
			var result = new List<Tuple3<List<ResourceObject>, int, Type>>();
			foreach (var type in types)
			{
				var list = new List<ResourceObject>();
				long total = 0;
				foreach (var obj in Resources.FindObjectsOfTypeAll(type))
				{
					var texture = obj as Texture;
					// Widened to long before multiplying; a 2048x2048 texture gives 16,777,216
					// bytes.
					long size = texture != null ? (long)texture.width * texture.height * 4 : 0;
					total += size;
					list.Add(new ResourceObject
					{
						Name = obj.name,
						ResourceInfo = texture != null ? string.Format("{0}x{1}", texture.width, texture.height) : type.Name,
						Size = size
					});
				}
				// The total is clamped to int.MaxValue to fit the tuple's int field.
				result.Add(new Tuple3<List<ResourceObject>, int, Type>(list, (int)Math.Min(total, int.MaxValue), type));
			}
			return result;
		}
	}
}
