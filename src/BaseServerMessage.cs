       /// <summary>
       /// Base for client requests: holds the method name and request id, and ToJsonObject builds
       /// JSON with just those two fields, to which each subclass adds "params" before serializing.
       /// </summary>
       public class BaseServerMessage
       {
	       public string method;
	       public int requestId;
	       
	       protected const string METHOD_KEY = "method";
	       protected const string PARAMS_KEY = "params";
	       protected const string REQUEST_ID_KEY = "requestId";
	       
	       public BaseServerMessage ()
	       {
	       }

	       protected JsonObject.JSON ToJsonObject ()
	       {
		       return new JsonObject.JSON {fields = {{METHOD_KEY, method}, {REQUEST_ID_KEY, requestId}}};
	       }
       }
