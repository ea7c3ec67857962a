/// <summary>
/// Builds the sales schedule request from the base method and requestId plus params holding the app
/// and document versions.
/// </summary>
public class SalesScheduleMessage : BaseServerMessage
{
    public SalesScheduleParams @params;

    public SalesScheduleMessage()
    {
        method = "authentication/getMobileActions";
        @params = new SalesScheduleParams();
    }

    public string ToJsonString()
    {
        JsonObject.JSON json = ToJsonObject();
        json.fields.Add(PARAMS_KEY, @params.ToJsonObject());
        return json.serialized;
    }
}
