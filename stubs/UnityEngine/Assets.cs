// Stand-in for the Unity engine's assets and their loading: Resources.Load (text files from
// AppContext.BaseDirectory/Resources become TextAssets, trying the name as given and with .txt,
// .json, .bytes, .xml; textures, fonts, audio and other art are blank placeholders, since no art
// is shipped), TextAsset, Texture/Texture2D, Font, Material, Shader, AudioClip, AssetBundle.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
	}

	public enum FilterMode
	{
		Point,
		Bilinear,
		Trilinear,
	}

	public class TextAsset : Object
	{
		private readonly byte[] _bytes;

		public TextAsset() : this("") { }

		public TextAsset(string text)
		{
			_bytes = Encoding.UTF8.GetBytes(text ?? "");
		}

		internal TextAsset(byte[] bytes)
		{
			_bytes = bytes;
		}

		/// <summary>The file as UTF-8 text (a leading byte order mark dropped).</summary>
		public string text
		{
			get
			{
				string s = Encoding.UTF8.GetString(_bytes);
				return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
			}
		}

		public byte[] bytes => _bytes;
		public override string ToString() => text;
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}

	/// <summary>A blank texture (no pixels); LoadImage keeps the image bytes and reads the size
	/// from a PNG or JPEG header.</summary>
	public class Texture2D : Texture
	{
		public TextureFormat format { get; private set; } = TextureFormat.RGBA32;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
			this.format = format;
		}

		public byte[] RawData { get; private set; }

		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length < 24)
			{
				return false;
			}
			RawData = data;
			if (data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
			{
				width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
				return true;
			}
			if (data[0] == 0xFF && data[1] == 0xD8)
			{
				for (int i = 2; i + 8 < data.Length; )
				{
					if (data[i] != 0xFF)
					{
						return false;
					}
					byte marker = data[i + 1];
					int length = (data[i + 2] << 8) | data[i + 3];
					if (marker >= 0xC0 && marker <= 0xC3)
					{
						height = (data[i + 5] << 8) | data[i + 6];
						width = (data[i + 7] << 8) | data[i + 8];
						return true;
					}
					i += 2 + length;
				}
			}
			return false;
		}

		// No image codec here: the encoders give back the image bytes the texture was loaded from
		// (none for a texture that was never loaded).
		public byte[] EncodeToPNG() => RawData ?? new byte[0];
		public byte[] EncodeToJPG() => RawData ?? new byte[0];
		public byte[] EncodeToJPG(int quality) => RawData ?? new byte[0];

		public void Apply()
		{
		}
	}

	public class Shader : Object
	{
		/// <summary>Null when the shader is not in the build: here none is.</summary>
		public static Shader Find(string name) => null;
	}

	public class Material : Object
	{
		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			if (source != null)
			{
				shader = source.shader;
				mainTexture = source.mainTexture;
				color = source.color;
				name = source.name;
			}
		}

		public Shader shader { get; set; }
		public Texture mainTexture { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class Font : Object
	{
		private Material _material;

		public Material material
		{
			get { return _material ?? (_material = new Material((Shader)null) { name = name }); }
			set { _material = value; }
		}

		public int fontSize { get; set; }
	}

	public class AudioClip : Object
	{
		public float length { get; set; }
	}

	public class Sprite : Object
	{
	}

	/// <summary>Unity's asset bundles can't be read here: LoadAsset finds nothing.</summary>
	public class AssetBundle : Object
	{
		public Object LoadAsset(string name) => null;
		public T LoadAsset<T>(string name) where T : Object => null;
		public void Unload(bool unloadAllLoadedObjects)
		{
		}
	}

	public static class Resources
	{
		private static readonly string[] TextExtensions = { "", ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml" };

		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

		/// <summary>
		/// A TextAsset from the Resources folder beside the program (null when the file is missing,
		/// as in Unity); for an art type a blank placeholder named like the path.
		/// </summary>
		public static Object Load(string path, Type type)
		{
			if (type == typeof(TextAsset) || type == typeof(Object))
			{
				string file = FindFile(path);
				if (file != null)
				{
					return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(path) };
				}
				return null;
			}
			string assetName = Path.GetFileName(path);
			if (type == typeof(Texture2D) || type == typeof(Texture))
			{
				return new Texture2D(2, 2) { name = assetName };
			}
			if (type == typeof(GameObject))
			{
				// A prefab is not written here: a blank, inactive object to instantiate.
				var go = new GameObject(assetName);
				go.SetActiveSilently(false);
				return go;
			}
			if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract && !typeof(Component).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
			{
				var asset = (Object)Activator.CreateInstance(type);
				asset.name = assetName;
				return asset;
			}
			return null;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			string dir = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			if (typeof(T) != typeof(TextAsset) || !Directory.Exists(dir))
			{
				return new T[0];
			}
			return Directory.GetFiles(dir).OrderBy(f => f).Select(f => (T)(Object)new TextAsset(File.ReadAllBytes(f)) { name = Path.GetFileNameWithoutExtension(f) }).ToArray();
		}

		private static string FindFile(string path)
		{
			string basePath = Path.Combine(AppContext.BaseDirectory, "Resources", path.Replace('\\', '/'));
			foreach (string ext in TextExtensions)
			{
				if (File.Exists(basePath + ext))
				{
					return basePath + ext;
				}
			}
			return null;
		}

		/// <summary>Done at once: nothing is held that could be unloaded.</summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			var op = new AsyncOperation();
			op.Finish();
			return op;
		}

		public static void UnloadAsset(Object asset)
		{
		}
	}
}
