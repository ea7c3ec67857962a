// Stand-in for the game's own server, which SocketWorker (src/SocketWorker.cs) talks to.
// TCP on 127.0.0.1, one JSON message a line each way. It answers the methods the message classes
// name (authentication/start, friends/get_best_friends_mobile, authentication/mobileSpentCoins,
// authentication/mobileGetSpentCoinsGroup, authentication/getServerTime,
// authentication/getMobileActions) in the formats ServerDataModel, TimeAnswer, SaleSchedule and
// SocialWorker parse, from an in-memory store filled by the earlier requests: players by ppid
// with their synced progress and app friends, and the coins spent per pay log key. The player
// of a connection is the one its authentication/start named. At start the store takes the
// players of Servers/game_server_players.json (the test user's friends who play), as if they had
// synced from their own devices. The sales schedule comes from Servers/game_server_sales.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers
{
	public static class GameServer
	{
		private class PlayerRecord
		{
			public string Ppid;
			public string Type;
			public string FirstName;
			public string LastName;
			public long RegistrationDate;
			// season -> level -> (score, stars)
			public readonly SortedDictionary<int, SortedDictionary<int, int[]>> Levels = new SortedDictionary<int, SortedDictionary<int, int[]>>();
			public readonly SortedSet<int> Unlocked = new SortedSet<int>();
			public readonly SortedDictionary<int, bool[]> Bags = new SortedDictionary<int, bool[]>();
			public string[] Friends = new string[0];
		}

		private static readonly object _lock = new object();
		private static readonly Dictionary<string, PlayerRecord> _players = new Dictionary<string, PlayerRecord>();
		private static readonly Dictionary<string, double> _spentCoins = new Dictionary<string, double>();
		private static readonly List<TcpClient> _clients = new List<TcpClient>();
		private static TcpListener _listener;

		/// <summary>
		/// Starts listening on 127.0.0.1 (port 0: any free port) and returns the port. A running
		/// server keeps running and returns its port.
		/// </summary>
		public static int Start(int port)
		{
			lock (_lock)
			{
				if (_listener != null)
				{
					return ((IPEndPoint)_listener.LocalEndpoint).Port;
				}
				var listener = new TcpListener(IPAddress.Loopback, port);
				listener.Start();
				_listener = listener;
				string known = Path.Combine(AppContext.BaseDirectory, "Servers", "game_server_players.json");
				if (File.Exists(known))
				{
					string ppid = null;
					foreach (JObject player in JArray.Parse(File.ReadAllText(known)))
					{
						Authenticate(player, 0, ref ppid);
					}
				}
				new Thread(() => AcceptLoop(listener)) { IsBackground = true, Name = "GameServer" }.Start();
				return ((IPEndPoint)_listener.LocalEndpoint).Port;
			}
		}

		/// <summary>
		/// Stops listening, closes the connections and forgets the store.
		/// </summary>
		public static void Stop()
		{
			lock (_lock)
			{
				if (_listener != null)
				{
					_listener.Stop();
					_listener = null;
				}
				foreach (TcpClient client in _clients)
				{
					client.Close();
				}
				_clients.Clear();
				_players.Clear();
				_spentCoins.Clear();
			}
		}

		private static void AcceptLoop(TcpListener listener)
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = listener.AcceptTcpClient();
				}
				catch (Exception)
				{
					return;
				}
				lock (_lock)
				{
					_clients.Add(client);
				}
				new Thread(() => Serve(client)) { IsBackground = true, Name = "GameServer client" }.Start();
			}
		}

		private static void Serve(TcpClient client)
		{
			string sessionPpid = null;
			try
			{
				using (NetworkStream stream = client.GetStream())
				using (var reader = new StreamReader(stream, new UTF8Encoding(false)))
				using (var writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true })
				{
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						if (line.Trim().Length == 0)
						{
							continue;
						}
						JObject answer;
						try
						{
							answer = Handle(JObject.Parse(line), ref sessionPpid);
						}
						catch (Exception e)
						{
							answer = new JObject { ["success"] = false, ["requestId"] = -1, ["error"] = e.Message };
						}
						writer.WriteLine(answer.ToString(Formatting.None));
					}
				}
			}
			catch (Exception)
			{
				// The client went away.
			}
			finally
			{
				lock (_lock)
				{
					_clients.Remove(client);
				}
				client.Close();
			}
		}

		private static JObject Handle(JObject message, ref string sessionPpid)
		{
			string method = (string)message["method"];
			int requestId = (int?)message["requestId"] ?? 0;
			JObject p = message["params"] as JObject ?? new JObject();

			lock (_lock)
			{
				switch (method)
				{
					case "authentication/start":
						return Authenticate(p, requestId, ref sessionPpid);
					case "friends/get_best_friends_mobile":
						return BestFriends(p, requestId, sessionPpid);
					case "authentication/mobileSpentCoins":
						return SpentCoins(p, requestId);
					case "authentication/mobileGetSpentCoinsGroup":
						return SpentCoinsGroup(p, requestId);
					case "authentication/getServerTime":
						return Reply(true, requestId, new JObject { ["success"] = true, ["unix_time"] = Now() });
					case "authentication/getMobileActions":
						return SalesSchedule(p, requestId);
					default:
						var unknown = Reply(false, requestId, null);
						unknown["error"] = "unknown method " + method;
						return unknown;
				}
			}
		}

		/// <summary>
		/// Stores the sent progress (each level keeps its best score and stars, unlocked seasons
		/// and opened bags stay so) and the app friends, and answers the merged player with the
		/// last level of each friend who has played. firstEnterMobile is true when the ppid was new.
		/// </summary>
		private static JObject Authenticate(JObject p, int requestId, ref string sessionPpid)
		{
			string ppid = (string)p["ppid"];
			if (string.IsNullOrEmpty(ppid))
			{
				return Reply(false, requestId, null);
			}

			PlayerRecord player;
			bool isNew = !_players.TryGetValue(ppid, out player);
			if (isNew)
			{
				player = new PlayerRecord { Ppid = ppid, RegistrationDate = Now() };
				_players.Add(ppid, player);
			}
			player.Type = (string)p["type"];
			player.FirstName = (string)p["first_name"];
			player.LastName = (string)p["last_name"];
			player.Friends = (p["friends"] as JArray ?? new JArray()).Select(f => (string)f).ToArray();

			foreach (var season in Objects(p["levels_complete"]))
			{
				SortedDictionary<int, int[]> levels;
				if (!player.Levels.TryGetValue(season.Key, out levels))
				{
					levels = new SortedDictionary<int, int[]>();
					player.Levels.Add(season.Key, levels);
				}
				foreach (var level in Objects(season.Value))
				{
					int score = (int?)level.Value["score"] ?? 0;
					int stars = (int?)level.Value["stars"] ?? 0;
					int[] best;
					if (!levels.TryGetValue(level.Key, out best))
					{
						best = new int[2];
						levels.Add(level.Key, best);
					}
					best[0] = Math.Max(best[0], score);
					best[1] = Math.Max(best[1], stars);
				}
			}
			foreach (var season in Objects(p["unlocked_levels"]))
			{
				if ((bool?)season.Value["19"] == true)
				{
					player.Unlocked.Add(season.Key);
				}
			}
			foreach (var season in Objects(p["opened_bags_nerf"]))
			{
				bool[] bags;
				if (!player.Bags.TryGetValue(season.Key, out bags))
				{
					bags = new bool[3];
					player.Bags.Add(season.Key, bags);
				}
				for (int i = 0; i < bags.Length; i++)
				{
					bags[i] = bags[i] || (bool?)season.Value[(i + 1).ToString()] == true;
				}
			}

			sessionPpid = ppid;

			var friendsLastLevels = new JArray();
			foreach (string friendId in player.Friends)
			{
				PlayerRecord friend;
				if (friendId == null || !_players.TryGetValue(friendId, out friend))
				{
					continue;
				}
				var last = friend.Levels
					.SelectMany(s => s.Value.Where(l => l.Value[0] > 0).Select(l => new { Season = s.Key, Level = l.Key, Result = l.Value }))
					.LastOrDefault();
				if (last == null)
				{
					continue;
				}
				friendsLastLevels.Add(new JObject
				{
					["ppid"] = friend.Ppid,
					["season"] = last.Season,
					["level"] = last.Level,
					["score"] = last.Result[0],
					["stars"] = last.Result[1],
					["isLost"] = false,
					["isStuck"] = false
				});
			}

			return Reply(true, requestId, new JObject
			{
				["sync_success"] = true,
				["player"] = PlayerJson(player, isNew),
				["friends_last_levels"] = friendsLastLevels
			});
		}

		private static JObject PlayerJson(PlayerRecord player, bool isNew)
		{
			var levelsComplete = new JObject();
			foreach (var season in player.Levels)
			{
				var levels = new JObject();
				foreach (var level in season.Value)
				{
					levels[level.Key.ToString()] = new JObject { ["score"] = level.Value[0], ["stars"] = level.Value[1] };
				}
				levelsComplete[season.Key.ToString()] = levels;
			}
			var unlocked = new JObject();
			foreach (int season in player.Unlocked)
			{
				unlocked[season.ToString()] = new JObject { ["19"] = true };
			}
			var bags = new JObject();
			foreach (var season in player.Bags)
			{
				var opened = new JObject();
				for (int i = 0; i < season.Value.Length; i++)
				{
					if (season.Value[i])
					{
						opened[(i + 1).ToString()] = true;
					}
				}
				bags[season.Key.ToString()] = opened;
			}
			return new JObject
			{
				["ppid"] = player.Ppid,
				["type"] = player.Type,
				["first_name"] = player.FirstName,
				["last_name"] = player.LastName,
				["registration_date"] = player.RegistrationDate,
				["last_visit"] = Now(),
				["friends"] = new JArray(player.Friends),
				["levels_complete"] = levelsComplete,
				["unlocked_levels"] = unlocked,
				["opened_bags_nerf"] = bags,
				["firstEnterMobile"] = isNew
			};
		}

		/// <summary>
		/// The best results on one level of the connection's player's app friends who played it.
		/// </summary>
		private static JObject BestFriends(JObject p, int requestId, string sessionPpid)
		{
			PlayerRecord player;
			if (sessionPpid == null || !_players.TryGetValue(sessionPpid, out player))
			{
				return Reply(false, requestId, new JArray());
			}
			int season = (int?)p["season"] ?? 0;
			int level = (int?)p["level"] ?? 0;

			var data = new JArray();
			foreach (string friendId in player.Friends)
			{
				PlayerRecord friend;
				SortedDictionary<int, int[]> levels;
				int[] result;
				if (friendId != null && _players.TryGetValue(friendId, out friend)
					&& friend.Levels.TryGetValue(season, out levels)
					&& levels.TryGetValue(level, out result) && result[0] > 0)
				{
					data.Add(new JObject
					{
						["ppid"] = friend.Ppid,
						["data"] = new JObject { ["score"] = result[0], ["stars"] = result[1] }
					});
				}
			}
			return Reply(true, requestId, data);
		}

		private static JObject SpentCoins(JObject p, int requestId)
		{
			string key = (string)p["payLogKey"];
			if (string.IsNullOrEmpty(key))
			{
				return Reply(false, requestId, null);
			}
			double spent;
			_spentCoins.TryGetValue(key, out spent);
			_spentCoins[key] = spent + ((double?)p["spentCoins"] ?? 0);
			return Reply(true, requestId, null);
		}

		/// <summary>
		/// The payment group by the sum spent under the key (the stand-in's own steps): 0 nothing,
		/// 1 up to 10, 2 up to 100, 3 above. The client reads "success":true and a one-digit
		/// "payGroup" by position, so both stay at the top level.
		/// </summary>
		private static JObject SpentCoinsGroup(JObject p, int requestId)
		{
			string key = (string)p["payLogKey"];
			if (string.IsNullOrEmpty(key))
			{
				return Reply(false, requestId, null);
			}
			double spent;
			_spentCoins.TryGetValue(key, out spent);
			int group = spent <= 0 ? 0 : spent <= 10 ? 1 : spent <= 100 ? 2 : 3;
			var answer = Reply(true, requestId, null);
			answer["payGroup"] = group;
			return answer;
		}

		/// <summary>
		/// The sales of the schedule file, each running for its pay group from its from_day to its
		/// to_day, counted in days from the start of today (UTC). The schedule's version is the
		/// file's doc_version with today's date; a client that holds it gets an empty list, which
		/// it reads as "no update".
		/// </summary>
		private static JObject SalesSchedule(JObject p, int requestId)
		{
			var schedule = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Servers", "game_server_sales.json")));
			DateTime today = DateTime.UtcNow.Date;
			string version = (string)schedule["doc_version"] + ":" + today.ToString("yyyy-MM-dd");
			var sales = new JArray();
			if ((string)p["doc_version"] != version)
			{
				foreach (JObject sale in schedule["sales"])
				{
					sales.Add(new JObject
					{
						["name"] = sale["name"],
						["pay_group"] = sale["pay_group"],
						["start_time"] = new DateTimeOffset(today.AddDays((int)sale["from_day"])).ToUnixTimeSeconds(),
						["end_time"] = new DateTimeOffset(today.AddDays((int)sale["to_day"])).ToUnixTimeSeconds()
					});
				}
			}
			return Reply(true, requestId, new JObject { ["success"] = true, ["doc_version"] = version, ["sales"] = sales });
		}

		private static JObject Reply(bool success, int requestId, JToken data)
		{
			var answer = new JObject { ["success"] = success, ["requestId"] = requestId, ["serverTimer"] = Now() };
			if (data != null)
			{
				answer["data"] = data;
			}
			return answer;
		}

		/// <summary>
		/// The entries of an object keyed by index ("0", "1", ...), skipping other keys.
		/// </summary>
		private static IEnumerable<KeyValuePair<int, JObject>> Objects(JToken token)
		{
			var obj = token as JObject;
			if (obj == null)
			{
				yield break;
			}
			foreach (var property in obj.Properties())
			{
				int index;
				if (int.TryParse(property.Name, out index) && property.Value is JObject)
				{
					yield return new KeyValuePair<int, JObject>(index, (JObject)property.Value);
				}
			}
		}

		private static long Now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}
	}
}
