// Stand-in for the Unity engine's player loop: the frame (Engine.Tick), the lifecycle messages
// found by reflection in Unity's order, coroutines and their yield instructions, Invoke, Destroy
// at the end of the frame, SendMessage. Exceptions thrown by the game's callbacks are logged and
// the frame goes on, as in Unity; Engine.LastException keeps the last one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float Seconds;

		public WaitForSeconds(float seconds)
		{
			Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public void Reset() { }
	}

	/// <summary>Waits until an engine operation (scene load, asset unload) is done.</summary>
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		public float progress => isDone ? 1f : 0f;
		public bool allowSceneActivation { get; set; } = true;
		public event Action<AsyncOperation> completed;

		internal void Finish()
		{
			isDone = true;
			completed?.Invoke(this);
		}
	}

	/// <summary>A running coroutine; a coroutine that yields it waits until it is done.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour Owner;
		internal IEnumerator Routine;
		internal string MethodName;
		internal bool Done;
		// What the routine last yielded, and when it may go on.
		internal object Waiting;
		internal int ResumeFrame;
		internal float ResumeTime;
		internal Coroutine Child;
	}

	public static class Engine
	{
		private sealed class Invocation
		{
			public MonoBehaviour Target;
			public string Method;
			public float Time;
			public float Repeat;
			public bool Cancelled;
		}

		private static readonly List<GameObject> _objects = new List<GameObject>();
		private static readonly List<Component> _components = new List<Component>();
		private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
		private static readonly List<Invocation> _invocations = new List<Invocation>();
		private static readonly List<(Object obj, float time)> _toDestroy = new List<(Object, float)>();
		private static readonly List<Action> _nextFrame = new List<Action>();
		private static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();
		private static bool _inEndOfFrame;

		/// <summary>Runs after the Invoke step of each frame (the DOTween stand-in steps its tweens here).</summary>
		public static event Action<float> AfterInvokes;

		/// <summary>The last exception that a game callback threw (logged, the frame went on).</summary>
		public static Exception LastException { get; set; }

		/// <summary>Live GameObjects in creation order.</summary>
		public static IEnumerable<GameObject> Objects => _objects.Where(g => !g.IsDestroyed).ToList();

		// As in Unity, an object that Destroy marked is still found until the end of the frame.
		internal static IEnumerable<GameObject> LiveObjects => _objects.Where(g => !g.IsDestroyed).ToList();
		internal static IEnumerable<Component> LiveComponents => _components.Where(c => !c.IsDestroyed).ToList();

		internal static void Register(GameObject go) => _objects.Add(go);
		internal static void Register(Component c) => _components.Add(c);

		/// <summary>Runs an action at the start of the next frame (scene loads).</summary>
		internal static void NextFrame(Action action) => _nextFrame.Add(action);

		/// <summary>
		/// One frame: time advances by deltaTime, pending Start, Update, coroutines, Invoke,
		/// AfterInvokes, LateUpdate, WaitForEndOfFrame coroutines, then what Destroy marked goes.
		/// </summary>
		public static void Tick(float deltaTime)
		{
			Time.deltaTime = deltaTime;
			Time.Elapsed += deltaTime;
			Time.frameCount++;
			Input.BeginFrame();

			var actions = _nextFrame.ToList();
			_nextFrame.Clear();
			foreach (Action a in actions)
			{
				Guard(a);
			}

			RunPendingStarts();
			foreach (Behaviour b in Updatable())
			{
				if (b.isActiveAndEnabled && b.Started)
				{
					Call(b, "FixedUpdate");
				}
			}
			foreach (Behaviour b in Updatable())
			{
				if (b.isActiveAndEnabled && b.Started)
				{
					Call(b, "Update");
				}
			}
			RunCoroutines(false);
			RunInvokes();
			if (AfterInvokes != null)
			{
				Guard(() => AfterInvokes(deltaTime));
			}
			foreach (Behaviour b in Updatable())
			{
				if (b.isActiveAndEnabled && b.Started)
				{
					Call(b, "LateUpdate");
				}
			}
			_inEndOfFrame = true;
			RunCoroutines(true);
			_inEndOfFrame = false;
			DestroyMarked();
		}

		/// <summary>Destroys every object and clears all engine state; time goes back to 0.</summary>
		public static void Reset()
		{
			foreach (GameObject go in _objects.Where(g => !g.IsDestroyed && g.transform.parent == null).ToList())
			{
				DestroyNow(go);
			}
			_objects.Clear();
			_components.Clear();
			_coroutines.Clear();
			_invocations.Clear();
			_toDestroy.Clear();
			_nextFrame.Clear();
			Time.Elapsed = 0.0;
			Time.deltaTime = 0f;
			Time.frameCount = 0;
			Input.ResetState();
			PlayerPrefs.ResetState();
			Application.ResetState();
			SceneManagement.SceneManager.ResetState();
			Social.Active = null;
			LastException = null;
		}

		/// <summary>Calls OnMouseDown / OnMouseEnter / OnMouseUp (the message name) on the object's components.</summary>
		public static void SendMouse(GameObject go, string message)
		{
			foreach (Component c in go.Components.ToList())
			{
				if (c is Behaviour b && b.isActiveAndEnabled)
				{
					Call(c, message);
				}
			}
		}

		private static List<Behaviour> Updatable() => _components.OfType<Behaviour>().Where(b => !b.IsDestroyed).ToList();

		private static void RunPendingStarts()
		{
			// Start may add components whose Start is due in this frame too.
			for (int guard = 0; guard < 100; guard++)
			{
				var pending = _components.OfType<Behaviour>().Where(b => !b.Started && b.Awoken && !b.IsDestroyed && b.isActiveAndEnabled).ToList();
				if (pending.Count == 0)
				{
					return;
				}
				foreach (Behaviour b in pending)
				{
					if (!b.Started && b.isActiveAndEnabled)
					{
						b.Started = true;
						Call(b, "Start");
					}
				}
			}
		}

		internal static void Guard(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				Report(e);
			}
		}

		private static void Report(Exception e)
		{
			if (e is TargetInvocationException tie && tie.InnerException != null)
			{
				e = tie.InnerException;
			}
			LastException = e;
			Debug.LogException(e);
		}

		// ---- messages -------------------------------------------------------------------------

		// A method of the component's class or its bases, of any visibility, with paramCount parameters.
		internal static MethodInfo FindMethod(Type type, string name, int paramCount)
		{
			var key = (type, name, paramCount);
			if (!_methods.TryGetValue(key, out MethodInfo found))
			{
				for (Type t = type; t != null && found == null; t = t.BaseType)
				{
					found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(m => m.Name == name && m.GetParameters().Length == paramCount && !m.IsGenericMethodDefinition);
				}
				_methods[key] = found;
			}
			return found;
		}

		// Calls a parameterless message if the component has it; exceptions are logged.
		internal static void Call(Component c, string name)
		{
			MethodInfo m = FindMethod(c.GetType(), name, 0);
			if (m == null)
			{
				return;
			}
			try
			{
				object result = m.Invoke(c, null);
				// A message written as an IEnumerator (e.g. IEnumerator Start) runs as a coroutine.
				if (result is IEnumerator routine && c is MonoBehaviour mb)
				{
					StartCoroutine(mb, routine, name);
				}
			}
			catch (Exception e)
			{
				Report(e);
			}
		}

		// Calls a method by name with no argument or one; throws when missing (StartCoroutine(string)).
		internal static object CallMethod(Component c, string name, object value, bool required)
		{
			MethodInfo m = value != null ? FindMethod(c.GetType(), name, 1) ?? FindMethod(c.GetType(), name, 0) : FindMethod(c.GetType(), name, 0) ?? FindMethod(c.GetType(), name, 1);
			if (m == null)
			{
				if (required)
				{
					throw new MissingMethodException(c.GetType().Name, name);
				}
				return null;
			}
			object[] args = m.GetParameters().Length == 1 ? new[] { value } : null;
			try
			{
				return m.Invoke(c, args);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException ?? e;
			}
		}

		internal static bool SendMessageTo(IEnumerable<GameObject> targets, string name, object value)
		{
			bool any = false;
			foreach (GameObject go in targets.ToList())
			{
				foreach (Component c in go.Components.ToList())
				{
					if (c is MonoBehaviour && !c.IsDestroyed && (FindMethod(c.GetType(), name, 0) != null || FindMethod(c.GetType(), name, 1) != null))
					{
						any = true;
						try
						{
							CallMethod(c, name, value, false);
						}
						catch (Exception e)
						{
							Report(e);
						}
					}
				}
			}
			return any;
		}

		// ---- lifecycle ------------------------------------------------------------------------

		// Awake (once, after the serialized-field placeholders), then OnEnable when enabled.
		internal static void AwakeAndEnable(Component c)
		{
			if (c.IsDestroyed)
			{
				return;
			}
			if (!c.Awoken)
			{
				c.Awoken = true;
				Guard(() => Placeholders.Fill(c));
				if (c is MonoBehaviour)
				{
					Call(c, "Awake");
				}
			}
			if (c is Behaviour b && b.enabled && !c.EnableCalled && c.gameObject.activeInHierarchy && !c.IsDestroyed)
			{
				c.EnableCalled = true;
				Call(c, "OnEnable");
			}
		}

		internal static void ActivateHierarchy(GameObject root)
		{
			foreach (GameObject go in root.transform.SelfAndDescendants().ToList())
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				foreach (Component c in go.Components.ToList())
				{
					if (go.activeInHierarchy)
					{
						AwakeAndEnable(c);
					}
				}
			}
		}

		internal static void DeactivateHierarchy(GameObject root)
		{
			foreach (GameObject go in root.transform.SelfAndDescendants().ToList())
			{
				foreach (Component c in go.Components.ToList())
				{
					if (c.EnableCalled)
					{
						c.EnableCalled = false;
						Call(c, "OnDisable");
					}
					if (c is MonoBehaviour mb)
					{
						StopAllCoroutines(mb);
					}
				}
			}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (b.gameObject == null || !b.gameObject.activeInHierarchy || !b.Awoken)
			{
				return;
			}
			if (b.enabled && !b.EnableCalled)
			{
				b.EnableCalled = true;
				Call(b, "OnEnable");
			}
			else if (!b.enabled && b.EnableCalled)
			{
				b.EnableCalled = false;
				Call(b, "OnDisable");
			}
		}

		internal static void MarkForDestroy(Object obj, float delay)
		{
			if (obj is null || obj.IsDestroyed)
			{
				return;
			}
			if (obj is Transform)
			{
				Debug.LogError("Destroying the Transform component is not allowed");
				return;
			}
			_toDestroy.Add((obj, Time.time + delay));
		}

		private static void DestroyMarked()
		{
			var due = _toDestroy.Where(d => d.time <= Time.time).ToList();
			_toDestroy.RemoveAll(d => d.time <= Time.time);
			foreach (var d in due)
			{
				DestroyNow(d.obj);
			}
		}

		/// <summary>OnDisable on every component of the object and its children, then OnDestroy on
		/// each (they can still reach each other meanwhile), then gone.</summary>
		internal static void DestroyNow(Object obj)
		{
			if (obj is null || obj.IsDestroyed || obj.Destroying)
			{
				return;
			}
			obj.Destroying = true;
			if (obj is GameObject go)
			{
				var all = go.transform.SelfAndDescendants().ToList();
				var components = all.SelectMany(g => g.Components).ToList();
				foreach (GameObject g in all)
				{
					g.Destroying = true;
				}
				foreach (Component c in components)
				{
					Disable(c);
				}
				foreach (Component c in components)
				{
					CallOnDestroy(c);
				}
				foreach (Component c in components)
				{
					Forget(c);
				}
				go.transform.DetachFromParent();
				foreach (GameObject g in all)
				{
					g.IsDestroyed = true;
					_objects.RemoveAll(o => ReferenceEquals(o, g));
				}
			}
			else if (obj is Component c)
			{
				Disable(c);
				CallOnDestroy(c);
				Forget(c);
				c.gameObject.Components.RemoveAll(o => ReferenceEquals(o, c));
			}
			else
			{
				obj.IsDestroyed = true;
			}
		}

		private static void Disable(Component c)
		{
			if (c.EnableCalled && !c.IsDestroyed)
			{
				c.EnableCalled = false;
				Call(c, "OnDisable");
			}
		}

		private static void CallOnDestroy(Component c)
		{
			if (c.Awoken && c is MonoBehaviour && !c.IsDestroyed)
			{
				Call(c, "OnDestroy");
			}
		}

		private static void Forget(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				StopAllCoroutines(mb);
				CancelInvoke(mb, null);
			}
			c.IsDestroyed = true;
			_components.RemoveAll(o => ReferenceEquals(o, c));
		}

		// ---- coroutines -----------------------------------------------------------------------

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
			{
				throw new NullReferenceException("StartCoroutine: routine is null");
			}
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { Owner = owner, Routine = routine, MethodName = methodName };
			_coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutine(MonoBehaviour owner, Coroutine co)
		{
			if (co != null && co.Owner == owner)
			{
				Stop(co);
			}
		}

		internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (Coroutine co in _coroutines.Where(c => c.Owner == owner && c.Routine == routine).ToList())
			{
				Stop(co);
			}
		}

		internal static void StopCoroutine(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine co in _coroutines.Where(c => c.Owner == owner && c.MethodName == methodName).ToList())
			{
				Stop(co);
			}
		}

		internal static void StopAllCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine co in _coroutines.Where(c => c.Owner == owner).ToList())
			{
				Stop(co);
			}
		}

		private static void Stop(Coroutine co)
		{
			co.Done = true;
			_coroutines.Remove(co);
			if (co.Child != null)
			{
				Stop(co.Child);
			}
		}

		// Runs the routine to its next yield and notes what it waits for.
		private static void Step(Coroutine co)
		{
			bool more;
			try
			{
				more = co.Routine.MoveNext();
			}
			catch (Exception e)
			{
				Report(e);
				more = false;
			}
			if (!more || co.Done)
			{
				co.Done = true;
				_coroutines.Remove(co);
				return;
			}
			object y = co.Routine.Current;
			co.Waiting = y;
			co.Child = null;
			co.ResumeFrame = _inEndOfFrame ? Time.frameCount + 1 : Time.frameCount;
			switch (y)
			{
				case WaitForSeconds w:
					co.ResumeTime = Time.time + w.Seconds;
					co.ResumeFrame = Time.frameCount + 1;
					break;
				case WaitForEndOfFrame _:
					break;
				case Coroutine child:
					co.Child = child;
					break;
				case IEnumerator nested when !(y is CustomYieldInstruction):
					co.Child = StartCoroutine(co.Owner, nested, null);
					if (co.Child == null)
					{
						co.Waiting = null;
						co.ResumeFrame = Time.frameCount + 1;
					}
					break;
				default:
					// null, WaitForFixedUpdate and anything else: the next frame.
					co.ResumeFrame = Time.frameCount + 1;
					break;
			}
		}

		private static bool Ready(Coroutine co, bool endOfFrame)
		{
			switch (co.Waiting)
			{
				case WaitForEndOfFrame _:
					return endOfFrame && Time.frameCount >= co.ResumeFrame;
				case WaitForSeconds _:
					return !endOfFrame && Time.frameCount >= co.ResumeFrame && Time.time >= co.ResumeTime - 1e-5f;
				case Coroutine _:
				case IEnumerator _ when co.Child != null:
					return !endOfFrame && co.Child.Done;
				case WWW www:
					return !endOfFrame && www.isDone;
				case AsyncOperation op:
					return !endOfFrame && op.isDone;
				case CustomYieldInstruction custom:
					return !endOfFrame && !custom.keepWaiting;
				default:
					return !endOfFrame && Time.frameCount >= co.ResumeFrame;
			}
		}

		private static void RunCoroutines(bool endOfFrame)
		{
			// Repeats while a step lets another coroutine go on (a parent whose child just ended);
			// a coroutine steps once a phase, or a few times when it waits on ended children.
			var steps = new Dictionary<Coroutine, int>();
			bool progress = true;
			while (progress)
			{
				progress = false;
				foreach (Coroutine co in _coroutines.ToList())
				{
					if (co.Done || !_coroutines.Contains(co))
					{
						continue;
					}
					if (co.Owner.IsDestroyed || !co.Owner.gameObject.activeInHierarchy)
					{
						Stop(co);
						continue;
					}
					steps.TryGetValue(co, out int count);
					if (count >= (co.Child != null ? 100 : 1) || !Ready(co, endOfFrame))
					{
						continue;
					}
					steps[co] = count + 1;
					Step(co);
					progress = true;
				}
			}
		}

		// ---- Invoke ---------------------------------------------------------------------------

		internal static void AddInvoke(MonoBehaviour target, string method, float time, float repeat)
		{
			_invocations.Add(new Invocation { Target = target, Method = method, Time = Time.time + time, Repeat = repeat });
		}

		internal static void CancelInvoke(MonoBehaviour target, string method)
		{
			foreach (Invocation i in _invocations.Where(i => i.Target == target && (method == null || i.Method == method)).ToList())
			{
				i.Cancelled = true;
				_invocations.Remove(i);
			}
		}

		internal static bool IsInvoking(MonoBehaviour target, string method) => _invocations.Any(i => i.Target == target && (method == null || i.Method == method));

		private static void RunInvokes()
		{
			foreach (Invocation i in _invocations.Where(i => i.Time <= Time.time + 1e-5f).OrderBy(i => i.Time).ToList())
			{
				if (i.Cancelled)
				{
					continue;
				}
				if (i.Target.IsDestroyed)
				{
					_invocations.Remove(i);
					continue;
				}
				if (i.Repeat > 0f)
				{
					i.Time += i.Repeat;
				}
				else
				{
					_invocations.Remove(i);
				}
				Call(i.Target, i.Method);
			}
		}
	}
}
