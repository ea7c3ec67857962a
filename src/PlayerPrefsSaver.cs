using System;
using UnityEngine;

/// <summary>
/// Keeps the player's data, options, social and viral data in PlayerPrefs, each as its own JSON
/// string. A missing entry reads as a new object; an entry that can't be read is logged, reads as
/// a new object and sets UserDataHolder.playerPrefsFailure.
/// </summary>
public static class PlayerPrefsSaver
{
	private const string USER_DATA_KEY = "user_data";
	private const string USER_OPTIONS_KEY = "user_options";
	private const string SOCIAL_DATA_KEY = "social_data";
	private const string SOCIAL_DATA_CONTAINER_KEY = "social_data_container";
	private const string VIRAL_DATA_KEY = "viral_data";

	/// <summary>
	/// A key holding an empty string still counts as saved data.
	/// </summary>
	public static bool IsHaveUserData()
	{
		return PlayerPrefs.HasKey(USER_DATA_KEY);
	}

	public static UserData ReadUserData()
	{
		// The failure flag is only ever set here, never cleared, and a corrupt entry stays in
		// PlayerPrefs until the next write replaces it.
		UserData data = new UserData();
		if (IsHaveUserData())
		{
			try
			{
				data.ReadFormJson(PlayerPrefs.GetString(USER_DATA_KEY));
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				UserDataHolder.playerPrefsFailure = true;
				// A new object replaces the one that threw, since ReadFormJson may have filled
				// some fields before failing.
				data = new UserData();
			}
		}

		return data;
	}

	public static void WriteUserData(UserData data)
	{
		Write(USER_DATA_KEY, data.ToJsonString());
	}

	public static UserOptions ReadUserOptions()
	{
		UserOptions options = new UserOptions();
		if (PlayerPrefs.HasKey(USER_OPTIONS_KEY))
		{
			try
			{
				options.ReadFromJson(PlayerPrefs.GetString(USER_OPTIONS_KEY));
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				UserDataHolder.playerPrefsFailure = true;
				options = new UserOptions();
			}
		}

		return options;
	}

	public static void WriteUserOptions(UserOptions options)
	{
		Write(USER_OPTIONS_KEY, options.ToJsonString());
	}

	public static SocialData ReadSocialData()
	{
		SocialData data = new SocialData();
		if (PlayerPrefs.HasKey(SOCIAL_DATA_KEY))
		{
			try
			{
				// Unlike the other entries, social data goes through a JsonObject.JSON parse
				// before ReadFromJson, inside the same try.
				data.ReadFromJson(new JsonObject.JSON(PlayerPrefs.GetString(SOCIAL_DATA_KEY)));
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				UserDataHolder.playerPrefsFailure = true;
				data = new SocialData();
			}
		}

		return data;
	}

	public static void WriteSocialData(SocialData data)
	{
		Write(SOCIAL_DATA_KEY, data.ToJsonString());
	}

	public static SocialDataContainer ReadSocialDataContainer()
	{
		SocialDataContainer container = new SocialDataContainer();
		if (PlayerPrefs.HasKey(SOCIAL_DATA_CONTAINER_KEY))
		{
			try
			{
				container.ReadFromJson(PlayerPrefs.GetString(SOCIAL_DATA_CONTAINER_KEY));
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				UserDataHolder.playerPrefsFailure = true;
				container = new SocialDataContainer();
			}
		}

		return container;
	}

	public static void WriteSocialDataContainer(SocialDataContainer container)
	{
		Write(SOCIAL_DATA_CONTAINER_KEY, container.ToJsonString());
	}

	public static void ClearSocialDataContainer()
	{
		// Saving at once keeps the removal even if the app is killed before Unity's own save on
		// quit.
		PlayerPrefs.DeleteKey(SOCIAL_DATA_CONTAINER_KEY);
		PlayerPrefs.Save();
	}

	public static ViralDataModel.ViralData ReadViralData()
	{
		ViralDataModel.ViralData data = new ViralDataModel.ViralData();
		if (PlayerPrefs.HasKey(VIRAL_DATA_KEY))
		{
			try
			{
				data.ReadFromJson(PlayerPrefs.GetString(VIRAL_DATA_KEY));
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				UserDataHolder.playerPrefsFailure = true;
				data = new ViralDataModel.ViralData();
			}
		}

		return data;
	}

	public static void WriteViralData(ViralDataModel.ViralData data)
	{
		Write(VIRAL_DATA_KEY, data.ToJsonString());
	}

	private static void Write(string key, string json)
	{
		PlayerPrefs.SetString(key, json);
		// Every write is flushed to disk at once, so each call costs a full PlayerPrefs save.
		PlayerPrefs.Save();
	}
}
