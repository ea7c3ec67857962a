/*
 * Asks an Android plugin whether the device is rooted, creating the Java object on first use and
 * reusing it afterwards; any exception, such as a missing plugin, yields false.
 */
using UnityEngine;

public class SuperUserDetector : MonoBehaviour
{
	private AndroidJavaObject _plugin;
	private const string JAVA_PACKAGE = "com.mitaro.rootdetector.Detector";
	private const string METHOD_NAME = "IsDeviceRooted";
	
	public bool IsSuperUser()
	{
		try
		{
			CheckPluginObject();
			
			return _plugin.Call<bool>(METHOD_NAME);
		}
		catch
		{
			return false;
		}
	}
	
	private void CheckPluginObject()
	{
		if (_plugin == null) 
		{
			_plugin = new AndroidJavaObject(JAVA_PACKAGE);
		}
	}
}
