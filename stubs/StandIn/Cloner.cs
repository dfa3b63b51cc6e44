// Stand-in only: Instantiate's copy of a hierarchy. Copies what Unity serializes (public and
// [SerializeField] fields; lists, arrays and [Serializable] classes deeply) and points references
// into the original hierarchy at their clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
	static class Cloner
	{
		static readonly Type[] s_EngineBases = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform) };

		internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
		{
			if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original is Component oc ? oc.gameObject : original as GameObject;
			if (source == null) return original;
			var map = new Dictionary<Object, Object>();
			GameObject copy = CopyTree(source, map);
			foreach (var pair in map.ToArray())
				if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
			copy.name = source.name + "(Clone)";
			if (parent != null) copy.transform.SetParent(parent, false);
			if (position.HasValue) copy.transform.position = position.Value;
			if (rotation.HasValue) copy.transform.rotation = rotation.Value;
			Engine.WakeHierarchy(copy);
			return original is Component ? map[original] : copy;
		}

		static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(source.name, true) { tag = source.tag, layer = source.layer };
			copy.m_ActiveSelf = source.activeSelf;
			map[source] = copy;
			foreach (Component c in source.m_Components)
			{
				if (c is Transform t)
				{
					if (t is RectTransform) copy.ReplaceTransform(new RectTransform());
					copy.transform.CopyPose(t);
					map[t] = copy.transform;
					continue;
				}
				var nc = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.Attach(nc);
				if (c is Behaviour b) ((Behaviour)nc).SetEnabledQuietly(b.enabled);
				map[c] = nc;
			}
			foreach (Transform child in source.transform.m_Children)
			{
				GameObject cc = CopyTree(child.gameObject, map);
				cc.transform.SetParentQuietly(copy.transform);
			}
			return copy;
		}

		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			if (from is Transform) return;
			bool engineType = from.GetType().Assembly == typeof(Engine).Assembly;
			foreach (FieldInfo f in OwnFields(from.GetType()))
				if (Serialized(f, engineType)) f.SetValue(to, CloneValue(f.GetValue(from), map));
		}

		/// <summary>The instance fields a type declares below the engine's base classes (or below object).</summary>
		static IEnumerable<FieldInfo> OwnFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(object) && !s_EngineBases.Contains(t); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					yield return f;
		}

		static bool Serialized(FieldInfo f, bool engineType)
		{
			if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
			if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
			return engineType || Serializable(f.FieldType);
		}

		static bool Serializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			return t.IsClass && !t.IsAbstract && t.GetCustomAttribute<SerializableAttribute>() != null && !(t.Namespace ?? "").StartsWith("System");
		}

		/// <summary>As Unity's serializer: a serialized event, list, array or [Serializable] class is never null.</summary>
		internal static void FillSerializedDefaults(Component c)
		{
			if (c.GetType().Assembly == typeof(Engine).Assembly) return;
			foreach (FieldInfo f in OwnFields(c.GetType()))
			{
				if (f.GetValue(c) != null || !Serialized(f, false) || typeof(Object).IsAssignableFrom(f.FieldType)) continue;
				if (f.FieldType == typeof(string)) f.SetValue(c, "");
				else if (f.FieldType.IsArray) f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
				else if (!f.FieldType.IsValueType) f.SetValue(c, Activator.CreateInstance(f.FieldType, true));
			}
		}

		internal static object CloneValue(object value, Dictionary<Object, Object> map)
		{
			switch (value)
			{
				case null: return null;
				case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
				case string _: return value;
				case Array a:
					Array na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; ++i) na.SetValue(CloneValue(a.GetValue(i), map), i);
					return na;
				case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
					var nl = (IList)Activator.CreateInstance(value.GetType());
					foreach (object item in list) nl.Add(CloneValue(item, map));
					return nl;
			}
			Type type = value.GetType();
			if (type.IsValueType || !Serializable(type)) return value;
			object copy = Activator.CreateInstance(type, true);
			foreach (FieldInfo f in OwnFields(type))
				if (!f.IsInitOnly && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType))
					f.SetValue(copy, CloneValue(f.GetValue(value), map));
			return copy;
		}
	}
}
