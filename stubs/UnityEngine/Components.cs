// Stand-in for the Unity engine's built-in components that the files use: Renderer/MeshRenderer,
// TextMesh (its text is what the host's "show" prints), Camera, AudioSource, ParticleSystem (the
// legacy Emit(Particle) API; emitted particles are counted and age with game time), Animator,
// Collider/BoxCollider. Nothing is drawn or played: they keep the state the game sets and reads.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperLeft,
		UpperCenter,
		UpperRight,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		LowerLeft,
		LowerCenter,
		LowerRight,
	}

	public enum TextAlignment
	{
		Left,
		Center,
		Right,
	}

	public enum FontStyle
	{
		Normal,
		Bold,
		Italic,
		BoldAndItalic,
	}

	public class Renderer : Component
	{
		private Material _material;

		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public bool isVisible => enabled && gameObject.activeInHierarchy;

		/// <summary>This renderer's own material (made on first use, as Unity instances it).</summary>
		public Material material
		{
			get { return _material ?? (_material = new Material(sharedMaterial ?? new Material((Shader)null))); }
			set { _material = value; }
		}

		public Material sharedMaterial { get; set; }

		public Material[] materials
		{
			get { return new[] { material }; }
			set { material = value != null && value.Length > 0 ? value[0] : null; }
		}

		/// <summary>
		/// The world box of what is drawn. For a TextMesh it is estimated from its text (characters
		/// times characterSize), since there is no font rendering here; otherwise a unit box scaled
		/// like the object.
		/// </summary>
		public Bounds bounds
		{
			get
			{
				Vector3 scale = transform.lossyScale;
				TextMesh text = gameObject.GetComponent<TextMesh>();
				if (text != null)
				{
					string[] lines = (text.text ?? "").Split('\n');
					int longest = 0;
					foreach (string line in lines)
					{
						longest = Math.Max(longest, line.Length);
					}
					float unit = text.characterSize * (text.fontSize > 0 ? text.fontSize : 10) * 0.1f;
					var size = new Vector3(longest * unit * 0.6f * Math.Abs(scale.x), lines.Length * unit * text.lineSpacing * Math.Abs(scale.y), 0f);
					return new Bounds(transform.position, size);
				}
				return new Bounds(transform.position, new Vector3(Math.Abs(scale.x), Math.Abs(scale.y), Math.Abs(scale.z)));
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	[RequireComponent(typeof(MeshRenderer))]
	public class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Color color { get; set; } = Color.white;
		public Font font { get; set; }
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
		public TextAnchor anchor { get; set; }
		public TextAlignment alignment { get; set; }
		public float characterSize { get; set; } = 1f;
		public float lineSpacing { get; set; } = 1f;
		public float offsetZ { get; set; }
		public float tabSize { get; set; } = 4f;
		public bool richText { get; set; } = true;
	}

	public class Camera : Behaviour
	{
		public bool orthographic { get; set; } = true;
		public float orthographicSize { get; set; } = 5f;
		public float fieldOfView { get; set; } = 60f;
		public Color backgroundColor { get; set; }

		/// <summary>The first active camera tagged MainCamera.</summary>
		public static Camera main
		{
			get
			{
				foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
				{
					Camera c = go.GetComponent<Camera>();
					if (c != null)
					{
						return c;
					}
				}
				return null;
			}
		}

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			float unitsPerPixel = orthographicSize * 2f / Screen.height;
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x - Screen.width / 2f) * unitsPerPixel, c.y + (p.y - Screen.height / 2f) * unitsPerPixel, c.z + p.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			float pixelsPerUnit = Screen.height / (orthographicSize * 2f);
			Vector3 c = transform.position;
			return new Vector3((p.x - c.x) * pixelsPerUnit + Screen.width / 2f, (p.y - c.y) * pixelsPerUnit + Screen.height / 2f, p.z - c.z);
		}
	}

	public class AudioSource : Behaviour
	{
		private float _playEnd = -1f;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool mute { get; set; }
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;

		/// <summary>The clips started, in order (nothing is heard; tests and logs may read it).</summary>
		public readonly List<AudioClip> Played = new List<AudioClip>();

		/// <summary>Playing until the clip's length of game time has passed (or for ever when looping).</summary>
		public bool isPlaying => _playEnd >= 0f && (loop || Time.time < _playEnd);

		public void Play()
		{
			if (clip != null)
			{
				Played.Add(clip);
			}
			_playEnd = Time.time + (clip != null ? clip.length : 0f);
		}

		public void PlayOneShot(AudioClip oneShot) => PlayOneShot(oneShot, 1f);

		public void PlayOneShot(AudioClip oneShot, float volumeScale)
		{
			if (oneShot != null)
			{
				Played.Add(oneShot);
			}
		}

		public void Stop()
		{
			_playEnd = -1f;
		}

		public void Pause()
		{
			_playEnd = -1f;
		}
	}

	public class ParticleSystem : Component
	{
		/// <summary>One particle as the legacy Emit(Particle) API takes it.</summary>
		public struct Particle
		{
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
			public float size { get; set; }
			public float startSize { get; set; }
			public float rotation { get; set; }
			public Color32 color { get; set; }
			public Color32 startColor { get; set; }
			public float startLifetime { get; set; }
			public float remainingLifetime { get; set; }
			public float lifetime { get => remainingLifetime; set => remainingLifetime = value; }
		}

		private readonly List<float> _deaths = new List<float>();
		private bool _playing;

		public float startLifetime { get; set; } = 1f;
		public float startSize { get; set; } = 1f;
		public float startSpeed { get; set; } = 5f;
		public float startRotation { get; set; }
		public Color startColor { get; set; } = Color.white;
		public bool loop { get; set; } = true;
		public bool playOnAwake { get; set; } = true;

		/// <summary>Particles emitted whose lifetime has not run out in game time.</summary>
		public int particleCount
		{
			get
			{
				_deaths.RemoveAll(t => t <= Time.time);
				return _deaths.Count;
			}
		}

		public bool isPlaying => _playing;

		public void Emit(Particle particle)
		{
			_deaths.Add(Time.time + particle.remainingLifetime);
		}

		public void Emit(int count)
		{
			for (int i = 0; i < count; i++)
			{
				_deaths.Add(Time.time + startLifetime);
			}
		}

		public void Play() => _playing = true;
		public void Play(bool withChildren) => _playing = true;
		public void Stop() => _playing = false;
		public void Stop(bool withChildren) => _playing = false;
		public void Pause() => _playing = false;
		public void Clear() => _deaths.Clear();
		public void Clear(bool withChildren) => _deaths.Clear();
	}

	/// <summary>Keeps the parameters the game sets; a trigger stays set until ResetTrigger.</summary>
	public class Animator : Behaviour
	{
		private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();

		/// <summary>Triggers set, in order (there is no state machine here to consume them).</summary>
		public readonly List<string> Triggers = new List<string>();

		public string CurrentState { get; private set; }

		public void SetTrigger(string name)
		{
			_parameters[name] = true;
			Triggers.Add(name);
		}

		public void ResetTrigger(string name) => _parameters.Remove(name);
		public void SetBool(string name, bool value) => _parameters[name] = value;
		public bool GetBool(string name) => _parameters.TryGetValue(name, out object v) && v is bool b && b;
		public void SetFloat(string name, float value) => _parameters[name] = value;
		public float GetFloat(string name) => _parameters.TryGetValue(name, out object v) && v is float f ? f : 0f;
		public void SetInteger(string name, int value) => _parameters[name] = value;
		public int GetInteger(string name) => _parameters.TryGetValue(name, out object v) && v is int i ? i : 0;
		public void Play(string stateName) => CurrentState = stateName;
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
	}
}
