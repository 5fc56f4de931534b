/*
 * Holds a shader preset asset, loads presets by their path under the ShaderPresets resource folder
 * and looks up one of its parameters by name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio
{
	/// <summary>A shader setup (shader, vertex colour, parameters) applied by CustomShader; assets under Resources/ShaderPresets.</summary>
	public class ShaderPreset : ScriptableObject
	{
		public const string RESOURCE_FOLDER = "ShaderPresets";

		public Shader PresetShader;
		public bool UseDefaultShader;
		public Color VertextColor = Color.white;
		public List<CustomShader.CustomParam> Params = new List<CustomShader.CustomParam>();

		public static ShaderPreset LoadOrNull(string path)
		{
			return Resources.Load<ShaderPreset>(RESOURCE_FOLDER + "/" + path);
		}

		public CustomShader.CustomParam GetCustomParam(string paramName)
		{
			// The first parameter whose Name matches exactly, or the element type's default when
			// none does.
			return Params.Find(p => p.Name == paramName);
		}
	}
}
