// Stand-in for what Unity fills from prefabs and scenes: blank placeholders for a game
// component's serialized fields (prefabs and scenes are not written here).
//
// THE RULE (one rule for every class). Right before a game component's Awake (which, as in Unity,
// runs when the component is added to an active object, or else when its object is first
// activated, so code that fills fields of an inactive object first keeps its values), every field
// that Unity would serialize (public non-static non-readonly, or [SerializeField]; not
// [NonSerialized]), declared in the component's class or its game base classes, that is still
// null gets:
//   - a Component type that the component's [RequireComponent] brings onto its own object: that
//     component of its own object (as a prefab wires it, e.g. TextMeshController.TextMesh);
//   - GameObject: a new active child GameObject named like the field;
//   - Transform: that child's Transform;
//   - any other non-abstract Component type (engine, tk2d and other stand-ins, and the game's own
//     view components): that child carrying a component of the field's type;
//   - an array of those types: PLACEHOLDER_ARRAY_LENGTH (3) such children, named "field[i]"; 3 is
//     the smallest length that the code's fixed indexes need (taskCells[2], Checked[2], _columns[2],
//     ...); FieldParticlesController's arrays, indexed up to Conch[5], are made by the "game"
//     scene (FieldScene) with their own lengths before the component wakes, so they never get
//     placeholders;
//   - string: "", an array of any other element type: an empty array, List<T>: an empty list,
//     AnimationCurve: an empty curve (as Unity deserializes them).
// Not filled with objects:
//   - fields whose type is one of the game's controllers that the program itself creates and hands
//     over (AppController and what it holds, the "game" scene's FieldController and the level
//     screen components that the scene gives it): the type names in HandedOver. They stay null
//     until the program sets them, as Unity's own scene objects would not carry them either;
//   - arrays that the component builds itself from its own settings (MadeByItself, "Class.field"):
//     they get an empty array, as a prefab saved before they were built has.
// A placeholder child carrying a component that the game finds by tag gets the tag its prefab
// carries (PrefabTags: LangManager finds GUILocalizedText by "localizedText", GUILocalizedImage by
// "localizedImage").
// Only game components are filled (stand-in components need no prefab). Against recursion a type
// is not filled inside a placeholder of the same type, and placeholders go at most MAX_DEPTH
// levels deep.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Placeholders
	{
		public const int PLACEHOLDER_ARRAY_LENGTH = 3;
		private const int MAX_DEPTH = 3;

		private static readonly HashSet<string> HandedOver = new HashSet<string>
		{
			"AppController", "WindowsController", "PaymentController", "SocialWorker", "SocketWorker",
			"FieldController", "TaskController", "BonusesController", "FieldParticlesController",
			"FieldTutorialsContoller",
		};

		// TextMeshController.EffectsCopies: the shadow/outline copies that RefreshEffect clones.
		private static readonly HashSet<string> MadeByItself = new HashSet<string>
		{
			"TextMeshController.EffectsCopies",
		};

		private static readonly Dictionary<string, string> PrefabTags = new Dictionary<string, string>
		{
			{ "GUILocalizedText", "localizedText" },
			{ "GUILocalizedImage", "localizedImage" },
		};

		// Placeholder components and the types of the placeholders above them.
		private static readonly Dictionary<Component, HashSet<Type>> _ancestry = new Dictionary<Component, HashSet<Type>>(ReferenceEqualityComparer.Instance);

		internal static void Fill(Component c)
		{
			Type type = c.GetType();
			if (Cloner.IsStandIn(type) || c is Transform)
			{
				return;
			}
			_ancestry.TryGetValue(c, out HashSet<Type> above);
			_ancestry.Remove(c);
			above = above ?? new HashSet<Type>();
			var required = new List<Type>();
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				required.Add(rc.m_Type0);
			}
			foreach (FieldInfo f in Cloner.InstanceFields(type))
			{
				if (Cloner.IsStandIn(f.DeclaringType) || !Cloner.IsSerialized(f) || f.GetValue(c) != null)
				{
					continue;
				}
				object value;
				if (required.Contains(f.FieldType) && c.gameObject.GetComponent(f.FieldType) != null)
				{
					value = c.gameObject.GetComponent(f.FieldType);
				}
				else if (f.FieldType.IsArray && MadeByItself.Contains(f.DeclaringType.Name + "." + f.Name))
				{
					value = Array.CreateInstance(f.FieldType.GetElementType(), 0);
				}
				else
				{
					value = Blank(c, f.Name, f.FieldType, above);
				}
				if (value != null)
				{
					f.SetValue(c, value);
				}
			}
		}

		private static bool IsObjectType(Type t) => t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t);

		private static object Blank(Component owner, string name, Type t, HashSet<Type> above)
		{
			if (t == typeof(string))
			{
				return "";
			}
			if (t == typeof(AnimationCurve))
			{
				return new AnimationCurve();
			}
			if (t.IsArray)
			{
				Type e = t.GetElementType();
				if (!IsObjectType(e))
				{
					return Array.CreateInstance(e, 0);
				}
				if (!Fillable(owner, e, above))
				{
					return null;
				}
				Array array = Array.CreateInstance(e, PLACEHOLDER_ARRAY_LENGTH);
				for (int i = 0; i < array.Length; i++)
				{
					array.SetValue(Make(owner, name + "[" + i + "]", e, above), i);
				}
				return array;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				return Activator.CreateInstance(t);
			}
			if (IsObjectType(t) && Fillable(owner, t, above))
			{
				return Make(owner, name, t, above);
			}
			return null;
		}

		private static bool Fillable(Component owner, Type t, HashSet<Type> above)
		{
			if (t.IsAbstract || t.IsInterface || t.ContainsGenericParameters)
			{
				return false;
			}
			if (!Cloner.IsStandIn(t) && HandedOver.Contains(t.Name))
			{
				return false;
			}
			if (above.Count >= MAX_DEPTH || above.Contains(t) || t == owner.GetType())
			{
				return false;
			}
			return true;
		}

		private static object Make(Component owner, string name, Type t, HashSet<Type> above)
		{
			var go = new GameObject(name);
			go.transform.SetParentSilently(owner.transform);
			if (t == typeof(GameObject))
			{
				return go;
			}
			if (t == typeof(Transform))
			{
				return go.transform;
			}
			var added = new List<Component>();
			Component c = go.AddComponentInternal(t, added);
			if (PrefabTags.TryGetValue(t.Name, out string tag))
			{
				go.tag = tag;
			}
			var chain = new HashSet<Type>(above) { owner.GetType() };
			foreach (Component a in added)
			{
				_ancestry[a] = chain;
			}
			if (go.activeInHierarchy)
			{
				foreach (Component a in added)
				{
					Engine.AwakeAndEnable(a);
				}
			}
			return c;
		}
	}
}
