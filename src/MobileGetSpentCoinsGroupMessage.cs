/// <summary>
/// Builds the spent-coins-group request: base method and requestId fields plus a params object
/// carrying the pay log key.
/// </summary>
public class MobileGetSpentCoinsGroupMessage : BaseServerMessage
{
    public MobileGetSpentCoinsGroupParams @params;

    public MobileGetSpentCoinsGroupMessage()
    {
        method = "authentication/mobileGetSpentCoinsGroup";
        @params = new MobileGetSpentCoinsGroupParams();
    }

    public string ToJsonString()
    {
        JsonObject.JSON json = ToJsonObject();
        json.fields.Add(PARAMS_KEY, @params.ToJsonObject());
        return json.serialized;
    }
}
