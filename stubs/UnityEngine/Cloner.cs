// Stand-in for the engine's Instantiate: clones a hierarchy with Unity's serialization rules (public and
// [SerializeField] fields; lists, arrays and [Serializable] classes copied; references inside the clone remapped).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	static class Cloner
	{
		internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				// a plain asset (material, sprite...): a shallow copy
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, copy, new Dictionary<object, object>());
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject clone = CreateShell(source, map);
			foreach (var pair in map.ToArray())
				if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
			clone.name = source.name + "(Clone)";
			Transform t = clone.transform;
			if (parent != null) t.SetParent(parent, position.HasValue);
			if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
			else if (parent == null) { t.localPosition = source.transform.position; t.localRotation = source.transform.rotation; }
			if (clone.Live)
				foreach (Component comp in AllComponents(clone).ToArray())
					if (!comp.destroyed && comp.gameObject.Live) Engine.AwakeAndEnable(comp);
			return original is GameObject ? clone : (Object)map[original];
		}

		static IEnumerable<Component> AllComponents(GameObject go)
		{
			foreach (Component c in go.components.ToArray()) yield return c;
			foreach (Transform t in go.transform.children.ToArray())
				foreach (Component c in AllComponents(t.gameObject)) yield return c;
		}

		static GameObject CreateShell(GameObject source, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(source.name);
			go.SetActiveSilently(source.activeSelf);
			go.tag = source.tag; go.layer = source.layer; go.hideFlags = source.hideFlags;
			if (source.transform is RectTransform rt)
			{
				go.ReplaceTransform(new RectTransform());
				RectTransform nt = (RectTransform)go.transform;
				nt.anchorMin = rt.anchorMin; nt.anchorMax = rt.anchorMax; nt.pivot = rt.pivot; nt.sizeDelta = rt.sizeDelta; nt.offsetMin = rt.offsetMin; nt.offsetMax = rt.offsetMax;
			}
			go.transform.localPosition = source.transform.localPosition;
			go.transform.localRotation = source.transform.localRotation;
			go.transform.localScale = source.transform.localScale;
			map[source] = go;
			map[source.transform] = go.transform;
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
				nc.gameObject = go;
				if (c is Behaviour b) ((Behaviour)nc).SetEnabledSilently(b.enabled);
				go.components.Add(nc);
				map[c] = nc;
			}
			foreach (Transform child in source.transform.children)
			{
				GameObject cc = CreateShell(child.gameObject, map);
				cc.transform.AttachSilently(go.transform);
			}
			return go;
		}

		static bool Serialized(FieldInfo f) =>
			!f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
			&& !typeof(Delegate).IsAssignableFrom(f.FieldType);

		static IEnumerable<FieldInfo> Fields(Type type)
		{
			for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (Serialized(f)) yield return f;
		}

		static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in Fields(from.GetType()))
			{
				object v = f.GetValue(from);
				if (Copyable(f.FieldType, v)) f.SetValue(to, Translate(v, map));
			}
		}

		static bool Copyable(Type type, object value)
		{
			if (value == null) return !type.IsValueType;
			Type t = value.GetType();
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || value is Object) return true;
			if (t.IsArray) return true;
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return true;
			return t.IsDefined(typeof(SerializableAttribute), false);
		}

		static object Translate(object v, Dictionary<object, object> map)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string) return v;
			if (t.IsArray)
			{
				Array a = (Array)v;
				Array na = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(Translate(a.GetValue(i), map), i);
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList nl = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) nl.Add(Translate(e, map));
				return nl;
			}
			if (t.IsValueType && t.Namespace == "UnityEngine") return v;
			if (t.IsDefined(typeof(SerializableAttribute), false) && !t.IsValueType || (t.IsValueType && t.IsDefined(typeof(SerializableAttribute), false)))
			{
				object copy = t.IsValueType ? Activator.CreateInstance(t) : CreateLike(t);
				if (copy == null) return v;
				object boxed = copy;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					object fv = f.GetValue(v);
					if (f.IsInitOnly) continue;
					// A field that is not serialized keeps the original's value here, whereas
					// Unity copies only serialized data, so in its clone such a field keeps what
					// the constructor set.
					f.SetValue(boxed, Serialized(f) && Copyable(f.FieldType, fv) ? Translate(fv, map) : fv);
				}
				return boxed;
			}
			// A struct without [Serializable] is copied here with its values, whereas Unity does
			// not serialize it, so the clone's field holds the type's default.
			return v;
		}

		static object CreateLike(Type t)
		{
			try { return Activator.CreateInstance(t, true); }
			catch (MissingMethodException) { return null; }
		}
	}
}
