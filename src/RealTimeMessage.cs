/// <summary>
/// Builds the server-time request: base method and requestId plus a params object holding the user
/// id.
/// </summary>
public class RealTimeMessage : BaseServerMessage
{
    public RealTimeMessageParams @params;

    public RealTimeMessage()
    {
        method = "authentication/getServerTime";
        @params = new RealTimeMessageParams();
    }

    public string ToJsonString()
    {
        JsonObject.JSON json = ToJsonObject();
        json.fields.Add(PARAMS_KEY, @params.ToJsonObject());
        return json.serialized;
    }
}
