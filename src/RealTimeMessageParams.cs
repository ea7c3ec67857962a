/// <summary>
/// Params holding a single user id, serialized under the "uid" key.
/// </summary>
public class RealTimeMessageParams
{
    public string uid;
    private const string UID_KEY = "uid";

    public RealTimeMessageParams()
    {
    }

    public JsonObject.JSON ToJsonObject()
    {
        return new JsonObject.JSON { fields = { { UID_KEY, uid } } };
    }
}
