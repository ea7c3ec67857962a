/*
 * Fetches a device identifier from a Java object through AndroidJavaObject. Init creates that
 * object and registers this GameObject's name and GetIDCallback as the reply target. Getidfv_gadid
 * stores the caller's callback and asks Java for the id, and GetIDCallback passes the answer on.
 * If a call throws or the reply is empty, SystemInfo.deviceUniqueIdentifier is passed instead.
 */
using UnityEngine;

public class DeviceIdBridge : MonoBehaviour
{
    AndroidJavaObject _javaObject;

    System.Action<string> _callback;

    // Use this for initialization
    public void Init()
    {
        try
        {
            _javaObject = new AndroidJavaObject("com.brileren.plugins.UnityIdBridge");
            _javaObject.Call("Init", gameObject.name, "GetIDCallback");
        }
        catch
        {
        }

    }

    public void Getidfv_gadid(System.Action<string> callback)
    {
        try
        {
            _callback = callback;
            // If Init never succeeded, _javaObject is null, so this throws and the catch answers
            // with the fallback id.
            _javaObject.Call("TakeId");
        }
        catch
        {
            if (callback != null)
                callback(SystemInfo.deviceUniqueIdentifier);
        }
    }

    public void GetIDCallback(string id)
    {
        if (_callback != null)
        {
            if (! string.IsNullOrEmpty(id))
                _callback(id);
            else
                _callback(SystemInfo.deviceUniqueIdentifier);
        }
    }

    public void Dispose()
    {
        if (_javaObject != null)
            _javaObject.Dispose();
    }

    public string GetAndroidID()
    {
        try {
            return _javaObject.Call<string>("GetAndroidID");
        }
        catch {            
            return string.Empty;
        }
    }
}
