/*
 * Holds three open-or-not flags and converts them to and from a JSON object whose keys are the
 * one-based positions "1", "2" and "3".
 */
using UnityEngine;
using System.Linq;

namespace ServerDataModel
{
	public class OpenedBags
	{
		public bool[] Opened;

		public OpenedBags()
		{
			Opened = new bool[3];
		}

		public bool IsEmpty()
		{
			if (Opened == null)
				return true;

			return Opened.All(t => !t);
		}

		public void ReadFromJson(JsonObject.JSON jsonObject)
		{
			for (int i = 0; i < Opened.Length; i++)
			{
				var bagNumber = i + 1;
				Opened[i] = jsonObject.ToBoolean(bagNumber.ToString());
			}
		}

		public JsonObject.JSON ToJsonObject()
		{
			JsonObject.JSON json = new JsonObject.JSON();

			for (int i = 0; i < Opened.Length; i++)
			{
				var bagNumber = i + 1;
				// Only true flags get a key, so an all-false array becomes an empty object.
				if (Opened[i])
				{
					json.fields.Add(bagNumber.ToString(), Opened[i]);
				}
			}
			return json;
		}
	}
}
