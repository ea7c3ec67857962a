// Stand-in for the JsonObject library (JsonObject.JSON): a JSON object as a dictionary of fields.
// Parsing and writing are handed to Newtonsoft.Json. Parsed values are JSON (objects),
// List<object> (arrays), string, bool, int or long (whole numbers), double, or null.
// A missing key (or a null value) reads as: ToJSON an empty JSON, ToArray an empty array,
// ToString "", ToInt/ToFloat 0, ToBoolean false — the callers rely on these neutral values
// (e.g. SocialDataContainer.ReadFromJson, UserData.ReadFormJson).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JsonObject
{
	public class JSON
	{
		public Dictionary<string, object> fields { get; set; } = new Dictionary<string, object>();

		public JSON()
		{
		}

		/// <summary>Parses a JSON object text. Empty text gives an empty object; bad text throws.</summary>
		public JSON(string text)
		{
			if (string.IsNullOrWhiteSpace(text))
				return;
			using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
			{
				JToken token = JToken.ReadFrom(reader);
				if (!(token is JObject obj))
					throw new FormatException("JSON: not an object: " + text);
				fields = FromObject(obj).fields;
			}
		}

		public string serialized
		{
			get { return ToToken(this).ToString(Formatting.None); }
		}

		public override string ToString()
		{
			return serialized;
		}

		public JSON ToJSON(string key)
		{
			return Get(key) as JSON ?? new JSON();
		}

		public T[] ToArray<T>(string key)
		{
			var list = Get(key) as IEnumerable;
			if (list == null || list is string || list is JSON)
				return new T[0];
			var result = new List<T>();
			foreach (object item in list)
				result.Add(Convert<T>(item));
			return result.ToArray();
		}

		public string ToString(string key)
		{
			object value = Get(key);
			if (value == null)
				return string.Empty;
			if (value is bool b)
				return b ? "true" : "false";
			if (value is JSON || (value is IEnumerable && !(value is string)))
				return ToToken(value).ToString(Formatting.None);
			return System.Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		public int ToInt(string key)
		{
			object value = Get(key);
			return value == null ? 0 : System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
		}

		public float ToFloat(string key)
		{
			object value = Get(key);
			return value == null ? 0f : System.Convert.ToSingle(value, CultureInfo.InvariantCulture);
		}

		public bool ToBoolean(string key)
		{
			object value = Get(key);
			return value != null && System.Convert.ToBoolean(value, CultureInfo.InvariantCulture);
		}

		private object Get(string key)
		{
			object value;
			return fields != null && fields.TryGetValue(key, out value) ? value : null;
		}

		private static T Convert<T>(object item)
		{
			if (item == null)
				return default(T);
			if (item is T same)
				return same;
			if (typeof(T) == typeof(string))
				return (T)(object)System.Convert.ToString(item, CultureInfo.InvariantCulture);
			if (typeof(T) == typeof(JSON))
				return default(T);
			return (T)System.Convert.ChangeType(item, typeof(T), CultureInfo.InvariantCulture);
		}

		private static JSON FromObject(JObject obj)
		{
			var json = new JSON();
			foreach (var property in obj.Properties())
				json.fields[property.Name] = FromToken(property.Value);
			return json;
		}

		private static object FromToken(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					return FromObject((JObject)token);
				case JTokenType.Array:
					var list = new List<object>();
					foreach (JToken item in (JArray)token)
						list.Add(FromToken(item));
					return list;
				case JTokenType.Integer:
					long number = token.Value<long>();
					if (number >= int.MinValue && number <= int.MaxValue)
						return (int)number;
					return number;
				case JTokenType.Float:
					return token.Value<double>();
				case JTokenType.Boolean:
					return token.Value<bool>();
				case JTokenType.Null:
				case JTokenType.Undefined:
					return null;
				default:
					return token.Value<string>();
			}
		}

		private static JToken ToToken(object value)
		{
			if (value == null)
				return JValue.CreateNull();
			if (value is JSON json)
			{
				var obj = new JObject();
				if (json.fields != null)
					foreach (var pair in json.fields)
						obj[pair.Key] = ToToken(pair.Value);
				return obj;
			}
			if (value is string text)
				return new JValue(text);
			if (value is IDictionary dictionary)
			{
				var obj = new JObject();
				foreach (DictionaryEntry entry in dictionary)
					obj[System.Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = ToToken(entry.Value);
				return obj;
			}
			if (value is IEnumerable items)
			{
				var array = new JArray();
				foreach (object item in items)
					array.Add(ToToken(item));
				return array;
			}
			if (value is Enum)
				return new JValue(System.Convert.ToInt64(value, CultureInfo.InvariantCulture));
			if (value.GetType().IsPrimitive || value is decimal || value is DateTime)
				return new JValue(value);
			return JToken.FromObject(value);
		}
	}
}
