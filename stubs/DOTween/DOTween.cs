// Stand-in for DOTween (DG.Tweening): DOTween.To, DOTween.Sequence (Append, PrependInterval,
// AppendCallback), the Transform shortcuts the files call (DOScale, DOLocalMoveX, DOLocalMoveY),
// SetEase, SetDelay, OnComplete and OnUpdate. Tweens really interpolate over game time: they
// start playing when made and are stepped once a frame from Engine.AfterInvokes (StubTicker),
// from the frame after the one that made them.
// A tween whose target object is destroyed is killed without callbacks, as DOTween's safe mode
// does. An exception in a callback is logged and kills that tween only.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public delegate T DOGetter<out T>();

	public delegate void DOSetter<in T>(T pNewValue);

	public enum Ease
	{
		InSine,
		OutSine,
		OutCubic,
	}

	public abstract class Tween
	{
		internal float delay;
		internal float duration;
		internal Ease? ease;
		internal TweenCallback onComplete;
		internal TweenCallback onUpdate;
		internal UnityEngine.Object target;
		internal float elapsed;
		internal int createdFrame;
		internal bool started;
		internal bool completed;

		internal float FullDuration
		{
			get { return delay + duration; }
		}

		internal bool TargetDestroyed
		{
			get { return !ReferenceEquals(target, null) && target == null; }
		}

		/// <summary>Moves the tween to the given time since it was started (delay included).</summary>
		internal void Goto(float time)
		{
			if (completed || time < delay)
				return;
			if (!started)
			{
				started = true;
				OnStart();
			}
			float position = duration <= 0f ? 1f : Mathf.Clamp01((time - delay) / duration);
			Apply(position, time - delay);
			if (onUpdate != null)
				onUpdate();
			if (position >= 1f)
			{
				completed = true;
				if (onComplete != null)
					onComplete();
			}
		}

		internal virtual void OnStart()
		{
		}

		/// <param name="position">0..1 of the duration, before easing.</param>
		/// <param name="localTime">Seconds since the delay ended.</param>
		internal abstract void Apply(float position, float localTime);

		internal float Eased(float p)
		{
			switch (ease)
			{
				case Ease.InSine:
					return 1f - Mathf.Cos(p * Mathf.PI / 2f);
				case Ease.OutSine:
					return Mathf.Sin(p * Mathf.PI / 2f);
				case Ease.OutCubic:
					return 1f - (1f - p) * (1f - p) * (1f - p);
				default:
					// DOTween's default ease, OutQuad.
					return 1f - (1f - p) * (1f - p);
			}
		}
	}

	/// <summary>A tween of one float value from the getter's value at start to the end value.</summary>
	public class Tweener : Tween
	{
		private readonly DOGetter<float> _getter;
		private readonly DOSetter<float> _setter;
		private readonly float _endValue;
		private float _startValue;

		internal Tweener(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			_getter = getter;
			_setter = setter;
			_endValue = endValue;
			this.duration = duration;
		}

		internal override void OnStart()
		{
			_startValue = _getter();
		}

		internal override void Apply(float position, float localTime)
		{
			_setter(position >= 1f ? _endValue : _startValue + (_endValue - _startValue) * Eased(position));
		}
	}

	/// <summary>Tweens and callbacks one after another on a timeline, played as one tween.</summary>
	public class Sequence : Tween
	{
		private class Item
		{
			public float Start;
			public Tween Tween;
			public TweenCallback Callback;
			public bool Done;
		}

		private readonly List<Item> _items = new List<Item>();

		public Sequence Append(Tween t)
		{
			DOTween.Detach(t);
			_items.Add(new Item { Start = duration, Tween = t });
			duration += t.FullDuration;
			return this;
		}

		public Sequence AppendCallback(TweenCallback callback)
		{
			_items.Add(new Item { Start = duration, Callback = callback });
			return this;
		}

		public Sequence PrependInterval(float interval)
		{
			foreach (var item in _items)
				item.Start += interval;
			duration += interval;
			return this;
		}

		internal override void Apply(float position, float localTime)
		{
			foreach (var item in _items)
			{
				if (item.Done || localTime < item.Start)
					continue;
				if (item.Callback != null)
				{
					item.Done = true;
					item.Callback();
				}
				else if (item.Tween.TargetDestroyed)
				{
					item.Done = true;
				}
				else
				{
					item.Tween.Goto(Mathf.Min(localTime - item.Start, item.Tween.FullDuration));
					item.Done = item.Tween.completed;
				}
			}
		}
	}

	public static class DOTween
	{
		private static readonly List<Tween> _playing = new List<Tween>();

		static DOTween()
		{
			StubTicker.Frame += Step;
			StubTicker.Cleared += _playing.Clear;
		}

		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			return Play(new Tweener(getter, setter, endValue, duration));
		}

		public static Sequence Sequence()
		{
			return Play(new Sequence());
		}

		internal static T Play<T>(T tween) where T : Tween
		{
			StubTicker.EnsureRunning();
			tween.createdFrame = Time.frameCount;
			_playing.Add(tween);
			return tween;
		}

		/// <summary>A tween put into a sequence is played by the sequence only.</summary>
		internal static void Detach(Tween tween)
		{
			_playing.Remove(tween);
		}

		private static void Step()
		{
			foreach (var tween in _playing.ToArray())
			{
				// A tween gets its first update in the frame after the one that made it.
				if (!_playing.Contains(tween) || tween.createdFrame == Time.frameCount)
					continue;
				try
				{
					if (!tween.TargetDestroyed)
					{
						tween.elapsed += Time.deltaTime;
						tween.Goto(tween.elapsed);
						if (!tween.completed)
							continue;
					}
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
				_playing.Remove(tween);
			}
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			t.ease = ease;
			return t;
		}

		public static T SetDelay<T>(this T t, float delay) where T : Tween
		{
			t.delay = delay;
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onComplete = action;
			return t;
		}

		public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onUpdate = action;
			return t;
		}
	}

	public static class ShortcutExtensions
	{
		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			// All three axes go from their own start value to endValue at the same pace.
			Vector3 start = Vector3.zero;
			// The getter runs once, when the tween starts, and takes the start scale then.
			var tween = new Tweener(() => { start = target.localScale; return 0f; }, p =>
			{
				target.localScale = new Vector3(
					start.x + (endValue - start.x) * p,
					start.y + (endValue - start.y) * p,
					start.z + (endValue - start.z) * p);
			}, 1f, duration);
			tween.target = target;
			return DOTween.Play(tween);
		}

		public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
		{
			var tween = new Tweener(() => target.localPosition.x, x =>
			{
				Vector3 p = target.localPosition;
				target.localPosition = new Vector3(x, p.y, p.z);
			}, endValue, duration);
			tween.target = target;
			return DOTween.Play(tween);
		}

		public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
		{
			var tween = new Tweener(() => target.localPosition.y, y =>
			{
				Vector3 p = target.localPosition;
				target.localPosition = new Vector3(p.x, y, p.z);
			}, endValue, duration);
			tween.target = target;
			return DOTween.Play(tween);
		}
	}
}
