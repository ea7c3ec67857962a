using System.Linq;
using UnityEngine;

/// <summary>
/// Base of the windows about one level (start and win): header, score, stars and the friends top
/// of that level.
/// </summary>
public class BaseLevelWindow : BaseWindow
{
	public tk2dUIItem CloseButton;

	[SerializeField]
	protected TextMeshController _headerTextMesh;

	public TextMeshController scoreText;

	public tk2dSprite[] Stars;

	[SerializeField]
	private EllaVexStart _ellaVex;

	protected int _season;

	protected int _level;

	protected SocialWorker _socialWorker;

	protected virtual void OnEnable()
	{
		_socialWorker = AppController.GetInstance().SocialWorker;
		CloseButton.OnClickUIItem += OnCloseButtonPressed;
		_socialWorker.OnFriendScoreRecieved += OnFriendScoreRecieved;
	}

	protected virtual void OnDisable()
	{
		CloseButton.OnClickUIItem -= OnCloseButtonPressed;
		_socialWorker.OnFriendScoreRecieved -= OnFriendScoreRecieved;
	}

	protected virtual void OnCloseButtonPressed(tk2dUIItem obj)
	{
		OnWindowClose();
	}

	protected void RefreshEllaVex()
	{
		InitEllaVex(_ellaVex, _season, _level);
	}

	/// <summary>
	/// Fills a friends top of one level: the player first, then the friends' scores that the
	/// social worker has for this level.
	/// </summary>
	public static void InitEllaVex(EllaVexController ellaVex, int season, int level)
	{
		SocialWorker socialWorker = AppController.GetInstance().SocialWorker;
		EllaVexPersonData player = new EllaVexPersonData();
		player.Name = string.Empty;
		SocialProfile profile = socialWorker.GetCurrentSocialProfile();
		if (profile != null)
		{
			player.Name = profile.FirstName;
			player.PictureUrl = profile.PictureUrl;
			player.Id = profile.Uid;
		}
		player.Score = UserDataHolder.GetScoreForLevel(season, level);

		EllaVexPersonData[] others = null;
		FriendsLevelScore friendsScore = socialWorker.GetCachedFriendsScore(season, level);
		if (friendsScore != null && friendsScore.Friends != null)
		{
			others = friendsScore.GetEllaVexPersonData().ToArray();
		}
		ellaVex.Init(player, others);
	}

	/// <summary>
	/// Shows the first <paramref name="stars"/> star sprites and hides the rest.
	/// </summary>
	protected void RefreshStarsGraphics(int stars)
	{
		for (int i = 0; i < Stars.Length; i++)
		{
			Stars[i].gameObject.SetActive(i < stars);
		}
	}

	private void OnFriendScoreRecieved(FriendsLevelScore score)
	{
		if (score.Season == _season && score.Level == _level)
		{
			RefreshEllaVex();
		}
	}
}
