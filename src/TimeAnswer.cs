/// <summary>
/// The game server's answer to authentication/getServerTime:
/// {"success":..., "data":{"success":..., "unix_time":...}}. A reply that isn't JSON (the
/// "no connection" and "timeout" replies of SocketWorker) reads as unsuccessful.
/// </summary>
public class TimeAnswer
{
    public bool success;
    public TimeAnswerData data;

    public TimeAnswer()
    {
        data = new TimeAnswerData();
    }

    public static TimeAnswer CreateFromJson(string json)
    {
        TimeAnswer answer = new TimeAnswer();
        if (string.IsNullOrEmpty(json) || !json.TrimStart().StartsWith("{"))
            return answer;

        JsonObject.JSON root = new JsonObject.JSON(json);
        answer.success = root.ToBoolean("success");
        JsonObject.JSON data = root.ToJSON("data");
        if (data != null)
        {
            answer.data.success = data.ToBoolean("success");
            answer.data.unix_time = data.ToInt("unix_time");
        }
        return answer;
    }

    public class TimeAnswerData
    {
        public bool success;
        public int unix_time;
    }
}
