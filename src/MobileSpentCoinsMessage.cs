/// <summary>
/// Builds the spent-coins request, combining base method and requestId with params holding a pay
/// log key and a spent amount.
/// </summary>
public class MobileSpentCoinsMessage : BaseServerMessage
{
    public MobileSpentCoinsParams @params;

    public MobileSpentCoinsMessage()
    {
        method = "authentication/mobileSpentCoins";
        @params = new MobileSpentCoinsParams();
    }

    public string ToJsonString()
    {
        JsonObject.JSON json = ToJsonObject();
        json.fields.Add(PARAMS_KEY, @params.ToJsonObject());
        return json.serialized;
    }
}
