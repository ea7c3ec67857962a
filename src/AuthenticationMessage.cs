/// <summary>
/// Builds the "authentication/start" request with request id 0, serialized as the base method and
/// requestId fields plus a "params" object.
/// </summary>
public class AuthenticationMessage : BaseServerMessage
{
		public AuthenticationMessageParams @params;

		public AuthenticationMessage ()
		{
				method = "authentication/start";
				requestId = 0;
				@params = new AuthenticationMessageParams();
		}
		
		public string ToJsonString ()
		{
				JsonObject.JSON json = ToJsonObject ();
				json.fields.Add (PARAMS_KEY, @params.ToJsonObject ());
				return json.serialized;
		}
}
