/*
 * Holds one event's state and builds it from three JSON sources: a local schedule that works out
 * the current or next run, a remote list from which the first flower-type event with seconds left
 * is taken, and a stored record written by ToJsonObject. None of these carry checkpoints, which
 * are filled separately through SetCheckpointsInfo.
 */
using JsonObject;
using System;
using System.Linq;

public class FlowerEventData
{
    public int id;
    public DateTime EndTime;
    /// <summary>
    /// Counted down by the controller's timer while EndTime stays fixed.
    /// </summary>
    public TimeSpan TimeLeft;
    public int LevelsCompleted;
    public FlowerEventCheckpointInfo[] Checkpoints;
    /// <summary>
    /// 0, 1 or 2: how far the controller's briefing sequence has got.
    /// </summary>
    public int EventInfoShowStage;        

    const string ID_KEY = "id";
    const string TIMER_END_KEY = "date_end";
    const string SECONDS_LEFT_KEY = "left_seconds";
    const string LEVELS_COMPLETED_KEY = "levels_completed";
    public const string CHECKPOINTS_KEY = "checkpoints";
    const string BRIEFING_SHOWN_KEY = "briefing_shown";

    public const string FLOWER_EVENT_DATA_KEY = "flower_event_data";
    public const string TIMER_START_KEY = "date_start";
    const string EVENT_DURATION_KEY = "seconds_duration";
    const string EVENT_DAYS_PERIOD_KEY = "days_period";

    public const string ALL_EVENTS_KEY = "events";
    public const string EVENT_TYPE_KEY = "event_type";
    public const int FLOWER_EVENT_TYPE_ID = 1;

    public FlowerEventData()
    {
        // A fresh instance has no checkpoints rather than null.
        Checkpoints = new FlowerEventCheckpointInfo[0];
    }

    public static FlowerEventData CreateDataFromLocalJson(JsonObject.JSON json)
    {
        FlowerEventData data = new FlowerEventData();
        var flowerEventData = json.ToJSON(FLOWER_EVENT_DATA_KEY);
        DateTime startPoint;
        DateTime currentTime = DateTime.UtcNow;
        if (DateTime.TryParse(flowerEventData.ToString(TIMER_START_KEY), out startPoint))
        {
            // Duration is stored in seconds.
            TimeSpan duration = new TimeSpan(flowerEventData.ToInt(EVENT_DURATION_KEY) * TimeSpan.TicksPerSecond);
            TimeSpan repeatPeriod = new TimeSpan(flowerEventData.ToInt(EVENT_DAYS_PERIOD_KEY) * TimeSpan.TicksPerDay);

            // Steps the start forward by the repeat period until the current or next run has not
            // ended; with a zero period the start stays, and a past run stays ended.
            while (repeatPeriod.Ticks > 0 && startPoint + duration < currentTime)
            {
                startPoint += repeatPeriod;
            }

            // Example: start day 0, duration 2 days, period 7, now day 8: the loop moves start to
            // day 7, giving EndTime day 9 and one day left. At day 10 it moves to day 14, not yet
            // begun, so TimeLeft is zero.
            if (startPoint > currentTime)
            {
                data.id = -1;
                data.EndTime = currentTime;
                data.TimeLeft = new TimeSpan(0);
                data.EventInfoShowStage = 0;
                data.LevelsCompleted = 0;
            }
            else
            {
                data.EndTime = startPoint + duration;
                data.id = -1;
                data.TimeLeft = data.EndTime - currentTime;
            }            
        }
        else
        {
            // A missing or unparseable start is fatal rather than defaulted.
            throw new Exception("Wrong date/time format, or could not found key: date_start");
        }

        return data;
    }

    public static FlowerEventData CreateDataFromRemoteJson(JsonObject.JSON json)
    {
        FlowerEventData flowerEventData = null;
        // Without an events key the result is null; with one but no qualifying flower event, an
        // empty instance with zero TimeLeft is returned.
        if (json.fields.ContainsKey(ALL_EVENTS_KEY))
        {
            var events = json.ToArray<JsonObject.JSON>(ALL_EVENTS_KEY);

            events = events.Where(x => x.ToInt(EVENT_TYPE_KEY) == FLOWER_EVENT_TYPE_ID).ToArray();
            var flowerEvent = events.FirstOrDefault(x => x.ToInt(SECONDS_LEFT_KEY) > 0);

            flowerEventData = new FlowerEventData();

            if (flowerEvent != null)
            {
                flowerEventData.id = flowerEvent.ToInt(ID_KEY);
                flowerEventData.TimeLeft = new TimeSpan(flowerEvent.ToInt(SECONDS_LEFT_KEY) * TimeSpan.TicksPerSecond);
                // EndTime comes from the local clock, since the remote entry gives only seconds
                // left.
                flowerEventData.EndTime = DateTime.UtcNow + flowerEventData.TimeLeft;
            }
        }
        return flowerEventData;
    }

    /// <summary>
    /// Reads back what ToJsonObject writes; Checkpoints stay empty, and an unparseable end date
    /// leaves EndTime at DateTime.MinValue, as TryParse assigns that on failure.
    /// </summary>
    public static FlowerEventData CreateDataFromPlayerPrefs(JsonObject.JSON json)
    {
        FlowerEventData newData = new FlowerEventData();
        newData.id = json.ToInt(ID_KEY);
        DateTime.TryParse(json.ToString(TIMER_END_KEY), out newData.EndTime);
        newData.TimeLeft = new TimeSpan(json.ToInt(SECONDS_LEFT_KEY) * TimeSpan.TicksPerSecond);
        newData.LevelsCompleted = json.ToInt(LEVELS_COMPLETED_KEY);
        newData.EventInfoShowStage = json.ToInt(BRIEFING_SHOWN_KEY);
        
        return newData;
    }

    public void SetCheckpointsInfo(JsonObject.JSON[] json)
    {
        // Keeps JSON order, which the controller relies on for reward window indices.
        Checkpoints = new FlowerEventCheckpointInfo[json.Length];
        for(int i=0; i<json.Length; i++)
        {
            Checkpoints[i] = new FlowerEventCheckpointInfo(json[i]);
        }
    }

    /// <summary>
    /// Checkpoints are not written, matching CreateDataFromPlayerPrefs.
    /// </summary>
    public JsonObject.JSON ToJsonObject()
    {
        return new JsonObject.JSON()
        {
            fields =
            {
                { ID_KEY, id },
                { TIMER_END_KEY, EndTime.ToString() },
                { SECONDS_LEFT_KEY, TimeLeft.TotalSeconds },
                { LEVELS_COMPLETED_KEY, LevelsCompleted },
                { BRIEFING_SHOWN_KEY, EventInfoShowStage } 
            }
        };
    }
}
