// Stand-in for the Unity engine's built-in components that the files use: Renderer/MeshRenderer,
// TextMesh (its text is what the host's "show" prints), Camera, AudioSource, ParticleSystem (the
// legacy Emit(Particle) API), Animator, Collider/BoxCollider. Nothing is drawn or played: they
// keep the state the game sets and reads, and a record of what was played, emitted or triggered.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	// Only copied from one TextMesh to another by the files.
	public enum TextAnchor
	{
	}

	public enum TextAlignment
	{
	}

	public class Renderer : Component
	{
		private Material _material;

		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }

		/// <summary>This renderer's own material (made on first use, as Unity instances it).</summary>
		public Material material
		{
			get { return _material ?? (_material = new Material(sharedMaterial)); }
			set { _material = value; }
		}

		public Material sharedMaterial { get; set; }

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
		public TextAnchor anchor { get; set; }
		public TextAlignment alignment { get; set; }
		public float characterSize { get; set; } = 1f;
		public float lineSpacing { get; set; } = 1f;
	}

	/// <summary>Only handed to tk2d camera anchors by the files.</summary>
	public class Camera : Behaviour
	{
	}

	public class AudioSource : Behaviour
	{
		public bool mute { get; set; }

		/// <summary>The clips played, in order (nothing is heard here).</summary>
		public readonly List<AudioClip> Played = new List<AudioClip>();

		public void PlayOneShot(AudioClip clip)
		{
			Played.Add(clip);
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
			public float rotation { get; set; }
			public Color color { get; set; }
			public float startLifetime { get; set; }
			public float remainingLifetime { get; set; }
		}

		public float startLifetime { get; set; } = 1f;
		public float startSize { get; set; } = 1f;
		public float startSpeed { get; set; } = 5f;
		public float startRotation { get; set; }
		public Color startColor { get; set; } = Color.white;

		/// <summary>The particles emitted, in order (nothing is drawn here).</summary>
		public readonly List<Particle> Emitted = new List<Particle>();

		public void Emit(Particle particle)
		{
			Emitted.Add(particle);
		}
	}

	/// <summary>Keeps the parameters the game sets (there is no state machine here).</summary>
	public class Animator : Behaviour
	{
		private readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();

		/// <summary>The triggers set, in order.</summary>
		public readonly List<string> Triggers = new List<string>();

		public void SetTrigger(string name) => Triggers.Add(name);
		public void SetBool(string name, bool value) => _bools[name] = value;
		public bool GetBool(string name) => _bools.TryGetValue(name, out bool v) && v;
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class BoxCollider : Collider
	{
	}
}
