/*
 * Keeps one cached SocialDataContainer between callers and PlayerPrefsSaver. ReadData or Clear
 * must run before the other methods, because they use _container directly. Every save method first
 * updates the cache and then writes the whole container back.
 */
using System.Collections.Generic;
using UnityEngine;

public class SocialDataSaver
{
	private SocialDataContainer _container;

	public void ReadData()
	{
		_container = PlayerPrefsSaver.ReadSocialDataContainer();
	}
	
	public void GetSocialData(out List<FriendProgress> fProgress, out List<SocialProfile> appFriends, out List<SocialProfile> invFriends)
	{
		// The lists are new copies, so changing them leaves the cache untouched until
		// SaveSocialData is called.
		fProgress   = new List<FriendProgress>(_container.FriendsProgress);
		appFriends  = new List<SocialProfile>(_container.AppFriends);
		invFriends  = new List<SocialProfile>(_container.InvitableFriends);
	}

	public void SaveSocialData(List<FriendProgress> fProgress, List<SocialProfile> appFriends, List<SocialProfile> invFriends)
	{
		_container.FriendsProgress      = fProgress.ToArray();
		_container.AppFriends           = appFriends.ToArray();
		_container.InvitableFriends     = invFriends.ToArray();
		
		PlayerPrefsSaver.WriteSocialDataContainer(_container);
	}

	public void SaveFriendsScore(FriendsLevelScore score)
	{
		// Season and Level are used directly as indices. Values outside 0–166 or 0–19 throw
		// IndexOutOfRangeException.
		_container.FriendsScore[score.Season, score.Level] = score;
		PlayerPrefsSaver.WriteSocialDataContainer(_container);
	}

	public FriendsLevelScore[,] GetFriendsScore()
	{
		// This returns the cached grid itself. Edits to it change the cache but are stored only on
		// the next write.
		return _container.FriendsScore;
	}

	public SocialProfile GetUserProfile()
	{
		if (_container.UserProfile == null)
			return null;

		// A profile with an empty Uid counts as no profile.
		if (string.IsNullOrEmpty(_container.UserProfile.Uid))
			return null;
		
		return _container.UserProfile;
	}

	public void SaveUserProfile(SocialProfile profile)
	{
		if (profile == null)
			return;

		_container.UserProfile = profile;
		PlayerPrefsSaver.WriteSocialDataContainer(_container);
	}

	public void Clear()
	{
		PlayerPrefsSaver.ClearSocialDataContainer();
		// Clear installs a fresh empty container, so later calls work without calling ReadData
		// first.
		_container = new SocialDataContainer();
	}
}
