// Stand-in for the WebViewObject plug-in (an in-game web view). No page is shown: the web view
// "opens" the page given to LoadURL and, PageTime seconds of game time later, hands its callback
// the URL the page ends on for a user who pressed its post button: the page's return address
// (the st.return parameter, as the OK post widget uses) + "?result=" + the escaped answer
// {"type":"success"}. A page without a return address hands back its own URL.
using System;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
	/// <summary>Seconds of game time the user spends on the page.</summary>
	public const float PageTime = 1f;

	/// <summary>Text of the web view's close button.</summary>
	public static string ExitButtonLabel;

	private Action<string> _callback;

	private bool _visible;

	/// <summary>Forgets the web views' cookies; the stand-in's pages keep no sessions, so this only
	/// logs.</summary>
	public static void ClearCookies()
	{
		Debug.Log("[WebViewObject] cookies cleared");
	}

	public void Init(Action<string> cb)
	{
		_callback = cb;
	}

	public void SetVisibility(bool visibility)
	{
		_visible = visibility;
	}

	public void LoadURL(string url)
	{
		string result = url;
		string returnUrl = QueryValue(url, "st.return");
		if (!string.IsNullOrEmpty(returnUrl))
			result = returnUrl + "?result=" + Uri.EscapeDataString("{\"type\":\"success\"}");
		Debug.Log("[WebViewObject] open " + url);
		StubTicker.After(PageTime, () =>
		{
			// A web view closed (destroyed) before the user finished reports nothing.
			if (this != null && _callback != null)
				_callback(result);
		});
	}

	private static string QueryValue(string url, string name)
	{
		int query = url.IndexOf('?');
		if (query < 0)
			return null;
		foreach (string pair in url.Substring(query + 1).Split('&'))
		{
			int eq = pair.IndexOf('=');
			if (eq > 0 && pair.Substring(0, eq) == name)
				return Uri.UnescapeDataString(pair.Substring(eq + 1));
		}
		return null;
	}
}
