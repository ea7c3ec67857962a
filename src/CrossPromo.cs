/*
 * Fetches a list of cross-promotion banners from a server, picks one by weight, and keeps its
 * image both in memory and in a file cache. It hands that image out once per show while preloading
 * the next. Init builds the request URL and starts LoadBanners, whose callback starts the first
 * preload. GetCachedBannerTexture returns the cached texture, saves today's shown IDs and
 * schedules the next preload. StartPreloading and TryLoadBanner share _banners, _cachedTexture and
 * _isPreloading, which PreloadNext uses to allow one preload at a time.
 */
using JsonObject;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

[HelpURL("https://docs.example/crosspromo-guide")]
public class CrossPromo : MonoBehaviour
{
    /// <summary>
    /// Set at the end of Awake; other classes reach the loader through it.
    /// </summary>
    public static CrossPromo Instance { get; private set; }

    public event Action OnShow;

    public string CrosspromoVersion = "U.1.0";

    [Space(10)]
    public bool InfiniteCrossPromo;
    public string PromoUrl = "https://crosspromo.example/v1";

    /// <summary>
    /// Set when no banner is left to load; PreloadNext then does nothing until ResetPrefs clears
    /// it.
    /// </summary>
    public bool NoMoreToday { get; private set; }
    /// <summary>
    /// True only after TryLoadBanner produced a texture; PreloadNext clears it as it starts.
    /// </summary>
    public bool TextureAvailible { get; private set; }

    public string Url { get; private set; }
    /// <summary>
    /// Filled from the banner's CustomSchemeUrl field; the window passes it to Android's package
    /// manager as a package name.
    /// </summary>
    public string BundleId { get; private set; }

    [SerializeField]
    private string _bannerCode = "mobile-popup-landscape-960";

    [SerializeField]
    private int _daysToStore = 30;

    //IDs on promo server
    [Header("Client IDs")]
    [Space(2)]
    [SerializeField]
    private int _androidClientId = 132;
    [SerializeField]
    private int _iosClientId = 133;
    [SerializeField]
    private int _defaultClientId = 132;
    /// <summary>
    /// Replaced in Awake by the ID for the running platform.
    /// </summary>
    private int _clientId = 132;

    private JSON _cachedClientInfo;

    private Texture2D _cachedTexture;

    private bool _isPreloading;

    private string _crosspromoLastDay;

    /// <summary>
    /// IDs of banners loaded today. TryLoadBanner adds to it, and SavePrefs persists it only when a
    /// texture is handed out.
    /// </summary>
    private List<int> _bannersShownToday = new List<int>();

    /// <summary>
    /// Extra query string appended after acceptedFormats; each pair in it starts with '&amp;'.
    /// </summary>
    private string _urlParameters;
    private string _finalUrl;

    /// <summary>
    /// Null until the first successful LoadBanners; GetCachedBannerTexture takes null to mean
    /// nothing was ever fetched.
    /// </summary>
    private List<JSON> _banners;

    void Awake()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                _clientId = _androidClientId;
                break;

            case RuntimePlatform.IPhonePlayer:
                _clientId = _iosClientId;
                break;

            default:
                _clientId = _defaultClientId;
                break;
        }

        DontDestroyOnLoad(gameObject);
        // Overwrites the inspector value of PromoUrl with cross_promo_url from the Configuration
        // text asset.
        PromoUrl = new JSON(Resources.Load<TextAsset>("Configuration").text).ToString("cross_promo_url");

        Instance = this;
    }

    void Start()
    {
        LoadPrefs();
        CheckOldCachedFiles();
    }

    public void Init()
    {
        // Example: with _clientId 132 and SetUrlParameters("a", "1"), the URL is PromoUrl +
        // "?clientId=132&acceptedFormats=mobile-popup-landscape-960&a=1". Parameters set after
        // this call only apply from the next Init.
        _finalUrl = string.Concat(PromoUrl, "?clientId=", _clientId, "&acceptedFormats=", _bannerCode, _urlParameters);

        StartCoroutine(LoadBanners(() => PreloadNext(0f)));
    }

    public void ResetPrefs()
    {
        // Stores today's date with an empty list, so the LoadPrefs call below starts a fresh day.
        PlayerPrefs.SetString("CrossPromoLastDay", DateTime.Today.ToString("d"));
        PlayerPrefs.SetString("ShowedBannersToday", "{\"list\": []}");
        NoMoreToday = false;
        _cachedTexture = null;

        LoadPrefs();
        Init();
    }

    public void SetUrlParameters(params string[] parameters)
    {
        StringBuilder builder = new StringBuilder();
        // Takes key, value pairs: each even index is a key and the next index its value, so the
        // count must be even. Replaces any earlier parameters, unlike AppendUrlParameters.
        for (int i = 0; i < parameters.Length; i += 2)
        {
            builder.AppendFormat("&{0}={1}", parameters[i], parameters[i + 1]);
        }

        _urlParameters = builder.ToString();
    }

    public void AppendUrlParameters(params string[] parameters)
    {
        // Starts from the current parameters and adds more pairs after them.
        StringBuilder builder = new StringBuilder(_urlParameters);
        for (int i = 0; i < parameters.Length; i += 2)
        {
            builder.AppendFormat("&{0}={1}", parameters[i], parameters[i + 1]);
        }

        _urlParameters = builder.ToString();
    }

    public Texture2D GetCachedBannerTexture()
    {
        // No banner list yet, because Init never ran or its request failed: starts a fetch, and
        // the caller gets null this time.
        if (_banners == null)
        {
            Debug.Log("[CrossPromo] -> GetCachedBannerTexture: no chached banners at all. Starting load");
            Init();
            return null;
        }
        else if (_cachedTexture == null)
        {
            Debug.Log("[CrossPromo] -> GetCachedBannerTexture: no cached banner. Preloading next");
            // PreloadNext returns at once when a preload is running or no banners remain for
            // today.
            PreloadNext(0f);
            return null;
        }

        // Persists the shown IDs, including the one being handed out, because TryLoadBanner
        // recorded it at load time.
        SavePrefs();
        if (OnShow != null) OnShow();

        // Kept in a local, because the preload started next clears _cachedTexture after its
        // one-second wait.
        var texture = _cachedTexture;
        PreloadNext(1f);
        Debug.Log("[CrossPromo] -> GetCachedBannerTexture: giving texture");
        return texture;
    }

    private void PreloadNext(float secondsToWait)
    {
        if (NoMoreToday) return;

        // Cleared even when a preload is already running, so callers see no texture until that
        // preload finishes.
        TextureAvailible = false;
        if (_isPreloading)
        {
            Debug.Log("[CrossPromo Error]: currently loading banners");
            return;
        }

        _isPreloading = true;
        StartCoroutine(StartPreloading(secondsToWait));
    }

    private IEnumerator LoadBanners(Action callback = null)
    {
        Debug.Log("[CrossPromo] -> LoadBanners: _finalUrl= " + _finalUrl);
        WWW www = new WWW(_finalUrl);

        yield return www;

        // On error the callback is skipped and _banners keeps its old value, which is null on a
        // first fetch, so the next GetCachedBannerTexture call runs Init again.
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("[CrossPromo] -> LoadBanners: www.error= " + www.error);
            www.Dispose();
            yield break;
        }

        var json = new JSON(www.text);
        www.Dispose();
        _banners = FilterBanners(json.ToArray<JSON>("Banners"));
        _cachedClientInfo = json.ToJSON("ClientInfo");

        if (callback != null) callback();
    }

    private List<JSON> FilterBanners(IEnumerable<JSON> rawBanners)
    {
        // Both branches keep only banners whose Format.Code equals _bannerCode; only the finite
        // mode also drops IDs already shown today.
        if (InfiniteCrossPromo)
        {
            return rawBanners
                .Where(banner => banner.ToJSON("Format").ToString("Code") == _bannerCode)
                .ToList();
        }

        return rawBanners
            .Where(banner => banner.ToJSON("Format").ToString("Code") == _bannerCode)
            .Where(banner => !_bannersShownToday.Contains(banner.ToInt("ID")))
            .ToList();
    }

    private IEnumerator StartPreloading(float secondsToWait)
    {
        yield return new WaitForSeconds(secondsToWait);

        Debug.Log("[CrossPromo] -> StartPreloading: check!");
        // A banner already shown today is not loaded again, so it is saved once.
        _banners = FilterBanners(_banners);
        // An empty list ends loading for the day; NoMoreToday then blocks PreloadNext.
        if (_banners.Count <= 0)
        {
            Debug.Log("[CrossPromo] -> StartPreloading: no banners left");
            _isPreloading = false;
            NoMoreToday = true;
            yield break;
        }

        _cachedTexture = null;

        // Tries banners until one yields a texture. A failed banner is dropped so the loop can
        // end, except in infinite mode, where it stays and can be chosen again.
        while (_cachedTexture == null && _banners.Count > 0)
        {
            var chosenBanner = ChooseBanner(_banners);
            yield return StartCoroutine(TryLoadBanner(chosenBanner));

            if (_cachedTexture == null && !InfiniteCrossPromo)
            {
                _banners.Remove(chosenBanner);
            }
        }

        // A texture was found, and TryLoadBanner has already cleared _isPreloading.
        if (_banners.Count > 0)
            yield break;

        Debug.Log("[CrossPromo]: No more crosspromo today");
        NoMoreToday = true;
        _isPreloading = false;
    }

    /// <summary>
    /// Weighted pick: a random point in [0, total] is walked through the weights. Example: weights
    /// 1 and 3 give a total of 4; with random 2.5, 2.5 - 1 = 1.5 stays positive and 1.5 - 3 = -1.5
    /// selects the second banner. The last return covers a remainder still above zero after all
    /// weights are subtracted.
    /// </summary>
    private JSON ChooseBanner(IList<JSON> banners)
    {
        var weightArray = new float[banners.Count];
        var totalWeight = 0f;

        for (var i = 0; i < banners.Count; i++)
        {
            weightArray[i] = banners[i].ToFloat("Weight");
            totalWeight += weightArray[i];
        }

        var random = UnityEngine.Random.Range(0f, totalWeight);

        for (var j = 0; j < weightArray.Length; j++)
        {
            random -= weightArray[j];
            if (random <= 0f) return banners[j];
        }

        return banners[banners.Count - 1];
    }

    private IEnumerator TryLoadBanner(JSON banner)
    {
        var bannerPath = banner.ToJSON("DisplayInfo").ToString("path");
        // PromoUrl's scheme is prefixed, so CDNBaseUrl is read as having no scheme.
        var bannerUrl = new Uri(PromoUrl).Scheme + ":" + _cachedClientInfo.ToString("CDNBaseUrl") + bannerPath;

        // Slashes become dashes, so each banner path maps to one flat file name: "/a/b.jpg" gives
        // "-a-b.jpg" in the crosspromo folder.
        bannerPath = bannerPath.Replace('/', '-');
        var bannerFullPath = Application.persistentDataPath + "/crosspromo/" + bannerPath;

        Texture2D tempTexture = null;
        var readFromCache = false;

        try
        {
            if (File.Exists(bannerFullPath))
            {
                byte[] bytes;
                using (var fileStream = new FileStream(bannerFullPath, FileMode.Open))
                {
                    bytes = new byte[fileStream.Length];
                    fileStream.Read(bytes, 0, (int) fileStream.Length);
                }

                var format = banner.ToJSON("Format");
                // The texture's starting size comes from the banner's Format; LoadImage then fills
                // it from the file bytes.
                tempTexture = new Texture2D(format.ToInt("Width"), format.ToInt("Height"), TextureFormat.RGB24, false);
                // A file that doesn't decode, e.g. one cut short by a failed write, is downloaded
                // again.
                readFromCache = tempTexture.LoadImage(bytes);
            }
        }
        catch (Exception ex)
        {
            // Any read or decode exception falls through to a download.
            Debug.Log("[CrossPromo] -> TryLoadBanner: exception = " + ex);
            readFromCache = false;
        }

        if (!readFromCache)
        {
            WWW www = new WWW(bannerUrl);
            yield return www;
            // On error _cachedTexture stays null, so StartPreloading handles this banner as a
            // failed load.
            if (www.error != null)
            {
                _isPreloading = false;
                Debug.Log("[CrossPromo Error]: Error loading crosspromo image:\n" + www.error);
                www.Dispose();
                yield break;
            }

            tempTexture = www.texture;
            www.Dispose();
            try
            {
                // Saved as a JPG at quality 85 under the path-derived name, whatever the source
                // format; the next try reads it back with LoadImage.
                using (FileStream fileStream = new FileStream(bannerFullPath, FileMode.Create))
                {
                    byte[] jpgByteArray = tempTexture.EncodeToJPG(85); // 85% quality JPG
                    Debug.Log("[CrossPromo] -> TryLoadBanner: Caching banner");
                    fileStream.Write(jpgByteArray, 0, jpgByteArray.Length);
                }
            }
            catch (Exception ex)
            {
                // A failed write only loses the cache copy; the downloaded texture is still used.
                Debug.Log("[CrossPromo] -> TryLoadBanner: exception = " + ex);
            }
        }
        
        TextureAvailible = tempTexture != null;
        
        if (TextureAvailible)
        {
            _cachedTexture = tempTexture;

            // From here Url and BundleId describe the banner just loaded, which may differ from
            // one already handed out.
            Url = banner.ToString("Url");
            BundleId = banner.ToString("CustomSchemeUrl");

            if (!InfiniteCrossPromo) // need for cycling the crosspromo
                _bannersShownToday.Add(banner.ToInt("ID"));
        }
        
        Debug.Log("[CrossPromo]: Preloading " + (TextureAvailible ? "succeed" : "failed"));
        _isPreloading = false;
    }

    private void LoadPrefs()
    {
        // The day is stored in the short date format "d" and parsed back with DateTime.Parse; a
        // missing key counts as today.
        _crosspromoLastDay = PlayerPrefs.GetString("CrossPromoLastDay", DateTime.Today.ToString("d"));

        // Same day: the shown IDs are restored from the {"list": [...]} JSON. Any other day starts
        // with an empty list.
        if (DateTime.Parse(_crosspromoLastDay).Equals(DateTime.Today))
        {
            var banners = new JSON(PlayerPrefs.GetString("ShowedBannersToday", "{\"list\": []}"));
            _bannersShownToday = new List<int>(banners.ToArray<int>("list"));
            Debug.Log("[CrossPromo]: Loaded banners today: " + banners.serialized);
        }
        else
        {
            _bannersShownToday = new List<int>();
            Debug.Log("[CrossPromo]: Refresh days");
        }
    }

    private void SavePrefs()
    {
        PlayerPrefs.SetString("CrossPromoLastDay", DateTime.Today.ToString("d"));
        // Writes the same {"list": [...]} shape that LoadPrefs reads, stamped with today's date.
        PlayerPrefs.SetString("ShowedBannersToday", new JSON {fields = {{"list", _bannersShownToday}}}.serialized);
    }

    private void CheckOldCachedFiles()
    {
        var bannerPath = Application.persistentDataPath + "/crosspromo/";
        try
        {
            // A new folder has no old files to check; TryLoadBanner writes into it later.
            if (!Directory.Exists(bannerPath))
            {
                Directory.CreateDirectory(bannerPath);
                return;
            }

            var files = Directory.GetFiles(bannerPath);
            foreach (var file in files)
            {
                var info = new FileInfo(file);
                // Deletes files last accessed more than _daysToStore days ago, which is 30 by
                // default.
                if ((DateTime.Now - info.LastAccessTime).TotalDays > _daysToStore) File.Delete(file);
            }
        }
        catch (Exception ex)
        {
            // Failures are only logged, and the cache keeps its files.
            Debug.Log("[CrossPromo] -> CheckOldCachedFiles: exception= " + ex);
        }
    }
}
