// Stand-in for UnityEngine (Unity engine, run headless): Object.Instantiate, a serialized-like deep copy of objects and trees.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly object Skip = new object();

		internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3 position, Quaternion rotation, bool placed)
		{
			if (original is null || !original) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.m_GameObject;
			if (src != null)
			{
				var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
				GameObject copy;
				Engine.Suspend();
				try
				{
					copy = CloneTree(src, false, map);
					copy.name = src.name + "(Clone)";
					if (parent != null) copy.m_Transform.SetParent(parent, worldSpace);
					if (placed)
					{
						copy.m_Transform.position = position;
						copy.m_Transform.rotation = rotation;
					}
				}
				finally { Engine.Resume(); }
				Engine.Refresh(copy);
				return (Object)map[original];
			}
			if (original is ScriptableObject so)
			{
				ScriptableObject copy = ScriptableObject.CreateRaw(so.GetType());
				var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance) { [so] = copy };
				CopyFields(so, copy, typeof(ScriptableObject), map);
				copy.name = so.name + "(Clone)";
				copy.Activate();
				return copy;
			}
			Object clone = (Object)MemberwiseCloneOf(original);
			clone.m_InstanceID = Object.NewId();
			clone.name = original.name + "(Clone)";
			return clone;
		}

		static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
		static object MemberwiseCloneOf(object o) { return s_MemberwiseClone.Invoke(o, null); }

		// Copies a tree (objects, components, then their fields with references inside the tree remapped); no life cycle here.
		internal static GameObject CloneTree(GameObject src, bool template, Dictionary<object, object> map)
		{
			var pairs = new List<KeyValuePair<Component, Component>>();
			GameObject copy = CreateCopies(src, template, map, pairs);
			foreach (var p in pairs) CopyFields(p.Key, p.Value, BaseOf(p.Key), map);
			return copy;
		}

		static Type BaseOf(Component c) { return c is Transform ? typeof(Transform) : c is MonoBehaviour ? typeof(MonoBehaviour) : c is Behaviour ? typeof(Behaviour) : typeof(Component); }

		static GameObject CreateCopies(GameObject src, bool template, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject go = new GameObject(src.name, template);
			go.m_ActiveSelf = src.m_ActiveSelf;
			go.tag = src.tag;
			go.layer = src.layer;
			go.hideFlags = src.hideFlags;
			Transform st = src.m_Transform;
			if (st.GetType() != typeof(Transform)) go.AddComponentRaw(st.GetType());
			Transform t = go.m_Transform;
			t.localPosition = st.localPosition;
			t.localRotation = st.localRotation;
			t.localScale = st.localScale;
			t.viewSize = st.viewSize;
			map[src] = go;
			map[st] = t;
			pairs.Add(new KeyValuePair<Component, Component>(st, t));
			foreach (Component c in src.m_Components)
			{
				if (c is Transform || c.m_Destroyed) continue;
				Component cc = go.AddComponentRaw(c.GetType());
				cc.hideFlags = c.hideFlags;
				if (c is Behaviour b) ((Behaviour)cc).m_Enabled = b.m_Enabled;
				map[c] = cc;
				pairs.Add(new KeyValuePair<Component, Component>(c, cc));
			}
			foreach (Transform child in st.m_Children)
			{
				if (child.m_Destroyed) continue;
				GameObject cg = CreateCopies(child.m_GameObject, template, map, pairs);
				Engine.RemoveRoot(cg);
				cg.m_Transform.m_Parent = t;
				t.m_Children.Add(cg.m_Transform);
			}
			return go;
		}

		// Fields declared below stopAt: serialized ones (public or [SerializeField]) deep-copied, the others shallow
		// (a collection or other object that the new instance made for itself in its constructor is kept).
		internal static void CopyFields(object src, object dst, Type stopAt, Dictionary<object, object> map)
		{
			for (Type t = src.GetType(); t != null && t != stopAt && t != typeof(Object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (f.IsInitOnly || f.IsLiteral || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					object v = f.GetValue(src);
					object own = f.GetValue(dst);
					object nv = IsSerialized(f) ? DeepCopy(v, map, 0) : Plain(v, map);
					// A value left uncopied, such as a list in a non-serialized field or a
					// serialized dictionary, is shared with the original when the new instance
					// made none of its own, whereas Unity leaves the field as the new instance
					// constructed it.
					if (nv == Skip && own == null) nv = v;
					if (nv != Skip) f.SetValue(dst, nv);
				}
		}

		internal static bool IsSerialized(FieldInfo f)
		{
			return (f.IsPublic && !f.IsNotSerialized) || f.GetCustomAttributes(false).Any(a => a.GetType().Name == "SerializeField");
		}

		/// <summary>
		/// Non-serialized fields that hold strings, values or Object references are copied too,
		/// whereas Unity's Instantiate copies serialized data only.
		/// </summary>
		static object Plain(object v, Dictionary<object, object> map)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out object c) ? c : o;
			if (v is string || v.GetType().IsValueType) return v;
			return Skip;
		}

		static object DeepCopy(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out object c) ? c : o;
			Type type = v.GetType();
			if (v is string || type.IsValueType) return v;
			if (v is Delegate || depth > 10) return Skip;
			if (v is Array a)
			{
				Array na = Array.CreateInstance(type.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
				{
					object e = DeepCopy(a.GetValue(i), map, depth + 1);
					na.SetValue(e == Skip ? a.GetValue(i) : e, i);
				}
				return na;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList nl = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)v)
				{
					object e = DeepCopy(item, map, depth + 1);
					nl.Add(e == Skip ? item : e);
				}
				return nl;
			}
			if (!type.IsSerializable || (type.Namespace ?? "").StartsWith("System")) return Skip;
			// A plain object met twice in one call becomes one shared copy, whereas Unity
			// serializes such objects by value, so each field would get its own copy.
			if (map.TryGetValue(v, out object done)) return done;
			object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(type, true)
				: RuntimeHelpers.GetUninitializedObject(type);
			map[v] = copy;
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (f.IsLiteral || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					object fv = f.GetValue(v);
					object own = f.GetValue(copy);
					object nv = IsSerialized(f) ? DeepCopy(fv, map, depth + 1) : Plain(fv, map);
					if (nv == Skip && own == null) nv = fv;
					if (nv != Skip) f.SetValue(copy, nv);
				}
			return copy;
		}
	}
}
