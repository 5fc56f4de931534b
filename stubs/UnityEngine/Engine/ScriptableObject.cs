// Stand-in for UnityEngine (Unity engine, run headless): ScriptableObject (data assets) and TextAsset.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		internal static readonly List<ScriptableObject> s_Live = new List<ScriptableObject>();

		/// <summary>
		/// Here a ScriptableObject created with new is registered with no warning and gets no Awake
		/// or OnEnable call, whereas Unity logs a warning that CreateInstance should be used
		/// instead of new.
		/// </summary>
		public ScriptableObject() { s_Live.Add(this); }

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = CreateRaw(type);
			so.Activate();
			return so;
		}

		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

		public static ScriptableObject CreateInstance(string className)
		{
			Type t = ViewLoader.FindType(className, typeof(ScriptableObject));
			return t == null ? null : CreateInstance(t);
		}

		// without Awake/OnEnable: the caller fills the fields first (asset loading, copies)
		internal static ScriptableObject CreateRaw(Type type) { return (ScriptableObject)Activator.CreateInstance(type, true); }
		internal void Activate()
		{
			Engine.Call(this, "Awake");
			Engine.Call(this, "OnEnable");
		}
	}

	public class TextAsset : Object
	{
		readonly byte[] m_Bytes;

		public TextAsset() : this("") { }
		public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
		internal TextAsset(byte[] bytes) { m_Bytes = bytes; }

		public string text
		{
			get
			{
				int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
			}
		}

		public byte[] bytes => m_Bytes.ToArray();
		public override string ToString() { return text; }
	}
}
