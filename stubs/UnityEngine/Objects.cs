// Stand-in for the Unity engine's scene objects: Object, GameObject, Component, Behaviour,
// MonoBehaviour and Transform. A real hierarchy (parent, children, local and world position,
// active state) whose lifecycle messages (Awake, OnEnable, Start, OnDisable, OnDestroy, ...) are
// found by reflection and called by the Engine frame loop in Unity's order.
using System;
using System.Collections;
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

		public int GetInstanceID() => _instanceId;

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

		public static Object Instantiate(Object original) => Cloner.Instantiate(original, null, false, null, null);
		public static Object Instantiate(Object original, Transform parent) => Cloner.Instantiate(original, parent, false, null, null);
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Instantiate(original, parent, instantiateInWorldSpace, null, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Instantiate(original, null, true, position, rotation);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Instantiate(original, parent, true, position, rotation);
		public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, false, null, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, false, null, null);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Instantiate(original, parent, worldPositionStays, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Instantiate(original, null, true, position, rotation);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, true, position, rotation);

		/// <summary>Marks the object; it goes at the end of the frame (or after t seconds of game time).</summary>
		public static void Destroy(Object obj) => Engine.MarkForDestroy(obj, 0f);
		public static void Destroy(Object obj, float t) => Engine.MarkForDestroy(obj, t);
		public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => Engine.DestroyNow(obj);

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

		/// <summary>The first component (or GameObject) of the type on an active GameObject.</summary>
		public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();

		public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();

		public static Object[] FindObjectsOfType(Type type)
		{
			if (typeof(GameObject).IsAssignableFrom(type))
			{
				return Engine.LiveObjects.Where(g => g.activeInHierarchy).ToArray();
			}
			return Engine.LiveComponents.Where(c => type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy).ToArray();
		}
	}

	public enum SendMessageOptions
	{
		RequireReceiver,
		DontRequireReceiver,
	}

	public enum Space
	{
		World,
		Self,
	}

	public enum PrimitiveType
	{
		Sphere,
		Capsule,
		Cylinder,
		Cube,
		Plane,
		Quad,
	}

	public sealed class GameObject : Object
	{
		private bool _activeSelf = true;
		internal readonly List<Component> Components = new List<Component>();
		internal bool DontDestroy;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			Engine.Register(this);
			AddComponentRaw(typeof(Transform));
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components)
			{
				AddComponent(t);
			}
		}

		public Transform transform => (Transform)Components[0];
		public GameObject gameObject => this;
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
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

		public bool CompareTag(string tag) => this.tag == tag;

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
			if (type == typeof(Transform) && Components.Count > 0)
			{
				return transform;
			}
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type required in new[] { rc.m_Type0, rc.m_Type1 })
				{
					if (required != null && GetComponent(required) == null)
					{
						// A required base type (Renderer) gets the concrete one Unity would add.
						AddComponentInternal(required == typeof(Renderer) || required.IsAbstract ? typeof(MeshRenderer) : required, added);
					}
				}
			}
			Component c = AddComponentRaw(type);
			added?.Add(c);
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

		public Component GetComponent(Type type)
		{
			foreach (Component c in Components)
			{
				if (type.IsInstanceOfType(c) && !c.IsDestroyed)
				{
					return c;
				}
			}
			return null;
		}

		public Component GetComponent(string type) => Components.FirstOrDefault(c => c.GetType().Name == type && !c.IsDestroyed);

		public T[] GetComponents<T>() => Components.Where(c => c is T && !c.IsDestroyed).Cast<T>().ToArray();

		public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();
		public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		public Component GetComponentInChildren(Type type) => GetComponentsInChildren(type, false).FirstOrDefault();

		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			var result = new List<Component>();
			foreach (GameObject go in transform.SelfAndDescendants())
			{
				if (includeInactive || go.activeInHierarchy)
				{
					result.AddRange(go.Components.Where(c => type.IsInstanceOfType(c) && !c.IsDestroyed));
				}
			}
			return result.ToArray();
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				Component c = t.gameObject.GetComponent(typeof(T));
				if (c != null)
				{
					return (T)(object)c;
				}
			}
			return default(T);
		}

		public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

		/// <summary>Calls the method on every MonoBehaviour of this object that has it.</summary>
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Engine.SendMessageTo(new[] { this }, methodName, value) && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver on " + name);
			}
		}

		public void SendMessageUpwards(string methodName) => SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver);
		public void SendMessageUpwards(string methodName, SendMessageOptions options) => SendMessageUpwards(methodName, null, options);

		/// <summary>Calls the method on this object and every ancestor.</summary>
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			var chain = new List<GameObject>();
			for (Transform t = transform; t != null; t = t.parent)
			{
				chain.Add(t.gameObject);
			}
			if (!Engine.SendMessageTo(chain, methodName, value) && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessageUpwards " + methodName + " has no receiver on " + name);
			}
		}

		public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
		public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);

		/// <summary>Calls the method on this object and all of its active descendants.</summary>
		public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
		{
			var all = transform.SelfAndDescendants().Where(g => g.activeInHierarchy).ToList();
			if (!Engine.SendMessageTo(all, methodName, value) && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver on " + name);
			}
		}

		/// <summary>An active GameObject by name, or by path "a/b" from a root.</summary>
		public static GameObject Find(string name)
		{
			if (name.Contains('/'))
			{
				string path = name.TrimStart('/');
				int slash = path.IndexOf('/');
				string rootName = slash < 0 ? path : path.Substring(0, slash);
				foreach (GameObject root in Engine.LiveObjects.Where(g => g.transform.parent == null && g.name == rootName && g.activeInHierarchy))
				{
					if (slash < 0)
					{
						return root;
					}
					Transform found = root.transform.Find(path.Substring(slash + 1));
					if (found != null && found.gameObject.activeInHierarchy)
					{
						return found.gameObject;
					}
				}
				return null;
			}
			return Engine.LiveObjects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}

		public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.LiveObjects.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
		public static GameObject FindWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
		public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
	}

	public class Component : Object
	{
		private GameObject _gameObject;

		// Lifecycle state kept by the Engine.
		internal bool Awoken;
		internal bool Started;
		internal bool EnableCalled;
		internal int PlaceholderDepth;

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

		public string tag
		{
			get { return _gameObject.tag; }
			set { _gameObject.tag = value; }
		}

		public bool CompareTag(string tag) => _gameObject.CompareTag(tag);

		public T GetComponent<T>() => _gameObject.GetComponent<T>();
		public Component GetComponent(Type type) => _gameObject.GetComponent(type);
		public Component GetComponent(string type) => _gameObject.GetComponent(type);
		public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
		public T GetComponentInChildren<T>() => _gameObject.GetComponentInChildren<T>();
		public T GetComponentInChildren<T>(bool includeInactive) => _gameObject.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>() => _gameObject.GetComponentsInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive) => _gameObject.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();

		public void SendMessage(string methodName) => _gameObject.SendMessage(methodName);
		public void SendMessage(string methodName, object value) => _gameObject.SendMessage(methodName, value);
		public void SendMessage(string methodName, object value, SendMessageOptions options) => _gameObject.SendMessage(methodName, value, options);
		public void SendMessageUpwards(string methodName) => _gameObject.SendMessageUpwards(methodName);
		public void SendMessageUpwards(string methodName, SendMessageOptions options) => _gameObject.SendMessageUpwards(methodName, options);
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) => _gameObject.SendMessageUpwards(methodName, value, options);
		public void BroadcastMessage(string methodName) => _gameObject.BroadcastMessage(methodName);
		public void BroadcastMessage(string methodName, object value, SendMessageOptions options) => _gameObject.BroadcastMessage(methodName, value, options);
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
		public static void print(object message) => Debug.Log(message);

		public bool useGUILayout { get; set; } = true;

		/// <summary>Runs the routine at once up to its first yield, then each frame as its waits allow.</summary>
		public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, null);

		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

		public Coroutine StartCoroutine(string methodName, object value)
		{
			var routine = (IEnumerator)Engine.CallMethod(this, methodName, value, true);
			return Engine.StartCoroutine(this, routine, methodName);
		}

		public void StopCoroutine(Coroutine routine) => Engine.StopCoroutine(this, routine);
		public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutine(this, routine);
		public void StopCoroutine(string methodName) => Engine.StopCoroutine(this, methodName);
		public void StopAllCoroutines() => Engine.StopAllCoroutines(this);

		/// <summary>Calls the named method after time seconds of game time.</summary>
		public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time, -1f);
		public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.AddInvoke(this, methodName, time, repeatRate);
		public void CancelInvoke() => Engine.CancelInvoke(this, null);
		public void CancelInvoke(string methodName) => Engine.CancelInvoke(this, methodName);
		public bool IsInvoking() => Engine.IsInvoking(this, null);
		public bool IsInvoking(string methodName) => Engine.IsInvoking(this, methodName);
	}

	public class Transform : Component, IEnumerable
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

		public int childCount => Children.Count;
		public Transform GetChild(int index) => Children[index];

		public void SetParent(Transform p) => SetParent(p, true);

		/// <summary>Moves under p (null: a root); worldPositionStays keeps the world position, rotation and scale.</summary>
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == _parent)
			{
				return;
			}
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			bool was = gameObject.activeInHierarchy;
			_parent?.Children.RemoveAll(c => ReferenceEquals(c, this));
			_parent = p;
			p?.Children.Add(this);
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

		private static float Div(float a, float b) => b == 0f ? 0f : a / b;

		public Vector3 lossyScale
		{
			get
			{
				Vector3 s = localScale;
				return _parent == null ? s : Vector3.Scale(_parent.lossyScale, s);
			}
		}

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

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 localEulerAngles
		{
			get { return localRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		public Vector3 right => rotation * Vector3.right;
		public Vector3 up => rotation * Vector3.up;
		public Vector3 forward => rotation * Vector3.forward;

		public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 local = Quaternion.Inverse(rotation) * (p - position);
			Vector3 s = lossyScale;
			return new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z));
		}

		public Vector3 TransformDirection(Vector3 d) => rotation * d;

		public void Translate(Vector3 translation) => Translate(translation, Space.Self);

		public void Translate(Vector3 translation, Space relativeTo)
		{
			position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
		}

		public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z), Space.Self);

		public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);

		public void Rotate(Vector3 eulers, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self)
			{
				localRotation = localRotation * q;
			}
			else
			{
				rotation = q * rotation;
			}
		}

		public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z), Space.Self);
		public void Rotate(float x, float y, float z, Space relativeTo) => Rotate(new Vector3(x, y, z), relativeTo);

		public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);

		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			if (relativeTo == Space.Self)
			{
				localRotation = localRotation * q;
			}
			else
			{
				rotation = q * rotation;
			}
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

		public Transform FindChild(string n) => Find(n);

		public bool IsChildOf(Transform p)
		{
			for (Transform t = this; t != null; t = t._parent)
			{
				if (t == p)
				{
					return true;
				}
			}
			return false;
		}

		public void SetSiblingIndex(int index)
		{
			if (_parent != null)
			{
				_parent.Children.RemoveAll(c => ReferenceEquals(c, this));
				_parent.Children.Insert(Math.Min(index, _parent.Children.Count), this);
			}
		}

		public int GetSiblingIndex() => _parent == null ? 0 : _parent.Children.FindIndex(c => ReferenceEquals(c, this));

		public void DetachChildren()
		{
			foreach (Transform c in Children.ToList())
			{
				c.SetParent(null, true);
			}
		}

		public IEnumerator GetEnumerator() => Children.ToList().GetEnumerator();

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

		// Used by Instantiate and the placeholders while they build objects: no messages yet.
		internal void SetParentSilently(Transform p)
		{
			_parent?.Children.RemoveAll(c => ReferenceEquals(c, this));
			_parent = p;
			p?.Children.Add(this);
		}

		// Used by Engine when an object is destroyed.
		internal void DetachFromParent()
		{
			_parent?.Children.RemoveAll(c => ReferenceEquals(c, this));
			_parent = null;
		}
	}
}
