// Stand-in for UnityEngine (Unity engine, run headless): reads views, the JSON GameObject trees that stand in for scenes and prefabs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	// View node: {"name":"X","active":true,"position":[x,y,z],"rotation":[x,y,z],"scale":[x,y,z],"size":[w,h],"tag":"T","layer":0,
	//   "prefab":"Path/In/Resources", "components":[{"type":"Full.Type.Name","enabled":true,"fields":{"f":value}}], "children":[...]}
	// A field value "@A/B" is the object at that path below the view root ("@" alone: the root), or its component of the field's
	// type; any other string given to an engine-object field is loaded with Resources.Load(value, fieldType).
	internal static class ViewLoader
	{
		const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		class PendingFields
		{
			public Component Target;
			public JObject Fields;
			public Transform Root;
		}

		static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
		static Transform s_Root;
		static JsonSerializer s_Serializer;

		internal static JsonSerializer Serializer => s_Serializer ??= JsonSerializer.Create(new JsonSerializerSettings
		{
			ContractResolver = new SerializedFieldsResolver(),
			Converters = { new ValueConverter(), new ObjectRefConverter() },
			ObjectCreationHandling = ObjectCreationHandling.Replace
		});

		internal static GameObject BuildTemplate(JToken json)
		{
			return Build(json, true).FirstOrDefault();
		}

		// The roots of a scene: in the scene, their life cycle not started yet (the caller refreshes them).
		internal static List<GameObject> BuildScene(JToken json)
		{
			return Build(json, false);
		}

		static List<GameObject> Build(JToken json, bool template)
		{
			var roots = new List<GameObject>();
			var pending = new List<PendingFields>();
			Engine.Suspend();
			try
			{
				foreach (JObject node in json is JArray a ? a.OfType<JObject>() : new[] { (JObject)json })
					roots.Add(BuildNode(node, null, template, pending, null));
				Transform saved = s_Root;
				foreach (PendingFields p in pending)
				{
					s_Root = p.Root;
					foreach (JProperty f in p.Fields.Properties()) SetMember(p.Target, f.Name, f.Value);
				}
				s_Root = saved;
			}
			finally { Engine.Resume(); }
			return roots;
		}

		static GameObject BuildNode(JObject node, Transform parent, bool template, List<PendingFields> pending, Transform root)
		{
			string name = (string)node["name"];
			string prefab = (string)node["prefab"];
			GameObject go = null;
			if (prefab != null)
			{
				GameObject tpl = Resources.LoadView(prefab);
				if (tpl != null) go = Cloner.CloneTree(tpl, template, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
				else Engine.LogError("View: prefab '" + prefab + "' not found");
				name ??= prefab.Substring(prefab.LastIndexOf('/') + 1);
			}
			go ??= new GameObject(name ?? "GameObject", template);
			if (name != null) go.name = name;
			if (parent != null)
			{
				Engine.RemoveRoot(go);
				go.m_Transform.m_Parent = parent;
				parent.m_Children.Add(go.m_Transform);
			}
			root ??= go.m_Transform;

			if (node["active"] != null) go.m_ActiveSelf = (bool)node["active"];
			if (node["tag"] != null) go.tag = (string)node["tag"];
			if (node["layer"] != null) go.layer = (int)node["layer"];
			Transform t = go.m_Transform;
			if (node["position"] is JToken pos) t.localPosition = Vec(pos, Vector3.zero);
			if (node["rotation"] is JToken rot) t.localRotation = Quaternion.Euler(Vec(rot, Vector3.zero));
			if (node["scale"] is JToken sc) t.localScale = sc.Type == JTokenType.Array ? Vec(sc, Vector3.one) : Vector3.one * (float)sc;
			if (node["size"] is JToken size) t.viewSize = Vec(size, new Vector3(1, 1, 0));

			if (node["components"] is JArray comps)
				foreach (JObject spec in comps.OfType<JObject>())
				{
					string typeName = (string)spec["type"];
					Type type = FindType(typeName, typeof(Component));
					if (type == null) { Engine.LogError("View '" + root.name + "': component type '" + typeName + "' not found"); continue; }
					// A component spec whose type the object already has reuses that component, so
					// a node never holds two components of one type, whereas a Unity GameObject
					// can carry several components of the same type.
					Component c = go.m_Components.FirstOrDefault(x => x.GetType() == type) ?? go.AddComponentRaw(type);
					if (spec["enabled"] != null && c is Behaviour b) b.m_Enabled = (bool)spec["enabled"];
					if (spec["fields"] is JObject fields) pending.Add(new PendingFields { Target = c, Fields = fields, Root = root });
				}

			// A RectTransform component replaced the transform: the children and the view's references go to the new one.
			if (t != go.m_Transform)
			{
				if (root == t) root = go.m_Transform;
				foreach (PendingFields p in pending) if (p.Root == t) p.Root = go.m_Transform;
				t = go.m_Transform;
			}
			if (node["children"] is JArray children)
				foreach (JObject child in children.OfType<JObject>()) BuildNode(child, t, template, pending, root);
			return go;
		}

		static Vector3 Vec(JToken tok, Vector3 def)
		{
			float[] v = tok.Select(x => (float)x).ToArray();
			for (int i = 0; i < v.Length && i < 3; i++) def[i] = v[i];
			return def;
		}

		static void SetMember(object target, string name, JToken value)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				try
				{
					// Any field with this name is written, public or private and with or without
					// SerializeField, and failing that any writable property; Unity's serializer
					// fills only public or SerializeField fields and never properties.
					FieldInfo f = t.GetField(name, Members);
					if (f != null && !f.IsLiteral) { f.SetValue(target, value.ToObject(f.FieldType, Serializer)); return; }
					PropertyInfo p = t.GetProperty(name, Members);
					if (p != null && p.CanWrite) { p.SetValue(target, value.ToObject(p.PropertyType, Serializer)); return; }
				}
				catch (Exception e)
				{
					Engine.LogError("View: field '" + name + "' of " + target.GetType().Name + ": " + (e.InnerException ?? e).Message);
					return;
				}
			}
			Engine.LogError("View: " + target.GetType().Name + " has no field '" + name + "'");
		}

		// Fills a settings asset from a JSON object of its fields.
		internal static void Populate(object target, string json)
		{
			Transform saved = s_Root;
			s_Root = null;
			try { Serializer.Populate(new JsonTextReader(new System.IO.StringReader(json)), target); }
			finally { s_Root = saved; }
		}

		// "@path" inside the view being read
		static Object Resolve(string reference, Type type)
		{
			string path = reference.Substring(1);
			Transform t = s_Root == null ? null : path.Length == 0 || path == "." ? s_Root : s_Root.Find(path);
			if (t == null) { Engine.LogError("View '" + (s_Root ? s_Root.name : "?") + "': no object at " + reference); return null; }
			if (type.IsInstanceOfType(t.m_GameObject)) return t.m_GameObject;
			Component c = t.m_GameObject.GetComponent(type);
			if (c == null) Engine.LogError("View '" + s_Root.name + "': no " + type.Name + " at " + reference);
			return c;
		}

		// Types by full name, or by short name when unique, across the loaded assemblies.
		internal static Type FindType(string name, Type baseType)
		{
			if (string.IsNullOrEmpty(name)) return null;
			string key = name + "|" + baseType.FullName;
			if (s_Types.TryGetValue(key, out Type found)) return found;
			found = Search(name, baseType);
			if (found == null)
			{
				try { AppDomain.CurrentDomain.Load("Assembly-CSharp"); } catch (Exception) { }
				found = Search(name, baseType);
			}
			if (found != null) s_Types[key] = found;
			return found;
		}

		static Type Search(string name, Type baseType)
		{
			var types = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a =>
			{
				try { return a.GetTypes(); }
				catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); }
			}).Where(baseType.IsAssignableFrom).ToList();
			Type exact = types.FirstOrDefault(x => x.FullName == name || x.FullName?.Replace('+', '.') == name);
			if (exact != null) return exact;
			var shorts = types.Where(x => x.Name == name).ToList();
			return shorts.Count == 1 ? shorts[0] : null;
		}

		// Unity's serialized fields ([SerializeField] private ones too) besides the public members.
		class SerializedFieldsResolver : DefaultContractResolver
		{
			protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
			{
				IList<JsonProperty> props = base.CreateProperties(type, memberSerialization);
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(Members))
						if (!f.IsPublic && Cloner.IsSerialized(f) && !props.Any(p => p.PropertyName == f.Name))
						{
							JsonProperty p = CreateProperty(f, memberSerialization);
							p.Writable = p.Readable = true;
							props.Add(p);
						}
				return props;
			}
		}

		// Engine-object fields: "@path" in the view, else a Resources path.
		class ObjectRefConverter : JsonConverter
		{
			public override bool CanConvert(Type t) { return typeof(Object).IsAssignableFrom(t); }
			public override bool CanWrite => false;
			public override void WriteJson(JsonWriter w, object v, JsonSerializer s) { throw new NotSupportedException(); }
			public override object ReadJson(JsonReader reader, Type type, object existing, JsonSerializer s)
			{
				JToken tok = JToken.Load(reader);
				if (tok.Type != JTokenType.String) return null;
				string v = (string)tok;
				if (v.StartsWith("@")) return Resolve(v, type);
				Object o = Resources.Load(v, type);
				if (o == null) Engine.LogError("View: no resource '" + v + "' of type " + type.Name);
				return o;
			}
		}

		// Vectors, colours, quaternions and rects as arrays [x,y,z] or objects {"x":..}.
		class ValueConverter : JsonConverter
		{
			static readonly Type[] Handled = { typeof(Vector2), typeof(Vector3), typeof(Vector4), typeof(Quaternion), typeof(Color), typeof(Color32), typeof(Rect) };
			public override bool CanConvert(Type t) { return Handled.Contains(t); }
			public override bool CanWrite => false;
			public override void WriteJson(JsonWriter w, object v, JsonSerializer s) { throw new NotSupportedException(); }
			public override object ReadJson(JsonReader reader, Type type, object existing, JsonSerializer s)
			{
				JToken tok = JToken.Load(reader);
				string[] names = type == typeof(Color) || type == typeof(Color32) ? new[] { "r", "g", "b", "a" }
					: type == typeof(Rect) ? new[] { "x", "y", "width", "height" } : new[] { "x", "y", "z", "w" };
				float[] v = tok is JArray a ? a.Select(x => (float)x).ToArray()
					: names.TakeWhile(n => tok[n] != null).Select(n => (float)tok[n]).ToArray();
				float At(int i, float def) => i < v.Length ? v[i] : def;
				if (type == typeof(Vector2)) return new Vector2(At(0, 0), At(1, 0));
				if (type == typeof(Vector3)) return new Vector3(At(0, 0), At(1, 0), At(2, 0));
				if (type == typeof(Vector4)) return new Vector4(At(0, 0), At(1, 0), At(2, 0), At(3, 0));
				if (type == typeof(Quaternion)) return v.Length == 4 ? new Quaternion(v[0], v[1], v[2], v[3]) : Quaternion.Euler(At(0, 0), At(1, 0), At(2, 0));
				if (type == typeof(Color)) return new Color(At(0, 0), At(1, 0), At(2, 0), At(3, 1));
				if (type == typeof(Color32)) return new Color32((byte)At(0, 0), (byte)At(1, 0), (byte)At(2, 0), (byte)At(3, 255));
				return new Rect(At(0, 0), At(1, 0), At(2, 0), At(3, 0));
			}
		}
	}
}
