/*
 * Asks an Android plugin class for the path of the filesauth.data file and returns it, or an empty
 * string when the Java call throws. The Java object is disposed after the call.
 */
using UnityEngine;

public class OldDataPath
{
	private const string CLASS_PATH = "com.mitaro.plugin.OldDataPath";
	private const string METHOD_NAME = "GetOldDataPath";
	private const string AUTH_FILE = "filesauth.data";
	
	public static string GetAuthDataPath()
	{
		string path = string.Empty; 
		AndroidJavaObject plugin = new AndroidJavaObject(CLASS_PATH);
		
		if (plugin != null) 
		{
			try
			{
				path = plugin.Call<string>(METHOD_NAME, AUTH_FILE);
			}
			catch(System.Exception ex)
			{
				Debug.Log(ex);
			}
			plugin.Dispose();
		}
		
		return path;
	}
}
