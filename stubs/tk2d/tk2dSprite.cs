// Stand-in for the 2D Toolkit (tk2d) sprites: tk2dBaseSprite, tk2dSprite, tk2dSlicedSprite,
// tk2dClippedSprite, the sprite collections (tk2dSpriteCollectionData, tk2dSpriteCollectionSize,
// tk2dSpriteDefinition) and tk2dSystem.LoadResourceByName. The art is missing, so a sprite only
// keeps what is set: the sprite name (CurrentSprite.name, which the host's `show` prints),
// collection, color, scale, and the sliced/clipped sizes. A blank collection holds every sprite
// name asked of it.
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteDefinition
{
	public string name;
}

public class tk2dSpriteCollectionSize
{
}

public class tk2dSpriteCollectionData : MonoBehaviour
{
	public Material[] materials = new Material[] { new Material((Shader)null) };

	private readonly List<string> _spriteNames = new List<string>();

	/// <summary>The sprite name at an index; an index the collection never named reads as the
	/// index itself.</summary>
	internal string GetSpriteName(int id)
	{
		return id >= 0 && id < _spriteNames.Count ? _spriteNames[id] : id.ToString();
	}

	internal int GetSpriteId(string spriteName)
	{
		int id = _spriteNames.IndexOf(spriteName);
		if (id < 0)
		{
			_spriteNames.Add(spriteName);
			id = _spriteNames.Count - 1;
		}
		return id;
	}
}

public static class tk2dSystem
{
	private static readonly Dictionary<string, Component> _loaded = new Dictionary<string, Component>();

	/// <summary>
	/// A named resource as an asset: a blank object of that name, kept inactive and across scenes
	/// like a loaded asset, and handed out again while it lives.
	/// </summary>
	public static T LoadResourceByName<T>(string name) where T : Component
	{
		Component loaded;
		string key = typeof(T).Name + "/" + name;
		if (_loaded.TryGetValue(key, out loaded) && loaded != null)
			return (T)loaded;
		var go = new GameObject(name);
		go.SetActive(false);
		Object.DontDestroyOnLoad(go);
		T result = go.AddComponent<T>();
		_loaded[key] = result;
		return result;
	}
}

[RequireComponent(typeof(MeshRenderer))]
public class tk2dBaseSprite : MonoBehaviour
{
	private string _spriteName = string.Empty;

	public Color color { get; set; } = Color.white;

	public Vector3 scale { get; set; } = Vector3.one;

	/// <summary>The collection given with SetSprite or made by CreateFromTexture; null before.</summary>
	public tk2dSpriteCollectionData Collection { get; private set; }

	/// <summary>The sprite shown now; its name is "" until a sprite is set.</summary>
	public tk2dSpriteDefinition CurrentSprite
	{
		get { return new tk2dSpriteDefinition { name = _spriteName }; }
	}

	public bool SetSprite(string spriteName)
	{
		if (Collection != null)
			Collection.GetSpriteId(spriteName);
		_spriteName = spriteName;
		return true;
	}

	public bool SetSprite(tk2dSpriteCollectionData newCollection, int spriteId)
	{
		Collection = newCollection;
		_spriteName = newCollection != null ? newCollection.GetSpriteName(spriteId) : spriteId.ToString();
		return true;
	}

	public bool SetSprite(tk2dSpriteCollectionData newCollection, string spriteName)
	{
		Collection = newCollection;
		return SetSprite(spriteName);
	}
}

public class tk2dSprite : tk2dBaseSprite
{
	/// <summary>
	/// A new object with a tk2dSprite showing the texture: its own one-sprite collection (on a
	/// separate object, as tk2d makes it) holds a sprite named after the texture.
	/// </summary>
	public static GameObject CreateFromTexture(Texture texture, tk2dSpriteCollectionSize size, Rect uvRect, Vector2 anchor)
	{
		string spriteName = texture != null && !string.IsNullOrEmpty(texture.name) ? texture.name : "texture";
		var collection = new GameObject("SpriteFromTexture").AddComponent<tk2dSpriteCollectionData>();
		collection.GetSpriteId(spriteName);
		var go = new GameObject("SpriteFromTexture");
		var sprite = go.AddComponent<tk2dSprite>();
		sprite.SetSprite(collection, 0);
		return go;
	}
}

public class tk2dSlicedSprite : tk2dBaseSprite
{
	/// <summary>Size of the sliced sprite in pixels.</summary>
	public Vector2 dimensions { get; set; }
}

public class tk2dClippedSprite : tk2dBaseSprite
{
	private Vector2 _clipBottomLeft = Vector2.zero;

	/// <summary>Top right corner of the shown part, in 0..1 of the sprite.</summary>
	public Vector2 clipTopRight { get; set; } = Vector2.one;

	/// <summary>The shown part as a rect in 0..1 of the sprite: the same as the two corners.</summary>
	public Rect ClipRect
	{
		get { return new Rect(_clipBottomLeft.x, _clipBottomLeft.y, clipTopRight.x - _clipBottomLeft.x, clipTopRight.y - _clipBottomLeft.y); }
		set
		{
			_clipBottomLeft = new Vector2(value.x, value.y);
			clipTopRight = new Vector2(value.x + value.width, value.y + value.height);
		}
	}
}
