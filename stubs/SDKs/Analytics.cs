// Stand-in for the AppMetrica (Yandex) and AppsFlyer analytics SDKs: what the files call
// (AppMetrica.Instance.ReportError, AppsFlyer.trackRichEvent). Reports go to the log.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AppMetrica
{
	private static readonly AppMetrica _instance = new AppMetrica();

	public static AppMetrica Instance
	{
		get { return _instance; }
	}

	public void ReportError(string condition, string stackTrace)
	{
		Debug.Log("[AppMetrica] error: " + condition + "\n" + stackTrace);
	}
}

public static class AppsFlyer
{
	public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
	{
		string values = eventValues == null ? string.Empty : string.Join(", ", eventValues.Select(p => p.Key + "=" + p.Value));
		Debug.Log("[AppsFlyer] " + eventName + ": " + values);
	}
}
