// Stand-in for the Unity engine's Object.Instantiate: a deep copy of a GameObject hierarchy and
// its components. As Unity copies what it serializes, a game component's copy gets the values of
// its serialized fields (public non-static non-readonly or [SerializeField], not [NonSerialized]);
// an engine or other stand-in component's copy gets all its fields but readonly ones and
// events/delegates (the engine's own lifecycle state is never copied).
// References to objects inside the copied hierarchy point to their copies; arrays, lists and
// [Serializable] classes are copied, other references are shared.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
		{
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null || source.IsDestroyed)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}

			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject root = CloneObjects(source, map);
			root.name = source.name + "(Clone)";
			foreach (var pair in map.ToList())
			{
				if (pair.Key is Component from && !(from is Transform))
				{
					CopyFields(from, pair.Value, map);
				}
			}

			// A new root, where the original is in the world unless a place is given.
			root.transform.localPosition = position ?? source.transform.position;
			root.transform.localRotation = rotation ?? source.transform.rotation;
			if (root.activeInHierarchy)
			{
				Engine.ActivateHierarchy(root);
			}
			return original is GameObject ? root : (Object)map[original];
		}

		// New GameObjects and blank components for the hierarchy, mapped from the originals.
		private static GameObject CloneObjects(GameObject source, Dictionary<object, object> map)
		{
			var go = new GameObject(source.name);
			go.SetActiveSilently(source.activeSelf);
			go.tag = source.tag;
			map[source] = go;
			Transform st = source.transform;
			Transform t = go.transform;
			map[st] = t;
			t.localPosition = st.localPosition;
			t.localRotation = st.localRotation;
			t.localScale = st.localScale;
			foreach (Component c in source.Components.Skip(1))
			{
				if (c.IsDestroyed)
				{
					continue;
				}
				Component copy = go.AddComponentRaw(c.GetType());
				if (c is Behaviour b)
				{
					((Behaviour)copy).SetEnabledSilently(b.enabled);
				}
				map[c] = copy;
			}
			foreach (Transform child in st.Children.ToList())
			{
				if (child.IsDestroyed)
				{
					continue;
				}
				GameObject childCopy = CloneObjects(child.gameObject, map);
				childCopy.transform.SetParentSilently(t);
				childCopy.transform.localPosition = child.localPosition;
				childCopy.transform.localRotation = child.localRotation;
				childCopy.transform.localScale = child.localScale;
			}
			return go;
		}

		// Types declared in the stand-in assembly (engine, tk2d, ...), as opposed to the game's.
		internal static bool IsStandIn(Type type) => type.Assembly == typeof(Cloner).Assembly;

		internal static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
			{
				return false;
			}
			return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
		}

		// The instance fields of the type and its bases, down to (not into) the engine's own bases
		// (Object, Component, Behaviour, MonoBehaviour), whose state is the engine's.
		internal static IEnumerable<FieldInfo> InstanceFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					yield return f;
				}
			}
		}

		private static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			bool allFields = IsStandIn(from.GetType());
			foreach (FieldInfo f in InstanceFields(from.GetType()))
			{
				if (f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType))
				{
					continue;
				}
				if (allFields || IsSerialized(f))
				{
					f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
				}
			}
		}

		private static object CopyValue(object value, Dictionary<object, object> map, int depth)
		{
			if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum || value is Delegate)
			{
				return value;
			}
			if (value is Object)
			{
				return map.TryGetValue(value, out object mapped) ? mapped : value;
			}
			if (depth > 8)
			{
				return value;
			}
			Type type = value.GetType();
			if (value is Array array)
			{
				var copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
				}
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value)
				{
					list.Add(CopyValue(item, map, depth + 1));
				}
				return list;
			}
			if (type.IsValueType)
			{
				return value;
			}
			if (type.IsDefined(typeof(SerializableAttribute), false) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				object copy = Activator.CreateInstance(type, true);
				foreach (FieldInfo f in InstanceFields(type))
				{
					if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && !typeof(Delegate).IsAssignableFrom(f.FieldType))
					{
						f.SetValue(copy, CopyValue(f.GetValue(value), map, depth + 1));
					}
				}
				return copy;
			}
			return value;
		}
	}
}
