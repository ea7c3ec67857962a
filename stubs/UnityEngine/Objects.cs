// Stand-in for the Unity engine's scene objects: Object, GameObject, Component, Behaviour,
// MonoBehaviour and Transform. A real hierarchy (parent, children, local and world position,
// active state) whose lifecycle messages (Awake, OnEnable, Start, OnDisable, OnDestroy, ...) are
// found by reflection and called by the Engine frame loop in Unity's order.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		private static int _nextId;
		private string _name;
		private readonly int _instanceId = ++_nextId;

		// Set once the object is really gone (end of frame after Destroy, or DestroyImmediate);
		// from then on it compares equal to null, as in Unity.
		internal bool IsDestroyed;
		// Set while its OnDisable/OnDestroy run, against destroying it twice.
		internal bool Destroying;

		public virtual string name
		{
			get { return _name ?? ""; }
			set { _name = value; }
		}

		public override string ToString() => name + " (" + GetType().FullName + ")";

		// As in Unity, a destroyed object equals null (and another destroyed object); the engine's
		// own lists therefore compare by reference.
		public override bool Equals(object other) => other is Object o ? this == o : other == null && IsDestroyed;
		public override int GetHashCode() => _instanceId;

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = a is null || a.IsDestroyed;
			bool bNull = b is null || b.IsDestroyed;
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) => !(a == b);

		public static implicit operator bool(Object o) => !(o is null) && !o.IsDestroyed;

		/// <summary>A copy of the object's GameObject hierarchy (Cloner), awake when active.</summary>
		public static Object Instantiate(Object original) => Cloner.Instantiate(original, null, null);
		public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Instantiate(original, position, rotation);

		/// <summary>Marks the object; it goes at the end of the frame.</summary>
		public static void Destroy(Object obj) => Engine.MarkForDestroy(obj);
		public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);

		/// <summary>Keeps the object's root across SceneManager scene loads.</summary>
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null)
			{
				go.transform.root.gameObject.DontDestroy = true;
			}
		}

		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

		/// <summary>The first component of the type on an active GameObject, in creation order.</summary>
		public static Object FindObjectOfType(Type type) => Engine.LiveComponents.FirstOrDefault(c => type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy);
	}

	public enum SendMessageOptions
	{
		DontRequireReceiver = 1,
	}

	public enum Space
	{
		Self = 1,
	}

	public sealed class GameObject : Object
	{
		private bool _activeSelf = true;
		internal readonly List<Component> Components = new List<Component>();
		internal bool DontDestroy;

		public GameObject(string name)
		{
			this.name = name;
			Engine.Register(this);
			AddComponentRaw(typeof(Transform));
		}

		public Transform transform => (Transform)Components[0];
		public GameObject gameObject => this;
		public string tag { get; set; } = "Untagged";
		public bool activeSelf => _activeSelf;

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					if (!t.gameObject._activeSelf)
					{
						return false;
					}
				}
				return true;
			}
		}

		/// <summary>Activates or deactivates; objects that become active in the hierarchy get a pending
		/// Awake and then OnEnable, objects that become inactive get OnDisable and lose their coroutines.</summary>
		public void SetActive(bool value)
		{
			if (_activeSelf == value)
			{
				return;
			}
			bool was = activeInHierarchy;
			_activeSelf = value;
			bool now = activeInHierarchy;
			if (was == now)
			{
				return;
			}
			if (now)
			{
				Engine.ActivateHierarchy(this);
			}
			else
			{
				Engine.DeactivateHierarchy(this);
			}
		}

		// Used by Instantiate while it builds a copy: no messages yet.
		internal void SetActiveSilently(bool value)
		{
			_activeSelf = value;
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		/// <summary>Adds the component (after the components its [RequireComponent] names, when
		/// missing); on an active object their Awake and OnEnable run at once, Start before their
		/// first Update.</summary>
		public Component AddComponent(Type type)
		{
			var added = new List<Component>();
			Component c = AddComponentInternal(type, added);
			if (activeInHierarchy)
			{
				foreach (Component a in added)
				{
					Engine.AwakeAndEnable(a);
				}
			}
			return c;
		}

		// Adds the component and the ones it requires, no messages; every new one goes into added.
		internal Component AddComponentInternal(Type type, List<Component> added)
		{
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (GetComponent(rc.m_Type0) == null)
				{
					AddComponentInternal(rc.m_Type0, added);
				}
			}
			Component c = AddComponentRaw(type);
			added.Add(c);
			return c;
		}

		// Just the component (Instantiate copies a component list that already holds what is required).
		internal Component AddComponentRaw(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.Attach(this);
			Components.Add(c);
			Engine.Register(c);
			return c;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

		public Component GetComponent(Type type) => Components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.IsDestroyed);

		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var result = new List<T>();
			foreach (GameObject go in transform.SelfAndDescendants())
			{
				if (includeInactive || go.activeInHierarchy)
				{
					result.AddRange(go.Components.Where(c => c is T && !c.IsDestroyed).Cast<T>());
				}
			}
			return result.ToArray();
		}

		public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();

		/// <summary>Calls the method on the MonoBehaviours of this object and every ancestor that have it.</summary>
		public void SendMessageUpwards(string methodName, SendMessageOptions options)
		{
			var chain = new List<GameObject>();
			for (Transform t = transform; t != null; t = t.parent)
			{
				chain.Add(t.gameObject);
			}
			Engine.SendMessageTo(chain, methodName);
		}

		/// <summary>An active GameObject by name.</summary>
		public static GameObject Find(string name) => Engine.LiveObjects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

		public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.LiveObjects.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
	}

	public class Component : Object
	{
		private GameObject _gameObject;

		// Lifecycle state kept by the Engine.
		internal bool Awoken;
		internal bool Started;
		internal bool EnableCalled;

		internal void Attach(GameObject go)
		{
			_gameObject = go;
		}

		public GameObject gameObject => _gameObject;
		public Transform transform => _gameObject?.transform;

		public override string name
		{
			get { return _gameObject != null ? _gameObject.name : base.name; }
			set
			{
				if (_gameObject != null)
				{
					_gameObject.name = value;
				}
				else
				{
					base.name = value;
				}
			}
		}

		public T GetComponent<T>() => _gameObject.GetComponent<T>();
		public T[] GetComponentsInChildren<T>() => _gameObject.GetComponentsInChildren<T>();
		public void SendMessageUpwards(string methodName, SendMessageOptions options) => _gameObject.SendMessageUpwards(methodName, options);
	}

	public class Behaviour : Component
	{
		private bool _enabled = true;

		/// <summary>Turning it off calls OnDisable, on again OnEnable (when the object is active).</summary>
		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value)
				{
					return;
				}
				_enabled = value;
				Engine.EnabledChanged(this);
			}
		}

		// Used by Instantiate while it builds a copy: no messages yet.
		internal void SetEnabledSilently(bool value)
		{
			_enabled = value;
		}

		public bool isActiveAndEnabled => _enabled && gameObject != null && gameObject.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour
	{
		/// <summary>Runs the routine at once up to its first yield, then each frame as its waits allow.</summary>
		public Coroutine StartCoroutine(System.Collections.IEnumerator routine) => Engine.StartCoroutine(this, routine);

		public void StopCoroutine(Coroutine routine) => Engine.StopCoroutine(this, routine);
	}

	public class Transform : Component
	{
		private Transform _parent;
		internal readonly List<Transform> Children = new List<Transform>();

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent
		{
			get { return _parent; }
			set { SetParent(value, true); }
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t._parent != null)
				{
					t = t._parent;
				}
				return t;
			}
		}

		/// <summary>Moves under p (null: a root); worldPositionStays keeps the world position, rotation and scale.</summary>
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (ReferenceEquals(p, _parent))
			{
				return;
			}
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			bool was = gameObject.activeInHierarchy;
			SetParentSilently(p);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = _parent != null ? _parent.lossyScale : Vector3.one;
				localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			bool now = gameObject.activeInHierarchy;
			if (was && !now)
			{
				Engine.DeactivateHierarchy(gameObject);
			}
			else if (!was && now)
			{
				Engine.ActivateHierarchy(gameObject);
			}
		}

		// Used by Instantiate and the placeholders while they build objects: no messages yet.
		internal void SetParentSilently(Transform p)
		{
			_parent?.Children.RemoveAll(c => ReferenceEquals(c, this));
			_parent = p;
			p?.Children.Add(this);
		}

		private static float Div(float a, float b) => b == 0f ? 0f : a / b;

		public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);

		public Vector3 position
		{
			get { return _parent == null ? localPosition : _parent.TransformPoint(localPosition); }
			set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
			set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}

		public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 local = Quaternion.Inverse(rotation) * (p - position);
			Vector3 s = lossyScale;
			return new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z));
		}

		/// <summary>Moves along the object's own axes.</summary>
		public void Translate(Vector3 translation)
		{
			position += rotation * translation;
		}

		/// <summary>Turns about the object's own axes by the Euler angles in degrees.</summary>
		public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
		{
			localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
		}

		/// <summary>Turns about the axis, given in the object's own space, by angle degrees.</summary>
		public void Rotate(Vector3 axis, float angle)
		{
			localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
		}

		/// <summary>A child by name, or a path "a/b" of names below this transform (inactive ones too).</summary>
		public Transform Find(string n)
		{
			Transform current = this;
			foreach (string part in n.Split('/'))
			{
				current = current.Children.FirstOrDefault(c => c.name == part && !c.IsDestroyed);
				if (current == null)
				{
					return null;
				}
			}
			return current;
		}

		// This object and every descendant, depth first.
		internal IEnumerable<GameObject> SelfAndDescendants()
		{
			yield return gameObject;
			foreach (Transform c in Children.ToList())
			{
				foreach (GameObject g in c.SelfAndDescendants())
				{
					yield return g;
				}
			}
		}

		// Used by Engine when an object is destroyed.
		internal void DetachFromParent()
		{
			SetParentSilently(null);
		}
	}
}
