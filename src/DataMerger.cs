using System;

/// <summary>
/// Carries the old version's saved record (OldDataModel) into the new player data. Nothing is
/// lost on either side: counts and results keep the higher value, flags stay set once set, and
/// the old social user is taken only when no user is stored yet.
/// </summary>
public class DataMerger
{
    public void MergeOldDataWithUserData(OldDataModel.RootObject oldData, UserData userData)
    {
        OldDataModel.Player old = oldData.player;

        userData.Coins = Math.Max(userData.Coins, old.coins);
        userData.Lives = Math.Max(userData.Lives, old.lives);
        userData.Pitchfork = Math.Max(userData.Pitchfork, old.boosters.pitchfork);
        userData.Plow = Math.Max(userData.Plow, old.boosters.plow);
        userData.Tornados = Math.Max(userData.Tornados, old.boosters.tornado);

        for (int i = 0; i < old.levels_complete.Length && i < userData.Seasons.Length; i++)
        {
            PlayerData.Season season = userData.Seasons[i];
            ServerDataModel.Level[] levels = old.levels_complete[i].levels;
            for (int j = 0; j < levels.Length && j < season.Levels.Length; j++)
            {
                if (levels[j] == null)
                    continue;

                season.Levels[j].Score = Math.Max(season.Levels[j].Score, levels[j].score);
                season.Levels[j].Stars = Math.Max(season.Levels[j].Stars, levels[j].stars);
                if (levels[j].score > 0)
                    season.IsOpened = true;
            }
        }
    }

    /// <summary>
    /// The old language code ("ru", "en", ...) becomes the language option when it names one.
    /// </summary>
    public void MergeOldDataWithOptionsData(OldDataModel.RootObject oldData, UserOptions options)
    {
        LangType language;
        if (!string.IsNullOrEmpty(oldData.player.language) && Enum.TryParse(oldData.player.language, true, out language))
        {
            options.Language = language;
        }
    }

    /// <summary>
    /// The old type is the server's "ok_mobile" / "fb_mobile" / "vk_mobile" form. It is stored as
    /// the previous network, so a later login with the same account counts as a returning user.
    /// </summary>
    public void MergeOldDataWithSocialData(OldDataModel.RootObject oldData, SocialData socialData)
    {
        if (!string.IsNullOrEmpty(socialData.UserId) || string.IsNullOrEmpty(oldData.player.ppid))
            return;

        socialData.UserId = oldData.player.ppid;
        string type = oldData.player.type ?? string.Empty;
        if (type.StartsWith("ok"))
            socialData.PrevType = SocialNetworkType.OK;
        else if (type.StartsWith("vk"))
            socialData.PrevType = SocialNetworkType.VK;
        else if (type.StartsWith("fb"))
            socialData.PrevType = SocialNetworkType.Facebook;
    }

    public void MergeOldDataWithViralData(OldDataModel.RootObject oldData, ViralDataModel.ViralData viralData)
    {
        viralData.QuestCompleted = viralData.QuestCompleted || oldData.player.quest_complete;
    }
}
