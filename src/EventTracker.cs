using UnityEngine;

/// <summary>
/// Sends the cross promotion's own event JSON. Here it goes to the log, one line each.
/// </summary>
public class EventTracker
{
    private static EventTracker _instance;

    public static EventTracker Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new EventTracker();
            }
            return _instance;
        }
    }

    public void Send(string json)
    {
        Debug.Log("[EventTracker] " + json);
    }
}
