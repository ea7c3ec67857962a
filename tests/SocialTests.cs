// Social jobs through the SocialWorker that the game creates, with the game server and OK picture
// stand-ins running: login with sync, a logout, the chosen network, friends' scores and pictures
// for a level, a failed login, a share, the login reason, an invite's achievements.
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using Xunit;

public class SocialTests : IDisposable
{
	/// <summary>
	/// xUnit builds a new instance for each test, so the game and avatar servers start before each
	/// test and Dispose stops them after it.
	/// </summary>
	public SocialTests()
	{
		var config = new JsonObject.JSON(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Configuration.json")));
		Servers.GameServer.Start(config.ToInt("game_server_port"));
		Servers.AvatarServer.Start();
	}

	public void Dispose()
	{
		Servers.GameServer.Stop();
		Servers.AvatarServer.Stop();
	}

	/// <summary>
	/// Waits up to 60 seconds of both game and clock time for the callback, and fails the test if
	/// none comes.
	/// </summary>
	private static LoginResponse Login(SocialWorker socialWorker, SocialNetworkType type)
	{
		LoginResponse result = null;
		socialWorker.Login(type, r => result = r);
		Assert.True(TestSupport.RunUntil(() => result != null, 60f), "no login answer");
		return result;
	}

	/// <summary>
	/// Presses the open window's ask button until the request is reported; the OK stand-in logs the
	/// dialog's recipients, the friends who play.
	/// </summary>
	private static void AskPlayingFriends(SocialWorker socialWorker, Func<bool> reported)
	{
		// Console.Error is captured while clicking and waiting, so the dialog's log line falls
		// inside the capture.
		string log = TestSupport.Logged(() =>
		{
			TestSupport.Click("AskButton");
			Assert.True(TestSupport.RunUntil(reported), "no request");
		});
		// Recipients must match the app friends' Uids in list order, joined by commas: for Uids a
		// and b the log needs "[OK] dialog sent to a,b".
		Assert.Contains("[OK] dialog sent to " + string.Join(",", socialWorker.Get50AppFriends().Select(f => f.Uid)), log);
	}

	/// <summary>
	/// Another device of the same player (or a friend) syncing one level's result to the server.
	/// </summary>
	private static void SyncFromAnotherDevice(string ppid, int season, int level, int score, int stars)
	{
		var message = new AuthenticationMessage();
		message.@params.type = "ok_mobile";
		message.@params.ppid = ppid;
		// The array gets season + 1 slots so that index season exists; for season 1 that is two
		// slots, with only slot 1 filled and slot 0 left null.
		message.@params.seasons = new ServerDataModel.LevelsComplete[season + 1];
		message.@params.seasons[season] = new ServerDataModel.LevelsComplete();
		message.@params.seasons[season].levels[level] = new ServerDataModel.Level { score = score, stars = stars };

		var config = new JsonObject.JSON(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Configuration.json")));
		// Host and port come from Configuration.json; the using blocks close the connection after
		// this one request and reply.
		using (var client = new TcpClient(config.ToString("game_server_host"), config.ToInt("game_server_port")))
		using (var stream = client.GetStream())
		using (var writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true })
		using (var reader = new StreamReader(stream))
		{
			writer.WriteLine(message.ToJsonString());
			// Reads one reply line and requires it to report success before the caller goes on.
			Assert.Contains("\"success\":true", reader.ReadLine());
		}
	}

	[Fact]
	public void LoginSyncsProgressWithServer()
	{
		var app = TestSupport.Start();
		var socialWorker = app.SocialWorker;

		var first = Login(socialWorker, SocialNetworkType.OK);
		// The first login takes the reward and opens the success window; the profile Uid matches
		// the response's UserId and is later used as the ppid.
		Assert.Equal(10, first.Code);
		Assert.True(first.IsTakeReward);
		Assert.NotNull(TestSupport.FindActive("AuthSucessWindow"));
		Assert.Equal(SocialNetworkType.OK, socialWorker.GetCurrentType());
		Assert.True(socialWorker.IsLogined());
		string uid = socialWorker.GetCurrentSocialProfile().Uid;
		Assert.Equal(first.UserId, uid);

		// A result synced from elsewhere comes down at the next login; no second reward.
		var loggedOut = false;
		socialWorker.Logout(() => loggedOut = true);
		Assert.True(TestSupport.RunUntil(() => loggedOut));
		Assert.False(socialWorker.IsLogined());
		// While logged out, level 4 of season 0 gets 1234 points and 2 stars on the server;
		// locally it still has 0.
		SyncFromAnotherDevice(uid, 0, 4, 1234, 2);
		Assert.Equal(0, UserDataHolder.GetScoreForLevel(0, 4));

		// The second login gives no reward again, and the server's score and stars for the level
		// are now stored locally.
		var second = Login(socialWorker, SocialNetworkType.OK);
		Assert.Equal(10, second.Code);
		Assert.False(second.IsTakeReward);
		Assert.Equal(1234, UserDataHolder.GetScoreForLevel(0, 4));
		Assert.Equal(2, UserDataHolder.GetStarsForLevel(0, 4));
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void LogoutForgetsTheFriendsScoresAndKeepsTheMermaidHelper()
	{
		var app = TestSupport.Start();
		var socialWorker = app.SocialWorker;
		Assert.Equal(10, Login(socialWorker, SocialNetworkType.OK).Code);
		FriendsLevelScore received = null;
		socialWorker.OnFriendScoreRecieved += s => received = s;
		// Scores for season 1, level 3 are fetched so that there is something for the logout to
		// forget.
		socialWorker.GetFriendsScore(1, 3);
		Assert.True(TestSupport.RunUntil(() => received != null, 60f), "no friends' scores");

		var loggedOut = false;
		socialWorker.Logout(() => loggedOut = true);
		Assert.True(TestSupport.RunUntil(() => loggedOut));
		// After logout the first friend helper falls back to the mermaid helper.
		Assert.Equal(ViralController.MERMAID_HELPER, ViralController.GetFirendHelper(0));

		// The next login saves the social data again, without the scores of before the logout.
		Assert.Equal(10, Login(socialWorker, SocialNetworkType.OK).Code);
		// A restart on the same data folder: Start without fresh data resets the engine but keeps
		// GAME_DATA_DIR, so only what was saved survives.
		app = TestSupport.Start(freshData: false);
		Assert.Null(app.SocialWorker.GetCachedFriendsScore(1, 3));
		Assert.Equal(ViralController.MERMAID_HELPER, ViralController.GetFirendHelper(0));
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void ASecondSyncCallLeavesTheRunningSyncToFinish()
	{
		var app = TestSupport.Start();
		Assert.Equal(10, Login(app.SocialWorker, SocialNetworkType.OK).Code);

		// The next start syncs with the server at once.
		Engine.Reset();
		var socialWorker = new GameObject("AppController").AddComponent<AppController>().SocialWorker;
		bool? synced = null;
		socialWorker.OnSyncFinished += ok => synced = ok;
		// A second call while the first sync runs: the sync is still marked started, the worker is
		// not ready, and nothing has been reported yet.
		socialWorker.StartSyncroinzation();
		Assert.True(socialWorker.IsSyncStarted());
		Assert.False(socialWorker.IsReady());
		Assert.Null(synced);

		// When the answer comes it reports success, the sync is no longer marked started, and the
		// worker is ready again.
		Assert.True(TestSupport.RunUntil(() => synced != null, 60f), "no sync answer");
		Assert.True(synced);
		Assert.False(socialWorker.IsSyncStarted());
		Assert.True(socialWorker.IsReady());
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void OkLoginFromTheStartWindowIsKeptAsTheChosenNetwork()
	{
		TestSupport.Start();
		// OKbutton is the start window's button; the login may take up to 60 seconds.
		TestSupport.Click("OKbutton");
		Assert.True(TestSupport.RunUntil(() => TestSupport.FindActive("AuthSucessWindow") != null, 60f), "no login");

		// The restart on the saved data shows the chosen network was kept, and the level start
		// window's second social button shows the OK_Long sprite.
		TestSupport.Start(freshData: false);
		Assert.Equal(SocialNetworkType.OK, UserDataHolder.ChosenNetwork);
		var window = UnityEngine.Object.FindObjectOfType<LevelStartWindow>();
		Assert.Equal("OK_Long", window.FBbutton2.transform.Find("Sprite").GetComponent<tk2dSprite>().CurrentSprite.name);
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void BuyLivesWindowAsksThePlayingFriendsForALifeOnceADay()
	{
		var app = TestSupport.Start();
		TestSupport.Click("TakeButton");
		TestSupport.Click("OkButton");
		Assert.Equal(10, Login(app.SocialWorker, SocialNetworkType.OK).Code);
		TestSupport.Click("_mainButton");
		// Five StartBattle calls from a fresh start leave 0 lives (as WindowsTests checks), so the
		// play button below opens the buy-lives window.
		for (int i = 0; i < 5; i++)
		{
			UserDataHolder.StartBattle();
		}
		TestSupport.Click("playButton");
		// The request counts as reported once no further live request may be sent today.
		AskPlayingFriends(app.SocialWorker, () => !ViralController.IsCanSendLiveRequest());

		// The same day the window, opened again from the map, offers no ask.
		TestSupport.Click("CloseButton");
		Assert.True(TestSupport.RunUntil(() => TestSupport.FindActive("playButton") != null, 3f), "no level start window");
		TestSupport.Click("playButton");
		Assert.True(app.WindowsController.IsWindowTypeActive(WindowType.BuyLives));
		Assert.Null(TestSupport.FindActive("AskButton"));
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void EndMovesWindowAsksThePlayingFriendsForMovesOnceALevel()
	{
		var app = TestSupport.Start();
		Assert.Equal(10, Login(app.SocialWorker, SocialNetworkType.OK).Code);
		TestSupport.Click("playButton");
		Assert.True(TestSupport.RunUntil(() => UnityEngine.Object.FindObjectOfType<FieldWindowsHelper>() != null), "no level");

		// As the task controller shows it when the moves run out.
		var windows = UnityEngine.Object.FindObjectOfType<FieldWindowsHelper>();
		// Shown with the task controller's price and move count and 0 as the third argument; the
		// result callback is ignored.
		windows.ShowEndMovesWindow(TaskController.BOUGHT_MOVES_PRICE, TaskController.BOUGHT_MOVES, 0, r => { });
		TestSupport.Run(TestSupport.Step);
		AskPlayingFriends(app.SocialWorker, () => !ViralController.IsCanSendStepsRequest());

		TestSupport.Click("CloseButton");
		// Shown again with 1 as the third argument, and this time the window must offer no ask
		// button.
		windows.ShowEndMovesWindow(TaskController.BOUGHT_MOVES_PRICE, TaskController.BOUGHT_MOVES, 1, r => { });
		TestSupport.Run(TestSupport.Step);
		Assert.Null(TestSupport.FindActive("AskButton"));
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void LoginStartedByAWallPostReportsItsReason()
	{
		var app = TestSupport.Start();
		bool? posted = null;
		app.SocialWorker.OnPostFinished += (ok, data) => posted = ok;
		// No login exists yet; one frame after the post an OKButton is pressed (not the start
		// window's OKbutton, since Click matches names exactly), which sets the login reason to
		// other and lets the post finish.
		app.SocialWorker.PostWall(new PostWallData("message", "http://ok.ru/game/gardengame", PostWallPictures.GetEllavexOKPost()));
		TestSupport.Run(TestSupport.Step);

		TestSupport.Click("OKButton");
		Assert.Equal("other", app.SocialWorker.GetAuthDockingString());
		Assert.True(TestSupport.RunUntil(() => posted != null, 60f), "no post answer");
		Assert.True(posted);
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void FriendsScoresForLevelComeFromServer()
	{
		var app = TestSupport.Start();
		var socialWorker = app.SocialWorker;
		Assert.Equal(10, Login(socialWorker, SocialNetworkType.OK).Code);

		var friends = socialWorker.Get50AppFriends();
		// Needs at least two app friends on the OK test account, and fails here otherwise.
		Assert.True(friends.Count >= 2, "the OK test user needs app friends");
		SyncFromAnotherDevice(friends[0].Uid, 1, 3, 700, 3);
		// The second friend's result is for level 2, not 3, so the reply for level 3 must list
		// only the first friend, with 700.
		SyncFromAnotherDevice(friends[1].Uid, 1, 2, 900, 3);

		FriendsLevelScore received = null;
		socialWorker.OnFriendScoreRecieved += s => received = s;
		socialWorker.GetFriendsScore(1, 3);
		Assert.True(TestSupport.RunUntil(() => received != null, 60f), "no friends' scores");

		Assert.Equal(1, received.Season);
		Assert.Equal(3, received.Level);
		var friend = Assert.Single(received.Friends);
		Assert.Equal(friends[0].Uid, friend.profile.Uid);
		Assert.Equal(700, friend.Score);
		// The cache holds the same object that the event delivered.
		Assert.Same(received, socialWorker.GetCachedFriendsScore(1, 3));
		Assert.Null(Engine.LastException);
	}

	/// <summary>The rows of the open friends tops that show a picture of the stand-in's size.</summary>
	private static int Pictures()
	{
		// Counts active top rows that hold an enabled renderer whose texture is 128 pixels wide;
		// rows with pictures of other widths are not counted.
		return Engine.Objects.Count(go => go != null && go.activeInHierarchy && go.GetComponent<DEllaVexEntry>() != null
			&& go.GetComponentsInChildren<Renderer>().Any(r => r.enabled && r.material.mainTexture != null && r.material.mainTexture.width == 128));
	}

	[Fact]
	public void FriendsTopShowsThePicturesOfThePlayerAndTheFriends()
	{
		TestSupport.Start();
		TestSupport.Click("TakeButton");
		TestSupport.Click("OkButton");
		TestSupport.Click("OKbutton");
		// Log in from the start window, then wait up to 60 seconds for three rows with pictures.
		Assert.True(TestSupport.RunUntil(() => Pictures() == 3, 60f), "no pictures");

		// When the map offers the level again, the pictures come from the loader's cache.
		TestSupport.Click("_mainButton");
		TestSupport.Click("CloseButton");
		// Right after the window is reopened no row has a picture yet, and three must appear
		// within 5 seconds.
		Assert.Equal(0, Pictures());
		Assert.True(TestSupport.RunUntil(() => Pictures() == 3, 5f), "no pictures from the cache");
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void FriendsTopListsEachOfThreeFriends()
	{
		TestSupport.Start();
		var top = new GameObject("EllaVexStart").AddComponent<EllaVexStart>();
		TestSupport.Run(TestSupport.Step);
		// Friends are handed in as 900, 700 and 800; the texts must come out by falling score,
		// with the player's row last.
		top.Init(new EllaVexPersonData { Name = "Test", Score = 100 }, new[]
		{
			new EllaVexPersonData { Name = "Anna", Score = 900 },
			new EllaVexPersonData { Name = "Olga", Score = 700 },
			new EllaVexPersonData { Name = "Pavel", Score = 800 },
		});
		TestSupport.Run(TestSupport.Step);
		// Texts drops empty strings and keeps child order, so this checks the name and score pairs
		// row by row.
		Assert.Equal(new[] { "Anna", "900", "Pavel", "800", "Olga", "700", "Test", "100" }, WindowsTests.Texts(top));
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void AfterAWinTheMapShowsTheFriendsChampionList()
	{
		var app = TestSupport.Start();
		TestSupport.Click("OKbutton");
		// Wait until the friends' scores for season 0, level 0 are cached, then win the offered
		// level with 2 stars.
		Assert.True(TestSupport.RunUntil(() => app.SocialWorker.GetCachedFriendsScore(0, 0) != null, 60f), "no friends' scores");
		TestSupport.WinOfferedLevel(app, 2);

		var champion = UnityEngine.Object.FindObjectOfType<EllaVexChampion>();
		TestSupport.Run(1f);
		// Third, first and second place, as the podium stands.
		Assert.Equal(new[] { "1120", "2000", "1450" }, WindowsTests.Texts(champion));
		TestSupport.Click("CloseButton");
		Assert.False(WindowsTests.IsOpen(champion));
	}

	[Fact]
	public void LoginToNetworkWithoutAdapterFails()
	{
		var app = TestSupport.Start();
		var socialWorker = app.SocialWorker;
		bool? loginFinished = null;
		socialWorker.OnLoginFinished += ok => loginFinished = ok;

		// A VK login with no adapter still answers through the callback, so Login returns.
		var response = Login(socialWorker, SocialNetworkType.VK);

		// The code is not the 10 of the successful logins; login finished reports false, no
		// network is current, the worker is ready and the fail window shows.
		Assert.NotEqual(10, response.Code);
		Assert.False(loginFinished);
		Assert.False(socialWorker.IsLogined());
		Assert.Equal(SocialNetworkType.None, socialWorker.GetCurrentType());
		Assert.True(socialWorker.IsReady());
		Assert.NotNull(TestSupport.FindActive("AuthFailWindow"));
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void ShareReachesOkDialogAndReportsBack()
	{
		var app = TestSupport.Start();
		var socialWorker = app.SocialWorker;
		Assert.Equal(10, Login(socialWorker, SocialNetworkType.OK).Code);

		var post = new PostWallData("message", "http://ok.ru/game/gardengame", PostWallPictures.GetEllavexOKPost());
		bool? posted = null;
		PostWallData postedData = null;
		socialWorker.OnPostFinished += (ok, data) => { posted = ok; postedData = data; };
		socialWorker.PostWall(post);

		// While the OK post dialog is open the worker is not ready; it is ready again once the
		// answer arrives and the web view is gone.
		Assert.True(TestSupport.RunUntil(() => TestSupport.FindActive("WebViewObject") != null), "no OK post dialog");
		Assert.False(socialWorker.IsReady());
		Assert.True(TestSupport.RunUntil(() => posted != null), "no post answer");

		Assert.True(posted);
		// The same PostWallData instance comes back with the answer.
		Assert.Same(post, postedData);
		Assert.True(socialWorker.IsReady());
		Assert.Null(TestSupport.FindActive("WebViewObject"));
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void InviteFromTheInviteWindowReportsTheInviteAchievements()
	{
		var app = TestSupport.Start();
		Assert.Equal(10, Login(app.SocialWorker, SocialNetworkType.OK).Code);
		TestSupport.Click("InviteButtons[0]");
		// Kept before the click, so the wait below watches this exact button go inactive.
		var button = TestSupport.FindActive("InviteButton");
		string log = TestSupport.Logged(() =>
		{
			TestSupport.Click("InviteButton");
			Assert.True(TestSupport.RunUntil(() => !button.activeInHierarchy), "the invited friend's button stays");
		});
		// Both invite achievements must be logged while the invite is sent.
		Assert.Contains("ACHIEVEMENT_ID_07", log);
		Assert.Contains("ACHIEVEMENT_ID_08", log);
		Assert.Null(Engine.LastException);
	}
}
