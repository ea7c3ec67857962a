// Stand-in for the Unity engine's assets and their loading: Resources.Load (text files from
// AppContext.BaseDirectory/Resources become TextAssets, trying the name as given and with .txt,
// .json, .bytes, .xml; fonts and other art are blank placeholders, since no art is shipped),
// TextAsset, Texture/Texture2D, Font, Material, Shader, AudioClip, AssetBundle.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public enum TextureFormat
	{
		RGB24 = 3,
	}

	public class TextAsset : Object
	{
		private readonly byte[] _bytes;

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

		public override string ToString() => text;
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	/// <summary>A blank texture (no pixels); LoadImage keeps the image bytes and reads the size
	/// from a PNG or JPEG header.</summary>
	public class Texture2D : Texture
	{
		private byte[] _image;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGB24, false)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
		}

		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length < 24)
			{
				return false;
			}
			_image = data;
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

		/// <summary>No image codec here: the image bytes the texture was loaded from (none for a
		/// texture that was never loaded).</summary>
		public byte[] EncodeToJPG(int quality) => _image ?? new byte[0];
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
				name = source.name;
			}
		}

		public Shader shader { get; set; }
		public Texture mainTexture { get; set; }
	}

	public class Font : Object
	{
		private Material _material;

		public Material material => _material ?? (_material = new Material((Shader)null) { name = name });
	}

	public class AudioClip : Object
	{
	}

	/// <summary>Unity's asset bundles can't be read here: LoadAsset finds nothing.</summary>
	public class AssetBundle : Object
	{
		public Object LoadAsset(string name) => null;

		public void Unload(bool unloadAllLoadedObjects)
		{
		}
	}

	public static class Resources
	{
		private static readonly string[] TextExtensions = { "", ".txt", ".json", ".bytes", ".xml" };

		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

		/// <summary>
		/// A TextAsset from the Resources folder beside the program (null when the file is missing,
		/// as in Unity); for an art type (Font, ...) a blank placeholder named like the path.
		/// </summary>
		public static Object Load(string path, Type type)
		{
			if (type == typeof(TextAsset))
			{
				string basePath = Path.Combine(AppContext.BaseDirectory, "Resources", path);
				foreach (string ext in TextExtensions)
				{
					if (File.Exists(basePath + ext))
					{
						return new TextAsset(File.ReadAllBytes(basePath + ext)) { name = Path.GetFileName(path) };
					}
				}
				return null;
			}
			var asset = (Object)Activator.CreateInstance(type);
			asset.name = Path.GetFileName(path);
			return asset;
		}

		/// <summary>Done at once: nothing is held that could be unloaded.</summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			var op = new AsyncOperation();
			op.Finish();
			return op;
		}
	}
}
