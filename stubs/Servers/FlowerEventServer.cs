// Stand-in for the flower event server that FlowerEventDataHolder asks (Configuration
// "flower_event_url"): plain HTTP on 127.0.0.1. Every GET answers the events list in the format
// FlowerEventData.CreateDataFromRemoteJson parses: one flower event (event_type 1) that started
// when the server started and runs for a week (or the time a test gives), with the seconds it has
// left.
using System;
using System.Net;
using System.Text;

namespace Servers
{
	public static class FlowerEventServer
	{
		private const int FLOWER_EVENT_TYPE = 1;
		private static TimeSpan _duration;

		private static HttpListener _listener;
		private static DateTime _eventStart;

		public static void Start(int port)
		{
			Start(port, TimeSpan.FromDays(7));
		}

		public static void Start(int port, TimeSpan duration)
		{
			Stop();
			_eventStart = DateTime.UtcNow;
			_duration = duration;
			_listener = HttpStandIn.Start(port, Answer);
		}

		public static void Stop()
		{
			if (_listener != null)
			{
				_listener.Close();
				_listener = null;
			}
		}

		private static void Answer(HttpListenerContext context)
		{
			int secondsLeft = (int)Math.Max(0, (_eventStart + _duration - DateTime.UtcNow).TotalSeconds);
			string body = "{\"events\":[{\"id\":1,\"event_type\":" + FLOWER_EVENT_TYPE + ",\"left_seconds\":" + secondsLeft + "}]}";
			byte[] bytes = Encoding.UTF8.GetBytes(body);
			context.Response.ContentType = "application/json";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}
	}
}
