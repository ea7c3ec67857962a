using PlayerData;
using ServerDataModel;

/// <summary>
/// Moves the player's progress between UserData and the game server's sync messages: the local
/// progress goes into the authentication message, and the server's answer is merged back, keeping
/// the better result of each level.
/// </summary>
public class SyncHelper
{
    /// <summary>
    /// Played levels (score above 0) go out per season; seasons with no played level are sent as
    /// null and skipped by the message. Opened seasons and opened bags go out by season index.
    /// </summary>
    public void PrepareMessage(UserData userData, AuthenticationMessageParams message)
    {
        int seasonsCount = userData.Seasons.Length;
        message.seasons = new LevelsComplete[seasonsCount];
        message.unlocked_levels = new bool[seasonsCount];
        message.opened_bags = new ServerDataModel.OpenedBags[seasonsCount];

        for (int i = 0; i < seasonsCount; i++)
        {
            PlayerData.Season season = userData.Seasons[i];

            for (int j = 0; j < season.Levels.Length; j++)
            {
                if (season.Levels[j].Score > 0)
                {
                    if (message.seasons[i] == null)
                    {
                        message.seasons[i] = new LevelsComplete();
                    }
                    message.seasons[i].levels[j] = new ServerDataModel.Level();
                    message.seasons[i].levels[j].score = season.Levels[j].Score;
                    message.seasons[i].levels[j].stars = season.Levels[j].Stars;
                }
            }

            message.unlocked_levels[i] = season.IsOpened;

            message.opened_bags[i] = new ServerDataModel.OpenedBags();
            for (int k = 0; k < message.opened_bags[i].Opened.Length && k < season.OpenedBags.Length; k++)
            {
                message.opened_bags[i].Opened[k] = season.OpenedBags[k];
            }
        }
    }

    /// <summary>
    /// Each level keeps the higher score and the higher stars of the two sides. A season that the
    /// server has as unlocked, or that holds played levels there, is opened; opened bags stay
    /// opened.
    /// </summary>
    public void ChangeUserProgress(UserData userData, SocialPlayerData remoteData)
    {
        Player player = remoteData.data.player;

        for (int i = 0; i < userData.Seasons.Length; i++)
        {
            PlayerData.Season season = userData.Seasons[i];

            if (i < player.levels_complete.Length && player.levels_complete[i] != null)
            {
                ServerDataModel.Level[] remoteLevels = player.levels_complete[i].levels;
                for (int j = 0; j < remoteLevels.Length && j < season.Levels.Length; j++)
                {
                    if (remoteLevels[j] == null)
                        continue;

                    if (remoteLevels[j].score > season.Levels[j].Score)
                        season.Levels[j].Score = remoteLevels[j].score;
                    if (remoteLevels[j].stars > season.Levels[j].Stars)
                        season.Levels[j].Stars = remoteLevels[j].stars;
                    if (remoteLevels[j].score > 0)
                        season.IsOpened = true;
                }
            }

            if (i < player.unlocked_levels.Length && player.unlocked_levels[i])
            {
                season.IsOpened = true;
            }

            if (i < player.opened_bags.Length && player.opened_bags[i] != null)
            {
                bool[] remoteBags = player.opened_bags[i].Opened;
                for (int k = 0; k < remoteBags.Length && k < season.OpenedBags.Length; k++)
                {
                    season.OpenedBags[k] = season.OpenedBags[k] || remoteBags[k];
                }
            }
        }
    }
}
