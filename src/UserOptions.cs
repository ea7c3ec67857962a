using System;
using UnityEngine;

/// <summary>
/// Player's settings: language, music and sound. Saved by PlayerPrefsSaver as one JSON string.
/// </summary>
public class UserOptions
{
	public LangType Language;
	public bool Music;
	public bool Sound;

	private const string LANGUAGE_KEY = "language";
	private const string MUSIC_KEY = "music";
	private const string SOUND_KEY = "sound";

	/// <summary>
	/// A first start takes the system language and has music and sound on.
	/// </summary>
	public UserOptions()
	{
		Language = LangManager.ChooseDefaultLanguage(Application.systemLanguage);
		Music = true;
		Sound = true;
	}

	public string ToJsonString()
	{
		JsonObject.JSON json = new JsonObject.JSON();
		json.fields.Add(LANGUAGE_KEY, (int)Language);
		json.fields.Add(MUSIC_KEY, Music);
		json.fields.Add(SOUND_KEY, Sound);
		return json.serialized;
	}

	/// <summary>
	/// A language number that LangType doesn't know keeps the default language.
	/// </summary>
	public void ReadFromJson(string inputJson)
	{
		JsonObject.JSON json = new JsonObject.JSON(inputJson);
		int language = json.ToInt(LANGUAGE_KEY);
		if (Enum.IsDefined(typeof(LangType), language))
		{
			Language = (LangType)language;
		}
		Music = json.ToBoolean(MUSIC_KEY);
		Sound = json.ToBoolean(SOUND_KEY);
	}
}
