/// <summary>
/// Params with app and document version strings, serialized under "app_version" and "doc_version".
/// </summary>
public class SalesScheduleParams
{
    public string app_version;
    public string doc_version;

    private const string APP_VERSION = "app_version";
    private const string DOC_VERSION = "doc_version";

    public SalesScheduleParams()
    {
    }

    public JsonObject.JSON ToJsonObject()
    {
        return new JsonObject.JSON { fields = { { APP_VERSION, app_version }, { DOC_VERSION, doc_version } } };
    }
}
