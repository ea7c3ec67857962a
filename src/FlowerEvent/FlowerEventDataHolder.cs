/*
 * Holds the player's event state in Data and keeps it in step with three sources. At construction
 * it restores the state saved in PlayerPrefs and always takes checkpoint definitions from the
 * bundled "FlowerEvent" resource. It then refreshes from the remote URL when the network is
 * reachable, or from that same resource when it is not. Either result goes through MergeEventData,
 * which reconciles timers and progress and then persists with WriteData. The remote path runs as a
 * coroutine on FlowerEventController.Instance, so the callback fires only after the response is
 * merged, one or more frames later.
 */
using System;
using System.Collections;
using System.Text;
using DG.Tweening;
using FlowerEvent;
using UnityEngine;

namespace FlowerEvent
{
	public class FlowerEventDataHolder
	{
		private const int SECRET_KEY = 0X36;
		private const string FLOWER_EVENT_DATA_KEY = "FlowerEventData";
		private const string FLOWER_EVENT_SETTINGS_PATH = "FlowerEvent";
		/// <summary>
		/// Read once, when the class is first used, from the "flower_event_url" field of the
		/// "Configuration" text asset.
		/// </summary>
		private static readonly string REQUEST_URL = new JsonObject.JSON(Resources.Load<TextAsset>("Configuration").text).ToString("flower_event_url");

		public FlowerEventData Data;

		public FlowerEventDataHolder(Action callback)
		{
			if (PlayerPrefs.HasKey(FLOWER_EVENT_DATA_KEY))
			{
				// The stored string is base64 over XOR-ed text, so it must go through Decrypt
				// before JSON parsing.
				Data = FlowerEventData.CreateDataFromPlayerPrefs(
					new JsonObject.JSON(Decrypt(PlayerPrefs.GetString(FLOWER_EVENT_DATA_KEY))));
				// Caps the saved remaining time by the saved end time, then rebases EndTime on
				// now. Example: TimeLeft 2h with EndTime now+30m gives TimeLeft 30m and EndTime
				// now+30m.
				var timeToEnd = Data.EndTime - DateTime.UtcNow;
				if (timeToEnd < Data.TimeLeft)
				{
					Data.TimeLeft = timeToEnd;
				}
				Data.EndTime = DateTime.UtcNow + Data.TimeLeft;
				// A negative remaining time means the event ran out while the game was closed, so
				// the intro stage and level progress restart from zero.
				if (Data.TimeLeft.TotalSeconds < 0)
				{
					Data.EventInfoShowStage = 0;
					Data.LevelsCompleted = 0;
				}
			}
			else
			{
				Data = new FlowerEventData();
			}
			// Checkpoints are always replaced by the bundled definitions, whatever was saved.
			var json = LoadLocalEventData();
			var checkpointsInfo = json.ToArray<JsonObject.JSON>(FlowerEventData.CHECKPOINTS_KEY);
			Data.SetCheckpointsInfo(checkpointsInfo);
			
			UpdateLoadedData(callback);
		}



		public void UpdateLoadedData(Action callback)
		{
			// Offline, the local data is merged and the callback runs synchronously. Online, the
			// callback is deferred until the request finishes.
			if (Application.internetReachability != NetworkReachability.NotReachable)
			{
				LoadRemoteEventData(callback);
			}
			else
			{
				var localData = FlowerEventData.CreateDataFromLocalJson(LoadLocalEventData());
				MergeEventData(localData);
				if (callback != null)
				{
					callback();
				}
			}
		}

		public void WriteData()
		{
			PlayerPrefs.SetString(FLOWER_EVENT_DATA_KEY, Encrypt(Data.ToJsonObject().serialized));
			PlayerPrefs.Save();
		}

		private JsonObject.JSON LoadLocalEventData()
		{
			var eventDataFile = Resources.Load<TextAsset>(FLOWER_EVENT_SETTINGS_PATH);
			var json = new JsonObject.JSON(eventDataFile.text);
			return json;
		}

		private void LoadRemoteEventData(Action callback)
		{
			FlowerEventController.Instance.StartCoroutine(
				StartRemoteRequest(OnServerResponceReceived, callback));
		}

		private IEnumerator StartRemoteRequest(Action<bool, string> OnResponceReceived, Action callback)
		{
			var www = new WWW(REQUEST_URL);
			yield return www;
			// On error, the failure is passed on so the handler can fall back to local data, and
			// the callback still runs afterwards.
			if (!String.IsNullOrEmpty(www.error))
			{
				Debug.Log("[FlowerEvent] " + www.error);
				OnResponceReceived(false, www.error);
			}
			else
			{
				OnResponceReceived(true, www.text);
			}
			www.Dispose();
			if (callback != null)
			{
				callback();
			}
		}

		private void OnServerResponceReceived(bool success, string message)
		{
			// Local data is merged whenever the request failed or CreateDataFromRemoteJson
			// returned null, so a merge happens on every response.
			var resultIsError = true;
			if (success)
			{
				var json = new JsonObject.JSON(message);
				var remoteData = FlowerEventData.CreateDataFromRemoteJson(json);
				if (remoteData != null)
				{
					resultIsError = false;
					MergeEventData(remoteData);
				}
			}
			if (resultIsError)
			{
				MergeEventData(FlowerEventData.CreateDataFromLocalJson(LoadLocalEventData()));
			}
		}

		private static string Encrypt(string input)
		{
			var encrypted = EncryptOrDecrypt(input, SECRET_KEY);
			// Converting Unicode to base64
			var result = Convert.ToBase64String(Encoding.UTF8.GetBytes(encrypted));
			return result;
		}

		private static string Decrypt(string input)
		{
			// Converting base64 to Unicode
			var text = Encoding.UTF8.GetString(Convert.FromBase64String(input));
			// Decrypting
			var result = EncryptOrDecrypt(text, SECRET_KEY);
			return result;
		}

		/// <summary>
		/// XOR-ing each character code with the same key twice restores the original, so this one
		/// routine serves both Encrypt and Decrypt.
		/// </summary>
		private static string EncryptOrDecrypt(string text, int key)
		{
			var modifiedString = new StringBuilder();
			for (var i = 0; i < text.Length; i++)
			{
				var intChar = Convert.ToInt32(text[i]);
				// Applying XOR between the character and the key
				intChar = intChar ^ key;
				modifiedString.Append(Char.ConvertFromUtf32(intChar));
			}
			return modifiedString.ToString();
		}

		/// <summary>
		/// If the current event has a positive id, the same id only refreshes the timer and a
		/// different positive id switches events with progress reset. Any other new id only clamps
		/// the current timer, and the new data replaces it only once that timer is negative. With
		/// no positive current id, the new data always replaces Data: stage and levels carry over
		/// unless the old end time has passed. Checkpoints are always kept from the current Data,
		/// and the result is always saved.
		/// </summary>
		private void MergeEventData(FlowerEventData newData)
		{
			if (Data.id > 0)
			{
				if (Data.id == newData.id)
				{
					Data.TimeLeft = newData.TimeLeft;
					Data.EndTime = DateTime.UtcNow + Data.TimeLeft;
				}
				else if (newData.id > 0)
				{
					newData.EventInfoShowStage = 0;
					newData.Checkpoints = Data.Checkpoints;
					newData.LevelsCompleted = 0;
					Data = newData;
				}
				else
				{
					var timeToEnd = Data.EndTime - DateTime.UtcNow;
					if (Data.TimeLeft > timeToEnd)
					{
						Data.TimeLeft = timeToEnd;
					}
					else
					{
						Data.EndTime = DateTime.UtcNow + Data.TimeLeft;
					}
					if (Data.TimeLeft.TotalSeconds < 0)
					{
						newData.Checkpoints = Data.Checkpoints;
						newData.LevelsCompleted = 0;
						newData.EventInfoShowStage = 0;
						Data = newData;
					}
				}

			}
			else
			{
				if (Data.EndTime <= DateTime.UtcNow)
				{
					newData.EventInfoShowStage = 0;
					newData.Checkpoints = Data.Checkpoints;
					newData.LevelsCompleted = 0;
					Data = newData;
				}
				else
				{
					var timeToEnd = Data.EndTime - DateTime.UtcNow;
					if (Data.TimeLeft > timeToEnd)
					{
						Data.TimeLeft = timeToEnd;
					}
					else
					{
						Data.EndTime = DateTime.UtcNow + Data.TimeLeft;
					}
				}
				if (newData.id < 0)
				{
					// A negative new id keeps the shorter of the two timers as its end time.
					// Example: current 3h left and new 5h give EndTime now+3h, while
					// newData.TimeLeft stays 5h.
					var timeLeft = new TimeSpan(Math.Min(Data.TimeLeft.Ticks, newData.TimeLeft.Ticks));
					newData.EndTime = DateTime.UtcNow + timeLeft;
					newData.EventInfoShowStage = Data.EventInfoShowStage;
					newData.LevelsCompleted = Data.LevelsCompleted;
				}
				else
				{
					newData.EventInfoShowStage = Data.EventInfoShowStage;
					newData.LevelsCompleted = Data.LevelsCompleted;
				}
				newData.Checkpoints = Data.Checkpoints;
				Data = newData;
			}
			WriteData();
		}

		/// <summary>
		/// Measured from EndTime, so it turns negative once the event has ended.
		/// </summary>
		public TimeSpan GetLeftTime()
		{
			return Data.EndTime - DateTime.UtcNow;
		}

		/// <summary>
		/// Returns the first checkpoint whose level matches exactly, or null when none does.
		/// </summary>
		public FlowerEventCheckpointInfo GetChestCheckpointData(int level)
		{
			foreach (var data in Data.Checkpoints)
			{
				if (data.level == level)
				{
					return data;
				}
			}
			return null;
		}

		public void ConsumeChestRewardTaken(int level)
		{
			var checkpoint = Array.Find(Data.Checkpoints, x => x.level == level);
			if (checkpoint != null)
			{
			}
		}

	}
}
