// Stand-in for the Odnoklassniki (OK.ru) SDK for Unity (namespaces Odnoklassniki and
// Odnoklassniki.HTTP): OK, OKUserInfo and its Field names, OKRequestCallback, Method, Response.
// There is no OK server here: Init and Auth log in the local test user of the data file
// Odnoklassniki/ok_test_user.json (beside the stubs assembly); the API answers
// "users.getCurrentUser", "friends.get" and the sdk.* reports, and GetAppUsers (friends with
// has_app) and GetInfo answer from that file. The invite and suggest dialogs answer as a user
// who sent them. Answers come in the next step of the frame loop, as from the network.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Odnoklassniki.HTTP;
using UnityEngine;

namespace Odnoklassniki.HTTP
{
	public enum Method
	{
		GET,
	}

	public class Response
	{
		/// <summary>The answer as an object (null when the answer is an array).</summary>
		public Dictionary<string, object> Object;

		/// <summary>The answer as an array (null when the answer is an object).</summary>
		public ArrayList Array;

		public string message;
	}
}

namespace Odnoklassniki
{
	public delegate void OKRequestCallback(Response response);

	public class OKLocation
	{
		public string country;
	}

	public class OKUserInfo
	{
		/// <summary>Names of the user fields that can be asked for.</summary>
		public static class Field
		{
			public const string uid = "uid";
			public const string locale = "locale";
			public const string first_name = "first_name";
			public const string last_name = "last_name";
			public const string name = "name";
			public const string gender = "gender";
			public const string birthday = "birthday";
			public const string location = "location";
			public const string pic128x128 = "pic128x128";
			public const string age = "age";
		}

		public string uid;
		public string locale;
		public string firstName;
		public string lastName;
		public string name;
		public string gender;
		public string birthday;
		public OKLocation location;
		public string pic128x128;
		public long age;

		/// <summary>Reads a user object of the API; fields not in it stay empty.</summary>
		public OKUserInfo(Dictionary<string, object> user)
		{
			uid = Text(user, Field.uid);
			locale = Text(user, Field.locale);
			firstName = Text(user, Field.first_name);
			lastName = Text(user, Field.last_name);
			name = Text(user, Field.name);
			gender = Text(user, Field.gender);
			birthday = Text(user, Field.birthday);
			pic128x128 = Text(user, Field.pic128x128);
			object value;
			if (user != null && user.TryGetValue(Field.age, out value) && value != null)
				age = Convert.ToInt64(value);
			var place = user != null && user.TryGetValue(Field.location, out value) ? value as Dictionary<string, object> : null;
			if (place != null)
				location = new OKLocation { country = Text(place, "country") };
		}

		private static string Text(Dictionary<string, object> user, string key)
		{
			object value;
			return user != null && user.TryGetValue(key, out value) && value != null ? value.ToString() : null;
		}
	}

	public static class OK
	{
		private const string DATA_FILE = "Odnoklassniki/ok_test_user.json";
		private static readonly TimeSpan TokenLifetime = TimeSpan.FromHours(1);

		/// <summary>The expiry time given while there is no access token: long past.</summary>
		private static readonly DateTime NoToken = new DateTime(1970, 1, 1);

		private static Dictionary<string, object> _currentUser;
		private static List<Dictionary<string, object>> _friends;
		private static bool _refreshTokenValid;

		static OK()
		{
			// An engine reset starts the app anew: the SDK is not initialized and nobody is logged in.
			StubTicker.Cleared += () =>
			{
				_initialized = false;
				LogOutLocally();
			};
		}

		private static bool _initialized;
		private static bool _loggedIn;
		private static DateTime _accessTokenExpiresAt = NoToken;

		// Each state read first checks for an engine reset (StubTicker.EnsureRunning), so that a
		// new game never sees the session of the one before.
		public static bool IsInitialized
		{
			get { StubTicker.EnsureRunning(); return _initialized; }
		}

		public static bool IsLoggedIn
		{
			get { StubTicker.EnsureRunning(); return _loggedIn; }
		}

		public static DateTime AccessTokenExpiresAt
		{
			get { StubTicker.EnsureRunning(); return _accessTokenExpiresAt; }
		}

		public static bool IsRefreshTokenValid
		{
			get { StubTicker.EnsureRunning(); return _refreshTokenValid; }
		}

		/// <summary>Starts the SDK: reads the test user's data file; false when it can't be read.</summary>
		public static void Init(Action<bool> callback)
		{
			StubTicker.EnsureRunning();
			bool success = LoadData();
			_initialized = success;
			Answer(() => callback(success));
		}

		/// <summary>The user logs in (the test user always does once the SDK is initialized).</summary>
		public static void Auth(Action<bool> callback)
		{
			StubTicker.EnsureRunning();
			bool success = IsInitialized;
			if (success)
			{
				_loggedIn = true;
				_refreshTokenValid = true;
				_accessTokenExpiresAt = DateTime.Now + TokenLifetime;
			}
			Answer(() => callback(success));
		}

		public static void RefreshAccessToken(Action<bool> callback)
		{
			StubTicker.EnsureRunning();
			bool success = IsInitialized && _refreshTokenValid;
			if (success)
			{
				_loggedIn = true;
				_accessTokenExpiresAt = DateTime.Now + TokenLifetime;
			}
			Answer(() => callback(success));
		}

		/// <summary>Logs in again through the OAuth dialog.</summary>
		public static void RefreshOAuth(Action<bool> callback)
		{
			Auth(callback);
		}

		public static void Logout()
		{
			LogOutLocally();
		}

		public static void API(string query, Method method, OKRequestCallback callback)
		{
			API(query, method, new Dictionary<string, string>(), callback, true);
		}

		public static void API(string query, Method method, Dictionary<string, string> args, OKRequestCallback callback, bool useSession)
		{
			StubTicker.EnsureRunning();
			var response = new Response();
			if (useSession && !IsLoggedIn)
			{
				response.Object = Error(102, "PARAM_SESSION_EXPIRED : Session expired");
			}
			else if (query == "users.getCurrentUser")
			{
				string fields;
				args.TryGetValue("fields", out fields);
				response.Object = Select(_currentUser, fields);
			}
			else if (query == "friends.get")
			{
				response.Array = new ArrayList(_friends.Select(f => (string)f[OKUserInfo.Field.uid]).ToList());
			}
			else if (query == "sdk.reportStats" || query == "sdk.reportPayment")
			{
				Debug.Log("[OK] " + query + ": " + string.Join(", ", args.Select(a => a.Key + "=" + a.Value)));
				response.Object = new Dictionary<string, object> { { "success", true } };
			}
			else if (query == "sdk.getInstallSource")
			{
				// Not installed from OK's platform.
				response.Object = new Dictionary<string, object> { { "source", 0 } };
			}
			else
			{
				response.Object = Error(3, "METHOD : Method " + query + " is not supported");
			}
			response.message = response.Object != null
				? JObject.FromObject(response.Object).ToString(Newtonsoft.Json.Formatting.None)
				: JArray.FromObject(response.Array).ToString(Newtonsoft.Json.Formatting.None);
			Answer(() => callback(response));
		}

		/// <summary>The uids of the user's friends who play the game.</summary>
		public static void GetAppUsers(Action<string[]> callback)
		{
			StubTicker.EnsureRunning();
			string[] uids = IsLoggedIn
				? _friends.Where(f => f.ContainsKey("has_app") && Convert.ToBoolean(f["has_app"])).Select(f => (string)f[OKUserInfo.Field.uid]).ToArray()
				: new string[0];
			Answer(() => callback(uids));
		}

		/// <summary>The users (the test user and friends) with the given uids, with the given fields.</summary>
		public static void GetInfo(Action<OKUserInfo[]> callback, string[] uids, string[] fields)
		{
			StubTicker.EnsureRunning();
			var known = new List<Dictionary<string, object>>();
			if (IsLoggedIn)
			{
				known.Add(_currentUser);
				known.AddRange(_friends);
			}
			string fieldList = fields != null ? string.Join(",", fields) : null;
			OKUserInfo[] users = known
				.Where(u => uids.Contains((string)u[OKUserInfo.Field.uid]))
				.Select(u => new OKUserInfo(Select(u, fieldList)))
				.ToArray();
			Answer(() => callback(users));
		}

		/// <summary>The invite dialog; the user sends the invite to the given friends.</summary>
		public static void OpenInviteDialog(OKRequestCallback callback, Action<string> onError, string text, string[] uids)
		{
			StubTicker.EnsureRunning();
			if (!IsLoggedIn)
			{
				Answer(() => onError("not logged in"));
				return;
			}
			Answer(() => callback(DialogSent(uids)));
		}

		/// <summary>The suggest dialog (an app request); the user sends it to the given friends.</summary>
		public static void OpenSuggestDialog(OKRequestCallback callback, string text, string[] uids)
		{
			StubTicker.EnsureRunning();
			Answer(() => callback(IsLoggedIn ? DialogSent(uids) : new Response { Object = Error(102, "PARAM_SESSION_EXPIRED : Session expired") }));
		}

		private static Response DialogSent(string[] uids)
		{
			Debug.Log("[OK] dialog sent to " + string.Join(",", uids ?? new string[0]));
			return new Response { Object = new Dictionary<string, object> { { "result", "ok" } }, message = "ok" };
		}

		private static void LogOutLocally()
		{
			_loggedIn = false;
			_refreshTokenValid = false;
			_accessTokenExpiresAt = NoToken;
		}

		private static void Answer(Action answer)
		{
			StubTicker.After(0f, answer);
		}

		private static Dictionary<string, object> Error(int code, string message)
		{
			return new Dictionary<string, object> { { "error_code", code }, { "error_msg", message } };
		}

		/// <summary>The user's fields that were asked for (all, when none are named); uid always.</summary>
		private static Dictionary<string, object> Select(Dictionary<string, object> user, string fields)
		{
			if (string.IsNullOrEmpty(fields))
				return user.Where(p => p.Key != "has_app").ToDictionary(p => p.Key, p => p.Value);
			var wanted = new HashSet<string>(fields.Split(',').Select(f => f.Trim())) { OKUserInfo.Field.uid };
			return user.Where(p => wanted.Contains(p.Key)).ToDictionary(p => p.Key, p => p.Value);
		}

		private static bool LoadData()
		{
			string path = Path.Combine(Path.GetDirectoryName(typeof(OK).Assembly.Location), DATA_FILE);
			try
			{
				JObject data = JObject.Parse(File.ReadAllText(path));
				_currentUser = (Dictionary<string, object>)ToPlain(data["current_user"]);
				_friends = ((JArray)data["friends"]).Select(f => (Dictionary<string, object>)ToPlain(f)).ToList();
				return true;
			}
			catch (Exception e)
			{
				Debug.LogError("[OK] cannot read the test user file " + path + ": " + e.Message);
				return false;
			}
		}

		private static object ToPlain(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					return ((JObject)token).Properties().ToDictionary(p => p.Name, p => ToPlain(p.Value));
				case JTokenType.Array:
					return new ArrayList(((JArray)token).Select(ToPlain).ToList());
				case JTokenType.Null:
					return null;
				default:
					return ((JValue)token).Value;
			}
		}
	}
}
