/// <summary>
/// A social network user as the game keeps it: the player's own profile and each friend.
/// Sex is 0 unknown, 1 female, 2 male. Written to and read from the saved social data with the
/// same keys.
/// </summary>
public class SocialProfile
{
    public string Uid;
    public string FirstName;
    public string PictureUrl;
    public string Country;
    public string City;
    public int Age;
    public int Sex;

    private const string UID_KEY = "Uid";
    private const string FIRST_NAME_KEY = "FirstName";
    private const string PICTURE_URL_KEY = "PictureUrl";
    private const string COUNTRY_KEY = "Country";
    private const string CITY_KEY = "City";
    private const string AGE_KEY = "Age";
    private const string SEX_KEY = "Sex";

    public JsonObject.JSON ToJsonObject()
    {
        JsonObject.JSON json = new JsonObject.JSON();
        json.fields.Add(UID_KEY, Uid);
        json.fields.Add(FIRST_NAME_KEY, FirstName);
        json.fields.Add(PICTURE_URL_KEY, PictureUrl);
        json.fields.Add(COUNTRY_KEY, Country);
        json.fields.Add(CITY_KEY, City);
        json.fields.Add(AGE_KEY, Age);
        json.fields.Add(SEX_KEY, Sex);
        return json;
    }

    /// <summary>
    /// A missing object leaves the profile empty (no Uid).
    /// </summary>
    public void ReadFromJson(JsonObject.JSON json)
    {
        if (json == null)
            return;

        Uid = json.ToString(UID_KEY);
        FirstName = json.ToString(FIRST_NAME_KEY);
        PictureUrl = json.ToString(PICTURE_URL_KEY);
        Country = json.ToString(COUNTRY_KEY);
        City = json.ToString(CITY_KEY);
        Age = json.ToInt(AGE_KEY);
        Sex = json.ToInt(SEX_KEY);
    }
}
