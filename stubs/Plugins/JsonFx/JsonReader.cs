// Stand-in for the JsonFx reader (Pathfinding build): JSON text to Dictionary<string, object>, typed arrays and boxed numbers, parsed by Newtonsoft.Json.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Pathfinding.Serialization.JsonFx
{
	public class JsonReader
	{
		public static object Deserialize(string value)
		{
			if (string.IsNullOrEmpty(value))
				return null;
			JsonSerializerSettings settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double };
			return Convert(JsonConvert.DeserializeObject<JToken>(value, settings));
		}

		static object Convert(JToken token)
		{
			if (token == null)
				return null;
			switch (token.Type)
			{
				case JTokenType.Object:
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (JProperty property in ((JObject)token).Properties())
						dict[property.Name] = Convert(property.Value);
					return dict;
				case JTokenType.Array:
					return ConvertArray((JArray)token);
				case JTokenType.Integer:
					object number = ((JValue)token).Value;
					if (number is long l)
						return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
					return (double)(System.Numerics.BigInteger)number;
				case JTokenType.Float:
					return token.Value<double>();
				case JTokenType.Boolean:
					return token.Value<bool>();
				case JTokenType.Null:
				case JTokenType.Undefined:
					return null;
				default:
					return token.ToString();
			}
		}

		// Like JsonFx: an array whose items share one type becomes an array of that type (all objects give
		// Dictionary<string, object>[]), mixed items give object[]. An empty array is an empty
		// Dictionary<string, object>[], which also reads as object[].
		static Array ConvertArray(JArray array)
		{
			object[] items = new object[array.Count];
			Type common = null;
			bool mixed = false;
			bool hasNull = false;
			for (int i = 0; i < items.Length; i++)
			{
				items[i] = Convert(array[i]);
				if (items[i] == null)
				{
					hasNull = true;
					continue;
				}
				Type type = items[i].GetType();
				if (common == null)
					common = type;
				else if (common != type)
				{
					if (IsNumber(common) && IsNumber(type))
						common = Wider(common, type);
					else
						mixed = true;
				}
			}
			if (items.Length == 0)
				return new Dictionary<string, object>[0];
			if (mixed || common == null || (hasNull && common.IsValueType))
				return items;
			Array typed = Array.CreateInstance(common, items.Length);
			for (int i = 0; i < items.Length; i++)
				typed.SetValue(items[i] == null || items[i].GetType() == common ? items[i] : System.Convert.ChangeType(items[i], common), i);
			return typed;
		}

		static bool IsNumber(Type type)
		{
			return type == typeof(int) || type == typeof(long) || type == typeof(double);
		}

		static Type Wider(Type a, Type b)
		{
			if (a == typeof(double) || b == typeof(double))
				return typeof(double);
			return typeof(long);
		}
	}
}
