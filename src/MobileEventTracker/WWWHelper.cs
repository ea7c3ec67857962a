using System.Text;
using UnityEngine;
using System;
using System.Collections;

namespace MobileEventTracker
{
	/// <summary>
	/// Coroutine around a WWW POST that hands back either the response text or the literal
	/// "timeout".
	/// </summary>
	public class WWWHelper
	{
		private UTF8Encoding _encoding = new UTF8Encoding();
		
		//как будем ждать ответ от сервера. время таймаута в секундах = WebRequestTimeout переделанное в секунды
		public Configuration Configuration;
		
		public WWWHelper()
		{
		}
		
		public IEnumerator Post(string url, string jsonString, Action<string> callback)
		{
			WWW www = new WWW(url, _encoding.GetBytes(jsonString));
			float timer = 0f;
			float timeout = 5f; //если не указан конфиг то делаем 5 секундный таймаут
			
			if (Configuration != null)
			{
				// Milliseconds to seconds, so a WebRequestTimeout of 2500 gives 2.5 seconds.
				timeout = (Configuration.WebRequestTimeout)/1000f;
 			}
				
			// Polls once a second, so completion is seen up to a second late. A request error is
			// also reported as "timeout".
			while (timer < timeout) 
			{
				yield return new WaitForSeconds(1);
				timer++;
				
				if (www.isDone) 
				{
					if (!string.IsNullOrEmpty(www.error)) 
					{
						Debug.LogWarning(www.error);
						www.Dispose();
						callback("timeout");
						yield break;
					}
					else 
					{
						callback(www.text);
						www.Dispose();
						yield break;
					}
				}
			}
			
			www.Dispose();
			callback("timeout");
		}
	}
}
