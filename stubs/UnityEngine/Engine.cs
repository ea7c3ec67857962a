// Stand-in for the Unity engine's player loop: the frame (Engine.Tick), the lifecycle messages
// found by reflection in Unity's order, coroutines and their yield instructions, Destroy at the
// end of the frame, SendMessageUpwards. Exceptions thrown by the game's callbacks are logged and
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

	/// <summary>Waits until an engine operation (scene load, asset unload) is done.</summary>
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; private set; }

		internal void Finish()
		{
			isDone = true;
		}
	}

	/// <summary>A running coroutine; a coroutine that yields it waits until it is done.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour Owner;
		internal IEnumerator Routine;
		internal bool Done;
		// What the routine last yielded, and when it may go on.
		internal object Waiting;
		internal int ResumeFrame;
		internal float ResumeTime;
		internal Coroutine Child;
	}

	public static class Engine
	{
		private static readonly List<GameObject> _objects = new List<GameObject>();
		private static readonly List<Component> _components = new List<Component>();
		private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
		private static readonly List<Object> _toDestroy = new List<Object>();
		private static readonly List<Action> _nextFrame = new List<Action>();
		private static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();
		private static bool _inEndOfFrame;

		/// <summary>Runs each frame after the coroutines, where Unity runs its Invoke step (the
		/// DOTween and other third-party stand-ins step there), with the frame's deltaTime.</summary>
		public static event Action<float> AfterInvokes;

		/// <summary>The last exception that a game callback threw (logged, the frame went on).</summary>
		public static Exception LastException { get; set; }

		/// <summary>Live GameObjects in creation order.</summary>
		public static IEnumerable<GameObject> Objects => LiveObjects;

		// As in Unity, an object that Destroy marked is still found until the end of the frame.
		internal static IEnumerable<GameObject> LiveObjects => _objects.Where(g => !g.IsDestroyed).ToList();
		internal static IEnumerable<Component> LiveComponents => _components.Where(c => !c.IsDestroyed).ToList();

		internal static void Register(GameObject go) => _objects.Add(go);
		internal static void Register(Component c) => _components.Add(c);

		/// <summary>Runs an action at the start of the next frame (scene loads).</summary>
		internal static void NextFrame(Action action) => _nextFrame.Add(action);

		/// <summary>
		/// One frame: time advances by deltaTime, pending Start, Update, coroutines, AfterInvokes,
		/// LateUpdate, WaitForEndOfFrame coroutines, then what Destroy marked goes.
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
					Call(b, "Update");
				}
			}
			RunCoroutines(false);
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
			var marked = _toDestroy.ToList();
			_toDestroy.Clear();
			foreach (Object obj in marked)
			{
				DestroyNow(obj);
			}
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

		/// <summary>The player quits, as a phone's player leaves the game: OnApplicationPause(true), then
		/// OnApplicationQuit, on every MonoBehaviour of the live active objects.</summary>
		public static void Quit()
		{
			var live = Updatable().Where(b => b is MonoBehaviour && b.gameObject.activeInHierarchy).ToList();
			foreach (Behaviour b in live)
			{
				Call(b, "OnApplicationPause", true);
			}
			foreach (Behaviour b in live)
			{
				Call(b, "OnApplicationQuit");
			}
		}

		/// <summary>Calls OnMouseDown / OnMouseEnter / OnMouseUp (the message name) on the object's
		/// enabled components.</summary>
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

		/// <summary>Whether a component of the object has the message (e.g. "OnMouseDown").</summary>
		public static bool Handles(GameObject go, string message)
		{
			return go.Components.Any(c => FindMethod(c.GetType(), message, 0) != null);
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
		private static MethodInfo FindMethod(Type type, string name, int paramCount)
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

		// Calls a message with these arguments if the component has it; exceptions are logged.
		private static void Call(Component c, string name, params object[] args)
		{
			MethodInfo m = FindMethod(c.GetType(), name, args.Length);
			if (m == null)
			{
				return;
			}
			try
			{
				object result = m.Invoke(c, args);
				// A message written as an IEnumerator (e.g. IEnumerator Start) runs as a coroutine.
				if (result is IEnumerator routine && c is MonoBehaviour mb)
				{
					StartCoroutine(mb, routine);
				}
			}
			catch (Exception e)
			{
				Report(e);
			}
		}

		// The message on every MonoBehaviour of the objects that has it (with no argument).
		internal static void SendMessageTo(IEnumerable<GameObject> targets, string name)
		{
			foreach (GameObject go in targets.ToList())
			{
				foreach (Component c in go.Components.ToList())
				{
					if (c is MonoBehaviour && !c.IsDestroyed)
					{
						Call(c, name);
					}
				}
			}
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
					Disable(c);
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
			else if (!b.enabled)
			{
				Disable(b);
			}
		}

		internal static void MarkForDestroy(Object obj)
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
			_toDestroy.Add(obj);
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
					if (c.Awoken && c is MonoBehaviour && !c.IsDestroyed)
					{
						Call(c, "OnDestroy");
					}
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
				if (c.Awoken && c is MonoBehaviour)
				{
					Call(c, "OnDestroy");
				}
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

		private static void Forget(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				StopAllCoroutines(mb);
			}
			c.IsDestroyed = true;
			_components.RemoveAll(o => ReferenceEquals(o, c));
		}

		// ---- coroutines -----------------------------------------------------------------------

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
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
			var co = new Coroutine { Owner = owner, Routine = routine };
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

		private static void StopAllCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine co in _coroutines.Where(c => ReferenceEquals(c.Owner, owner)).ToList())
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
			object yielded = co.Routine.Current;
			co.Waiting = yielded;
			co.Child = null;
			co.ResumeFrame = _inEndOfFrame ? Time.frameCount + 1 : Time.frameCount;
			switch (yielded)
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
				case IEnumerator nested:
					co.Child = StartCoroutine(co.Owner, nested);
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
	}
}
