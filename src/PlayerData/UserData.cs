/*
 * Holds a player's saved progress and inventory (lives, coins, boosters, sale and offer timers,
 * tutorial flags, version stamps and per-season level results) and converts it to and from one
 * JSON string. A UserData is first built with new-player defaults, then ReadFormJson overwrites
 * its fields from saved text, and ToJsonString writes them back under the same key constants.
 * Seasons are nested: UserData holds 167 Season objects, each holding 20 Level objects and three
 * bag flags, and each layer reads and writes its own JSON object. A second season array exists
 * only when the app's test cheats are enabled, and every method that touches it checks that same
 * flag first.
 */
using JsonObject;
using PlayerData;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Random = UnityEngine.Random;

public class UserData
{
    public int Lives;
    /// <summary>
    /// Persisted as text in TIME_PATTERN form and parsed back with the same pattern.
    /// </summary>
    public DateTime LiveTime;
    public int Coins;
    public int Pitchfork;
    public int Plow;
    public int Tornados;
    /// <summary>
    /// Fixed at 167 entries by the constructor; loading never resizes it, it only fills the
    /// existing Season objects.
    /// </summary>
    public Season[] Seasons;
    /// <summary>
    /// Allocated only when test cheats are enabled, so it is null otherwise; the constructor,
    /// loader and writer all guard it with the same flag, so that flag has to stay the same for the
    /// lifetime of an instance.
    /// </summary>
    public Season[] SeasonsCopyForPreview;
    public bool SeasonsCopyForPreviewEnabled;
    public int DayGift;
    /// <summary>
    /// Kept as a raw string and saved and loaded unchanged; a new player starts with an empty
    /// string here.
    /// </summary>
    public string VisitTime;
    /// <summary>
    /// Stored as preformatted text rather than a DateTime; the constructor fills it with the
    /// current local time in TIME_PATTERN form.
    /// </summary>
    public string SpecialActionTime;
    public bool FistActionPurchased;
    public bool GiftToken;

    public bool TutorialSelectionComplete;
    public bool TutorialNormalModeComplete;
    public bool TutorialJarModeComplete;
    public bool TutorialTimeModeComplete;

    public float TotalPurchased;

    public int ExtraMovesGift;
    public string PrevOfferStartTime;
    public string LastOfferPurchaseTime;

    public int RateWindowBlock;

    public string LastSuccessfulNetwork;

    public bool OnGooglePlayGames;

    public int GameDaysStreak;

    public int VideosWatched;

    public int MapVideoLimit;

    public DateTime LastPurchaseTime;

    public DateTime FodderSaleTimeStart;
    public bool CanShowFodderSale;
    public int FodderSaleSeasonNumber;

    public bool ChristmasSaleShared;
    public bool ChristmasSalePurchased;
    public bool ValentineSaleShared;
    public bool ValentineSalePurchased;
    /// <summary>
    /// Kept as a list in memory but written as an int array and rebuilt as a new list on load.
    /// </summary>
    public List<int> ConsumedCrossPromos;

    public bool SeasonBagsTutorialDone;
    public bool SeasonQuestTutorialDone;
    public bool InfoAcornToStoneDone;

    private const string LIVES_KEY = "lives";
    private const string UNLIMITED_KEY = "unlimited";
    private const string SEASONS_KEY = "seasons";
    private const string SEASONS_COPYFORPREVIEW_KEY = "season_copyforpreview";
    private const string SEASONS_COPYFORPREVIEW_ENABLED_KEY = "season_copyforpreview_enabled";
    private const string LAST_LIVE_TIME_KEY = "live_time";
    private const string COINS_KEY = "coins";
    private const string PITCHFORK_KEY = "pitchfork";
    private const string PLOW_LEY = "plow";
    private const string TORNADOS_KEY = "tornados";
    private const string VISIT_TIME_KEY = "visit_time";
    private const string DAY_GIFT_KEY = "day_gift";
    private const string GIFT_TOKEN_KEY = "gift_token";
    private const string EXTRA_MOVES_GIFT_KEY = "extra_moves_gift";
    private const string ACTION_TIME_KEY = "special_action_time";
    private const string FIRST_ACTION_PURCHASED_KEY = "frist_action_purchased";
    private const string TOTAL_PURCHASED_KEY = "total_purchased";
    /// <summary>
    /// Shared format for every DateTime saved here: four-digit year, dot-separated month and day,
    /// then 24-hour time with seconds. It is public, so other code can format or parse the string
    /// fields such as SpecialActionTime the same way.
    /// </summary>
    public const string TIME_PATTERN = "yyyy.MM.dd HH:mm:ss";

    private const string TUTORIAL_SELECTION_COMPLETE_KEY = "tutorial_selection";
    private const string TUTORIAL_NORMAL_MODE_COMPLETE_KEY = "tutorial_normal";
    private const string TUTORIAL_JAR_MODE_COMPLETE_KEY = "tutorial_jar";
    private const string TUTORIAL_TIME_MODE_COMPLETE_KEY = "tutorial_time";
    private const string PREV_OFFER_START = "prev_offer_time";
    private const string LAST_OFFER_PURCHASE_TIME = "last_offer_purchase_time";
    private const string RATE_WINDOW_BLOCK = "rate_window_block";

    private const string LAST_SUCCESSFUL_NETWORK = "last_successful_network";

    private const string FODDER_SALE_TIME_START = "fodder_sale_time_start";
    private const string CAN_SHOW_FODDER_SALE = "can_show_fodder_sale";
    private const string FODDER_SALE_SEASON_NUMBER = "fodder_sale_season_number";

    private const string ON_GOOGLE_PLAY_GAMES = "on_google_play_games";

    private const string GAME_DAYS_STREAK = "game_days_streak";

    private const string VIDEOS_WATCHED = "videos_watched";

    private const string MAP_VIDEO_LIMIT = "map_video_limit";

    private const string NEED_TO_GIVE_DS_BONUS = "need_to_give_ds_bonus";

    private const string LAST_PURCHASE_TIME = "last_purchase_time";

    private const string CHRISTMAS_SALE_SHARED = "christmas_sale_shared";
    private const string CHRISTMAS_SALE_PURCHASED = "christmas_sale_purchased";
    private const string VALENTINE_SALE_SHARED = "valentine_sale_shared";
    private const string VALENTINE_SALE_PURCHASED = "valentine_sale_purchased";
    private const string CONSUMED_CROSS_PROMOS = "consumed_cross_promos";

    private const string SEASON_BAGS_TUTORIAL_DONE = "season_bags_tutorial_done";
    private const string SEASON_QUEST_TUTORIAL_DONE = "season_quest_tutorial_done";
    private const string INFO_ACORN_TO_STONE_DONE = "info_acorn_to_stone_done";

    public const string VIRAL_TRACTOR_CREW_ID1 = "viral_tractor_crew_id1";
    public const string VIRAL_TRACTOR_CREW_ID2 = "viral_tractor_crew_id2";
    public const string VIRAL_TRACTOR_CREW_URL1 = "viral_tractor_crew_url1";
    public const string VIRAL_TRACTOR_CREW_URL2 = "viral_tractor_crew_url2";
    public const string VIRAL_TRACTOR_INVITES = "Viral_Tractor_Invites";
    public const string VIRAL_TRACTOR_CREW = "Viral_Tractor_Crew";

    private const string LAST_OFFER_PURCHASE_TIME_LOCALUNLIM = "last_offer_purchase_time_makeaword";
    private const string LAST_ENTER_TIME_LOCALUNLIM = "last_enter_time_makeaword";
    private const string LOCALUNLIM_UNLIMITEDSOLUTION_KEY = "makeaword_unlimitedsolution";
    private const string LOCALUNLIM_UNLIMTIMELEFT_KEY = "makeaword_unlimtimeleft";

    public string ViralTractorCrewID1;
    public string ViralTractorCrewID2;
    public string ViralTractorCrewURL1;
    public string ViralTractorCrewURL2;

    // Parents Day Sale
    private const string PARENTS_DAY_TIME_START = "parents_day_timer_start";
    private const string CAN_SHOW_PARENTS_DAY = "can_show_parents_day";
    private const string DAY_SHOWS_COUNT_PARENTS_DAY = "day_shows_count_parents_day";
    private const string VIRAL_TRACTOR_TIME_CASE_1 = "viral_tractor_time_case1";
    private const string VIRAL_TRACTOR_CAN_SHOW_CASE1 = "viral_tractor_can_show_case1";
    private const string VIRAL_TRACTOR_TIME_CASE_2 = "viral_tractor_time_case2";
    private const string VIRAL_TRACTOR_CAN_SHOW_CASE2 = "viral_tractor_can_show_case2";

    // Anniversary Sale.
    private const string ANNIVERSARY_SALE_LAST_SHOW = "anniversary_sale_last_show";
    private const string ANNIVERSARY_SALE_CONSUMED = "anniversary_sale_consumed";
    private const string ANNIVERSARY_SALE_CAN_SHOW = "anniversary_sale_can_show";

    public DateTime ViralTractorTimeCase1;
    public bool ViralTractorCanShowCase1;
    public DateTime ViralTractorTimeCase2;
    public bool ViralTractorCanShowCase2;
    public bool NeedToGiveDsBonus;
    public string LastOfferPurchaseTimeLocalUnlim;
    public string LastEnterTimeLocalUnlim;

    public bool LocalUnlimUnlimitedSolution;
    public int LocalUnlimUnlimTimeLeft;

    public string ViralTractorInvites;
    public string ViralTractorCrew;

    /// <summary>
    /// The three Version fields are saved as their ToString text; a default Version() is 0.0, which
    /// saves as "0.0" and loads back as 0.0.
    /// </summary>
    public Version InstallAtVersion;
    public Version LastPathNotesVersion;

    public Version DataFormatVersion;

    private const string INSTALL_AT_VERSION = "install_at_version";
    private const string LAST_PATH_NOTES_VERSION = "last_path_notes_version";
    private const string DATA_FORMAT_VERSION = "data_version";

    /// <summary>
    /// Builds a new-player state: 5 lives, 150 coins, one of each booster, no gifts, and every sale
    /// and viral flag set to showable with its start time at DateTime.MinValue.
    /// </summary>
    public UserData()
    {
        Lives = 5;
        Pitchfork = 1;
        Plow = 1;
        Tornados = 1;
        VisitTime = string.Empty;
        SpecialActionTime = DateTime.Now.ToString(TIME_PATTERN);
        ExtraMovesGift = 0;
        // Creates 167 seasons, each of which creates its own 20 levels, so a fresh UserData holds
        // 3340 Level objects before anything is loaded.
        Seasons = new Season[167];
        if(AppController.GetInstance().EnableTestCheats)
        {
            SeasonsCopyForPreview = new Season[167];
        }
        LiveTime = DateTime.Now;
        LastSuccessfulNetwork = "none";
        FodderSaleTimeStart = DateTime.MinValue;
        CanShowFodderSale = true;
        Coins = 150;
        DayGift = 0;
        for (int i = 0; i < Seasons.Length; i++)
        {
            Seasons[i] = new Season();
            if(AppController.GetInstance().EnableTestCheats)
            {
                SeasonsCopyForPreview[i] = new Season();
            }

            // Only the first season starts unlocked, in both the main array and the preview copy;
            // the rest stay closed until IsOpened is set elsewhere or loaded from a save.
            if (i == 0)
            {
                Seasons[i].IsOpened = true;
                if (AppController.GetInstance().EnableTestCheats)
                {
                    SeasonsCopyForPreview[i].IsOpened = true;
                }
            }
        }
        
        ViralTractorTimeCase1 = DateTime.MinValue;
        ViralTractorCanShowCase1 = true;
        ViralTractorTimeCase2 = DateTime.MinValue;
        ViralTractorCanShowCase2 = true;

        // init viral info.
        ViralTractorCrew = string.Empty;
        ViralTractorInvites = string.Empty;
        
        SeasonBagsTutorialDone = false;
        SeasonQuestTutorialDone = false;
        ConsumedCrossPromos = new List<int>();

        InstallAtVersion = new Version();
        LastPathNotesVersion = new Version();
        // Stamps the data with the running app's version string from Unity, while the install and
        // patch-notes versions are left at 0.0.
        DataFormatVersion = new Version(Application.version);

        LastPurchaseTime = DateTime.MinValue;
    }

    /// <summary>
    /// Overwrites this instance field by field from a saved JSON string. It relies on the
    /// constructor having already filled Seasons (and the preview copy when cheats are on) with
    /// Season objects, because it calls into those existing objects rather than creating new ones.
    /// </summary>
    public void ReadFormJson(string inputJson)
    {
        JsonObject.JSON userDataJson = new JsonObject.JSON(inputJson);
        Lives = userDataJson.ToInt(LIVES_KEY);
        // TryParse leaves DateTime.MinValue in the field when the text is missing or unparsable.
        // The same applies to every TryParse below. The value is written with TIME_PATTERN and
        // read back with it in the same culture.
        DateTime.TryParseExact(userDataJson.ToString(LAST_LIVE_TIME_KEY), TIME_PATTERN, CultureInfo.CurrentCulture, DateTimeStyles.None, out LiveTime);
        Coins = userDataJson.ToInt(COINS_KEY);
        VisitTime = userDataJson.ToString(VISIT_TIME_KEY);
        Pitchfork = userDataJson.ToInt(PITCHFORK_KEY);
        Plow = userDataJson.ToInt(PLOW_LEY);
        Tornados = userDataJson.ToInt(TORNADOS_KEY);
        DayGift = userDataJson.ToInt(DAY_GIFT_KEY);
        GiftToken = userDataJson.ToBoolean(GIFT_TOKEN_KEY);
        SpecialActionTime = userDataJson.ToString(ACTION_TIME_KEY);
        ExtraMovesGift = userDataJson.ToInt(EXTRA_MOVES_GIFT_KEY);
        FistActionPurchased = userDataJson.ToBoolean(FIRST_ACTION_PURCHASED_KEY);
        TotalPurchased = userDataJson.ToFloat(TOTAL_PURCHASED_KEY);
        TutorialSelectionComplete = userDataJson.ToBoolean(TUTORIAL_SELECTION_COMPLETE_KEY);
        TutorialNormalModeComplete = userDataJson.ToBoolean(TUTORIAL_NORMAL_MODE_COMPLETE_KEY);
        TutorialJarModeComplete = userDataJson.ToBoolean(TUTORIAL_JAR_MODE_COMPLETE_KEY);
        TutorialTimeModeComplete = userDataJson.ToBoolean(TUTORIAL_TIME_MODE_COMPLETE_KEY);
        PrevOfferStartTime = userDataJson.ToString(PREV_OFFER_START);
        LastOfferPurchaseTime = userDataJson.ToString(LAST_OFFER_PURCHASE_TIME);
        RateWindowBlock = userDataJson.ToInt(RATE_WINDOW_BLOCK);
        LastSuccessfulNetwork = userDataJson.ToString(LAST_SUCCESSFUL_NETWORK);
        MapVideoLimit = userDataJson.ToInt(MAP_VIDEO_LIMIT);
        // These two dates are written with TIME_PATTERN but read with the general
        // DateTime.TryParse rather than TryParseExact.
        DateTime.TryParse(userDataJson.ToString(LAST_PURCHASE_TIME), out LastPurchaseTime);
        
        DateTime.TryParse(userDataJson.ToString(FODDER_SALE_TIME_START), out FodderSaleTimeStart);
        CanShowFodderSale = userDataJson.ToBoolean(CAN_SHOW_FODDER_SALE);
        FodderSaleSeasonNumber = userDataJson.ToInt(FODDER_SALE_SEASON_NUMBER);

        OnGooglePlayGames = userDataJson.ToBoolean(ON_GOOGLE_PLAY_GAMES);

        GameDaysStreak = userDataJson.ToInt(GAME_DAYS_STREAK);

        VideosWatched = userDataJson.ToInt(VIDEOS_WATCHED);

        SeasonBagsTutorialDone = userDataJson.ToBoolean(SEASON_BAGS_TUTORIAL_DONE);
        SeasonQuestTutorialDone = userDataJson.ToBoolean(SEASON_QUEST_TUTORIAL_DONE);
        InfoAcornToStoneDone = userDataJson.ToBoolean(INFO_ACORN_TO_STONE_DONE);

        ChristmasSaleShared = userDataJson.ToBoolean(CHRISTMAS_SALE_SHARED);
        ChristmasSalePurchased = userDataJson.ToBoolean(CHRISTMAS_SALE_PURCHASED);
        ValentineSaleShared = userDataJson.ToBoolean(VALENTINE_SALE_SHARED);
        ValentineSalePurchased = userDataJson.ToBoolean(VALENTINE_SALE_PURCHASED);
        // Copies the stored int array into a fresh list, which replaces the list the constructor
        // created.
        ConsumedCrossPromos = new List<int>(userDataJson.ToArray<int>(CONSUMED_CROSS_PROMOS));

        ViralTractorCrewID1 = userDataJson.ToString(VIRAL_TRACTOR_CREW_ID1);
        ViralTractorCrewID2 = userDataJson.ToString(VIRAL_TRACTOR_CREW_ID2);
        ViralTractorCrewURL1 = userDataJson.ToString(VIRAL_TRACTOR_CREW_URL1);
        ViralTractorCrewURL2 = userDataJson.ToString(VIRAL_TRACTOR_CREW_URL2);

        ViralTractorInvites = userDataJson.ToString(VIRAL_TRACTOR_INVITES);
        ViralTractorCrew = userDataJson.ToString(VIRAL_TRACTOR_CREW);


        NeedToGiveDsBonus = userDataJson.ToBoolean(NEED_TO_GIVE_DS_BONUS);

        DateTime.TryParseExact(userDataJson.ToString(VIRAL_TRACTOR_TIME_CASE_1), TIME_PATTERN, CultureInfo.CurrentCulture, DateTimeStyles.None, out ViralTractorTimeCase1);
        DateTime.TryParseExact(userDataJson.ToString(VIRAL_TRACTOR_TIME_CASE_2), TIME_PATTERN, CultureInfo.CurrentCulture, DateTimeStyles.None, out ViralTractorTimeCase2);

        ViralTractorCanShowCase1 = userDataJson.ToBoolean(VIRAL_TRACTOR_CAN_SHOW_CASE1);
        ViralTractorCanShowCase2 = userDataJson.ToBoolean(VIRAL_TRACTOR_CAN_SHOW_CASE2);

        LastOfferPurchaseTimeLocalUnlim = userDataJson.ToString(LAST_OFFER_PURCHASE_TIME_LOCALUNLIM);
        LastEnterTimeLocalUnlim = userDataJson.ToString(LAST_ENTER_TIME_LOCALUNLIM);

        LocalUnlimUnlimitedSolution = userDataJson.ToBoolean(LOCALUNLIM_UNLIMITEDSOLUTION_KEY);
        // Any exception while reading this one key leaves the remaining time at zero instead of
        // aborting the rest of the load.
        try
        {
            LocalUnlimUnlimTimeLeft =  userDataJson.ToInt(LOCALUNLIM_UNLIMTIMELEFT_KEY);
        }
        catch (Exception)
        {
            LocalUnlimUnlimTimeLeft = 0;
        }

        // An empty or missing string gives Version 0.0; otherwise the text is parsed, so "1.2.3"
        // becomes major 1, minor 2, build 3. The key is read twice, once for the check and once
        // for the parse.
        InstallAtVersion = string.IsNullOrEmpty(userDataJson.ToString(INSTALL_AT_VERSION))
            ? new Version()
            : new Version(userDataJson.ToString(INSTALL_AT_VERSION));
        LastPathNotesVersion = string.IsNullOrEmpty(userDataJson.ToString(LAST_PATH_NOTES_VERSION))
            ? new Version()
            : new Version(userDataJson.ToString(LAST_PATH_NOTES_VERSION));

        DataFormatVersion = string.IsNullOrEmpty(userDataJson.ToString(DATA_FORMAT_VERSION))
            ? new Version()
            : new Version(userDataJson.ToString(DATA_FORMAT_VERSION));

        // Saved seasons are applied by index onto the existing array; a save with fewer than 167
        // seasons leaves the rest at their constructor defaults, with only season 0 opened.
        JSON[] seasonsJson = userDataJson.ToArray<JSON>(SEASONS_KEY);
        for (int i = 0; i < seasonsJson.Length; i++)
        {
            // The check stops at index 167, so a save holding 170 seasons loads the first 167 and
            // ignores the last three.
            if (i + 1 > Seasons.Length) break;//больше сезонов чем в массиве, возможно откатили билд, останавливаем забег дальше
            Seasons[i].ReadFormJson(seasonsJson[i]);
        }

        // The preview flag and preview seasons are read only under test cheats; without them, any
        // preview data in the save is ignored, and the next save drops it.
        if(AppController.GetInstance().EnableTestCheats)
        {
            SeasonsCopyForPreviewEnabled = userDataJson.ToBoolean(SEASONS_COPYFORPREVIEW_ENABLED_KEY);
            JSON[] seasonsCopyForPreviewJson = userDataJson.ToArray<JSON>(SEASONS_COPYFORPREVIEW_KEY);
            for (int i = 0; i < seasonsCopyForPreviewJson.Length; i++)
            {
                if (i + 1 > SeasonsCopyForPreview.Length) break;//больше сезонов чем в массиве, возможно откатили билд, останавливаем забег дальше
                SeasonsCopyForPreview[i].ReadFormJson(seasonsCopyForPreviewJson[i]);
            }
        }
    }

    /// <summary>
    /// Builds one JSON object from every persisted field and returns its serialized text. It always
    /// writes all 167 seasons, with 20 levels each, whatever the player has reached, so the output
    /// size does not depend on progress.
    /// </summary>
    public string ToJsonString()
    {
        JsonObject.JSON userInfoJson = new JsonObject.JSON();
        JsonObject.JSON[] seasonsJson = new JSON[Seasons.Length];
        for (int i = 0; i < Seasons.Length; i++)
        {
            seasonsJson[i] = Seasons[i].ToJsonObject();
        }

        userInfoJson.fields.Add(LIVES_KEY, Lives);
        userInfoJson.fields.Add(SEASONS_KEY, seasonsJson);
        // The preview copy is written only when test cheats are on, which mirrors the loader so
        // that a save and a load under the same flag match.
        if(AppController.GetInstance().EnableTestCheats)
        {
            userInfoJson.fields.Add(SEASONS_COPYFORPREVIEW_ENABLED_KEY, SeasonsCopyForPreviewEnabled);
            JSON[] seasonsCopyForPreviewJson = new JSON[SeasonsCopyForPreview.Length];
            for (int i = 0; i < SeasonsCopyForPreview.Length; i++)
            {
                seasonsCopyForPreviewJson[i] = SeasonsCopyForPreview[i].ToJsonObject();
            }
            userInfoJson.fields.Add(SEASONS_COPYFORPREVIEW_KEY, seasonsCopyForPreviewJson);
        }
        // Each DateTime is turned into TIME_PATTERN text before being stored, so the JSON holds
        // strings rather than date objects; an unset time is saved as the DateTime.MinValue
        // string.
        userInfoJson.fields.Add(LAST_LIVE_TIME_KEY, LiveTime.ToString(TIME_PATTERN));
        userInfoJson.fields.Add(COINS_KEY, Coins);
        userInfoJson.fields.Add(PITCHFORK_KEY, Pitchfork);
        userInfoJson.fields.Add(PLOW_LEY, Plow);
        userInfoJson.fields.Add(TORNADOS_KEY, Tornados);
        userInfoJson.fields.Add(VISIT_TIME_KEY, VisitTime);
        userInfoJson.fields.Add(DAY_GIFT_KEY, DayGift);
        userInfoJson.fields.Add(GIFT_TOKEN_KEY, GiftToken);
        userInfoJson.fields.Add(EXTRA_MOVES_GIFT_KEY, ExtraMovesGift);
        userInfoJson.fields.Add(ACTION_TIME_KEY, SpecialActionTime);
        userInfoJson.fields.Add(FIRST_ACTION_PURCHASED_KEY, FistActionPurchased);
        userInfoJson.fields.Add(TOTAL_PURCHASED_KEY, TotalPurchased);
        userInfoJson.fields.Add(TUTORIAL_SELECTION_COMPLETE_KEY, TutorialSelectionComplete);
        userInfoJson.fields.Add(TUTORIAL_NORMAL_MODE_COMPLETE_KEY, TutorialNormalModeComplete);
        userInfoJson.fields.Add(TUTORIAL_JAR_MODE_COMPLETE_KEY, TutorialJarModeComplete);
        userInfoJson.fields.Add(TUTORIAL_TIME_MODE_COMPLETE_KEY, TutorialTimeModeComplete);

        userInfoJson.fields.Add(LAST_OFFER_PURCHASE_TIME, LastOfferPurchaseTime);
        userInfoJson.fields.Add(PREV_OFFER_START, PrevOfferStartTime);
        userInfoJson.fields.Add(RATE_WINDOW_BLOCK, RateWindowBlock);
        userInfoJson.fields.Add(LAST_SUCCESSFUL_NETWORK, LastSuccessfulNetwork);

        userInfoJson.fields.Add(FODDER_SALE_TIME_START, FodderSaleTimeStart.ToString(TIME_PATTERN));
        userInfoJson.fields.Add(CAN_SHOW_FODDER_SALE, CanShowFodderSale);
        userInfoJson.fields.Add(FODDER_SALE_SEASON_NUMBER, FodderSaleSeasonNumber);
        userInfoJson.fields.Add(ON_GOOGLE_PLAY_GAMES, OnGooglePlayGames);
        userInfoJson.fields.Add(GAME_DAYS_STREAK, GameDaysStreak);
        userInfoJson.fields.Add(VIDEOS_WATCHED, VideosWatched);
        userInfoJson.fields.Add(MAP_VIDEO_LIMIT, MapVideoLimit);
        userInfoJson.fields.Add(LAST_PURCHASE_TIME, LastPurchaseTime.ToString(TIME_PATTERN));

        userInfoJson.fields.Add(SEASON_BAGS_TUTORIAL_DONE, SeasonBagsTutorialDone);
        userInfoJson.fields.Add(SEASON_QUEST_TUTORIAL_DONE, SeasonQuestTutorialDone);
        userInfoJson.fields.Add(INFO_ACORN_TO_STONE_DONE, InfoAcornToStoneDone);

        userInfoJson.fields.Add(CHRISTMAS_SALE_SHARED, ChristmasSaleShared);
        userInfoJson.fields.Add(CHRISTMAS_SALE_PURCHASED, ChristmasSalePurchased);
        userInfoJson.fields.Add(VALENTINE_SALE_SHARED, ValentineSaleShared);
        userInfoJson.fields.Add(VALENTINE_SALE_PURCHASED, ValentineSalePurchased);
        // Stored as a plain int array so the loader can read it back with ToArray<int>.
        userInfoJson.fields.Add(CONSUMED_CROSS_PROMOS, ConsumedCrossPromos.ToArray());

        userInfoJson.fields.Add(VIRAL_TRACTOR_CREW_ID1, ViralTractorCrewID1);
        userInfoJson.fields.Add(VIRAL_TRACTOR_CREW_ID2, ViralTractorCrewID2);

        userInfoJson.fields.Add(VIRAL_TRACTOR_CREW_URL1, ViralTractorCrewURL1);
        userInfoJson.fields.Add(VIRAL_TRACTOR_CREW_URL2, ViralTractorCrewURL2);

        userInfoJson.fields.Add(VIRAL_TRACTOR_INVITES, ViralTractorInvites);
        userInfoJson.fields.Add(VIRAL_TRACTOR_CREW, ViralTractorCrew);

        userInfoJson.fields.Add(NEED_TO_GIVE_DS_BONUS, NeedToGiveDsBonus);

        userInfoJson.fields.Add(VIRAL_TRACTOR_TIME_CASE_1, ViralTractorTimeCase1.ToString(TIME_PATTERN));
        userInfoJson.fields.Add(VIRAL_TRACTOR_TIME_CASE_2, ViralTractorTimeCase2.ToString(TIME_PATTERN));

        userInfoJson.fields.Add(VIRAL_TRACTOR_CAN_SHOW_CASE1, ViralTractorCanShowCase1);
        userInfoJson.fields.Add(VIRAL_TRACTOR_CAN_SHOW_CASE2, ViralTractorCanShowCase2);

        userInfoJson.fields.Add(LAST_OFFER_PURCHASE_TIME_LOCALUNLIM, LastOfferPurchaseTimeLocalUnlim);
        userInfoJson.fields.Add(LAST_ENTER_TIME_LOCALUNLIM, LastEnterTimeLocalUnlim);

        userInfoJson.fields.Add(LOCALUNLIM_UNLIMITEDSOLUTION_KEY, LocalUnlimUnlimitedSolution);
        userInfoJson.fields.Add(LOCALUNLIM_UNLIMTIMELEFT_KEY, LocalUnlimUnlimTimeLeft);

        // Versions are written as text so the loader's empty-string check and Version(string)
        // parse can rebuild them.
        userInfoJson.fields.Add(INSTALL_AT_VERSION, InstallAtVersion.ToString());
        userInfoJson.fields.Add(LAST_PATH_NOTES_VERSION, LastPathNotesVersion.ToString());
        userInfoJson.fields.Add(DATA_FORMAT_VERSION, DataFormatVersion.ToString());

        // The serialized text of the assembled object is the whole save; ReadFormJson takes the
        // same text back.
        return userInfoJson.serialized;
    }
}

namespace PlayerData
{
    /// <summary>
    /// One season of progress: its unlocked flag, 20 level results and three bag-opened flags,
    /// saved as a nested JSON object inside the user's season array.
    /// </summary>
    public class Season
    {
        public Level[] Levels;
        public bool[] OpenedBags;

        public bool IsOpened;

        private const string LEVELS_KEY = "levels";
        private const string OPENED_BAGS_KEY = "opened_bags";
        private const string OPENED_KEY = "is_opened";

        public Season()
        {
            // Both sizes are fixed here; loading fills these arrays in place and never resizes
            // them.
            Levels = new Level[20];
            OpenedBags = new bool[3];
            for (int i = 0; i < Levels.Length; i++)
            {
                Levels[i] = new Level();
            }
        }

        /// <summary>
        /// Applies saved level entries by index onto the existing Level objects, so levels missing
        /// from the save keep their current values.
        /// </summary>
        public void ReadFormJson(JSON inputJson)
        {
            JSON[] levelsJson = inputJson.ToArray<JSON>(LEVELS_KEY);
            for (int i = 0; i < levelsJson.Length; i++)
            {
                Levels[i].ReadFromJsonObject(levelsJson[i]);
            }
            // Unlike the levels and bags, the unlocked flag is always overwritten from the JSON.
            IsOpened = inputJson.ToBoolean(OPENED_KEY);

            // Copies at most three bag flags; a saved array with one entry sets bag 0 and leaves
            // bags 1 and 2 as they were, and entries past the third are ignored.
            bool[] bags = inputJson.ToArray<bool>(OPENED_BAGS_KEY);
            for (int i = 0; i < 3; i++)
            {
                if (i < bags.Length) OpenedBags[i] = bags[i];
            }
        }

        /// <summary>
        /// Writes the unlocked flag, every level as a nested object, and the bag flags as a bool
        /// array; Season.ReadFormJson reads back exactly these three keys.
        /// </summary>
        public JSON ToJsonObject()
        {
            JSON seasonJson = new JSON();
            JSON[] levelsJson = new JSON[Levels.Length];
            for (int i = 0; i < Levels.Length; i++)
            {
                levelsJson[i] = Levels[i].ToJsonObject();
            }
            seasonJson.fields.Add(OPENED_KEY, IsOpened);
            seasonJson.fields.Add(LEVELS_KEY, levelsJson);
            seasonJson.fields.Add(OPENED_BAGS_KEY, OpenedBags);
            return seasonJson;
        }
    }

    /// <summary>
    /// Result of a single level: best score, stars and the attempt count, each stored as an int
    /// under a short key.
    /// </summary>
    public class Level
    {
        public int Score;
        public int Stars;

        private const string SCORE_KEY = "score";
        private const string STARS_KEY = "stars";

        private const string NORMAL_ATTEMPTS_KEY = "normal_att";
        public int NormalAttempts;

        public Level() { }

        /// <summary>
        /// Produces a flat object with the three counters, using the same key constants that
        /// ReadFromJsonObject reads.
        /// </summary>
        public JSON ToJsonObject()
        {
            return new JSON
            {
                fields =
                    {
                        { SCORE_KEY, Score },
                        { STARS_KEY, Stars },
                        { NORMAL_ATTEMPTS_KEY,  NormalAttempts}
                    }
            };
        }

        /// <summary>
        /// Overwrites all three counters from the object; there is no range check, so out-of-range
        /// star or score values are kept exactly as stored.
        /// </summary>
        public void  ReadFromJsonObject(JSON jsonObject)
        {
            Score = jsonObject.ToInt(SCORE_KEY);
            Stars = jsonObject.ToInt(STARS_KEY);
            NormalAttempts = jsonObject.ToInt(NORMAL_ATTEMPTS_KEY);
            
        }
    }
}
