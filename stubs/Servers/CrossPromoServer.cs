// Stand-in for the cross promotion server that CrossPromo asks (Configuration "cross_promo_url"):
// plain HTTP on 127.0.0.1. A GET of the promo path answers the banner list in the format CrossPromo
// parses ("Banners" of the requested format code, "ClientInfo" with a scheme-less CDNBaseUrl
// pointing back here); a GET of /banners/ID.png answers a blank 960x640 PNG.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Servers
{
	/// <summary>
	/// Answers every request from one HttpListener: a path under /banners/ gets the same blank
	/// 960x640 PNG whatever its id, and any other path gets the fixed banner list as JSON, echoing
	/// the acceptedFormats and clientId query values and pointing each image back at this port.
	/// BlankPng builds the PNG by hand (white RGB rows, each led by filter byte 0, one zlib IDAT, a
	/// CRC-32 per chunk), and AvatarServer reuses it with Write.
	/// </summary>
	public static class CrossPromoServer
	{
		private const int WIDTH = 960;
		private const int HEIGHT = 640;

		// The promoted games: banner id, weight and app id.
		private static readonly object[][] Banners =
		{
			new object[] { 1, 1.0, "com.example.farmfriends" },
			new object[] { 2, 3.0, "com.example.orchard" },
		};

		private static HttpListener _listener;
		private static int _port;
		private static byte[] _blankPng;

		public static void Start(int port)
		{
			Stop();
			_port = port;
			_blankPng = _blankPng ?? BlankPng(WIDTH, HEIGHT);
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
			string path = context.Request.Url.AbsolutePath;
			if (path.StartsWith("/banners/"))
			{
				Write(context, "image/png", _blankPng);
				return;
			}

			string format = context.Request.QueryString["acceptedFormats"] ?? string.Empty;
			var banners = new JArray();
			foreach (object[] banner in Banners)
			{
				banners.Add(new JObject
				{
					["ID"] = (int)banner[0],
					["Weight"] = (double)banner[1],
					["Url"] = "http://127.0.0.1:" + _port + "/play/" + banner[2],
					["CustomSchemeUrl"] = (string)banner[2],
					["Format"] = new JObject { ["Code"] = format, ["Width"] = WIDTH, ["Height"] = HEIGHT },
					["DisplayInfo"] = new JObject { ["path"] = "/banners/" + banner[0] + ".png" },
				});
			}
			var answer = new JObject
			{
				["Banners"] = banners,
				["ClientInfo"] = new JObject
				{
					["Id"] = context.Request.QueryString["clientId"] ?? string.Empty,
					["CDNBaseUrl"] = "//127.0.0.1:" + _port,
				},
			};
			Write(context, "application/json", Encoding.UTF8.GetBytes(answer.ToString(Newtonsoft.Json.Formatting.None)));
		}

		internal static void Write(HttpListenerContext context, string contentType, byte[] bytes)
		{
			context.Response.ContentType = contentType;
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		// A white RGB image: signature, IHDR, one zlib IDAT of the rows, IEND.
		internal static byte[] BlankPng(int width, int height)
		{
			var raw = new byte[(width * 3 + 1) * height];
			for (int y = 0; y < height; y++)
			{
				int row = y * (width * 3 + 1);
				raw[row] = 0;
				for (int i = 1; i <= width * 3; i++)
					raw[row + i] = 255;
			}
			byte[] idat;
			using (var ms = new MemoryStream())
			{
				using (var z = new ZLibStream(ms, CompressionLevel.Optimal, true))
					z.Write(raw, 0, raw.Length);
				idat = ms.ToArray();
			}
			var ihdr = new byte[13];
			WriteInt(ihdr, 0, width);
			WriteInt(ihdr, 4, height);
			ihdr[8] = 8;
			ihdr[9] = 2;
			using (var png = new MemoryStream())
			{
				png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
				Chunk(png, "IHDR", ihdr);
				Chunk(png, "IDAT", idat);
				Chunk(png, "IEND", new byte[0]);
				return png.ToArray();
			}
		}

		private static void Chunk(Stream s, string type, byte[] data)
		{
			var len = new byte[4];
			WriteInt(len, 0, data.Length);
			s.Write(len, 0, 4);
			byte[] typeAndData = new byte[4 + data.Length];
			Encoding.ASCII.GetBytes(type).CopyTo(typeAndData, 0);
			data.CopyTo(typeAndData, 4);
			s.Write(typeAndData, 0, typeAndData.Length);
			var crc = new byte[4];
			WriteInt(crc, 0, (int)Crc32(typeAndData));
			s.Write(crc, 0, 4);
		}

		private static void WriteInt(byte[] b, int at, int v)
		{
			b[at] = (byte)(v >> 24);
			b[at + 1] = (byte)(v >> 16);
			b[at + 2] = (byte)(v >> 8);
			b[at + 3] = (byte)v;
		}

		private static uint Crc32(byte[] data)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in data)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
			}
			return ~crc;
		}
	}
}
