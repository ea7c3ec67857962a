// Stand-in for OK's picture host, where the users' pic128x128 addresses point: plain HTTP on
// 127.0.0.1 at the port of the addresses in Odnoklassniki/ok_test_user.json. A GET of one of
// those addresses answers a blank 128x128 PNG; any other path is not found.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace Servers
{
	public static class AvatarServer
	{
		private const int SIZE = 128;

		private static HttpListener _listener;
		private static HashSet<string> _paths;
		private static byte[] _blankPng;

		public static void Start()
		{
			Stop();
			string file = Path.Combine(AppContext.BaseDirectory, "Odnoklassniki", "ok_test_user.json");
			List<Uri> addresses = JObject.Parse(File.ReadAllText(file)).SelectTokens("$..pic128x128").Select(t => new Uri((string)t)).ToList();
			_paths = new HashSet<string>(addresses.Select(a => a.AbsolutePath));
			_blankPng = _blankPng ?? CrossPromoServer.BlankPng(SIZE, SIZE);
			_listener = HttpStandIn.Start(addresses[0].Port, Answer);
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
			if (!_paths.Contains(context.Request.Url.AbsolutePath))
			{
				context.Response.StatusCode = 404;
				context.Response.Close();
				return;
			}
			CrossPromoServer.Write(context, "image/png", _blankPng);
		}
	}
}
