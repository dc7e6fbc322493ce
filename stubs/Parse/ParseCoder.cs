// Stands in for the Parse client SDK's value encoding: game values to JSON and back, and Get<T> conversions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Parse
{
	/// <summary>
	/// Values travel as JSON. Coming back they take the SDK's shapes: objects become
	/// Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;, whole numbers long, other numbers double.
	/// </summary>
	internal static class ParseCoder
	{
		public static JToken Encode(object value)
		{
			if (value == null)
				return JValue.CreateNull();
			if (value is JToken)
				return ((JToken)value).DeepClone();
			if (value is ParseObject)
			{
				var obj = (ParseObject)value;
				// An object not yet saved gives a pointer with a null objectId in this stub, while
				// the Parse SDK refuses to encode a pointer without an objectId and throws.
				return new JObject { ["__type"] = "Pointer", ["className"] = obj.ClassName, ["objectId"] = obj.ObjectId };
			}
			if (value is DateTime)
				return new JObject { ["__type"] = "Date", ["iso"] = FormatDate((DateTime)value) };
			if (value is string || value is bool || value is char)
				return new JValue(value);
			if (value is Enum)
				return new JValue(Convert.ToInt64(value));
			if (value is IConvertible && IsNumber(value))
				return new JValue(value);
			if (value is IDictionary)
			{
				var json = new JObject();
				foreach (DictionaryEntry entry in (IDictionary)value)
					json[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = Encode(entry.Value);
				return json;
			}
			if (value is IEnumerable)
			{
				var array = new JArray();
				foreach (object item in (IEnumerable)value)
					array.Add(Encode(item));
				return array;
			}
			// Other game classes go through their public fields and properties.
			return JToken.FromObject(value);
		}

		public static object Decode(JToken token)
		{
			if (token == null)
				return null;
			switch (token.Type)
			{
				case JTokenType.Object:
					var json = (JObject)token;
					string type = (string)json["__type"];
					if (type == "Date")
						return ParseDate((string)json["iso"]);
					// Only Date, Pointer and Object are recognised here; Bytes, File, GeoPoint and
					// Relation values come back as plain dictionaries, unlike the Parse SDK, which
					// decodes them into their own types.
					if (type == "Pointer" || type == "Object")
						return ParseObject.FromServer(json);
					var dictionary = new Dictionary<string, object>();
					foreach (var property in json.Properties())
						dictionary[property.Name] = Decode(property.Value);
					return dictionary;
				case JTokenType.Array:
					var list = new List<object>();
					foreach (JToken item in (JArray)token)
						list.Add(Decode(item));
					return list;
				case JTokenType.Integer:
					return token.Value<long>();
				case JTokenType.Float:
					return token.Value<double>();
				case JTokenType.Boolean:
					return token.Value<bool>();
				case JTokenType.Null:
				case JTokenType.Undefined:
					return null;
				case JTokenType.Date:
					return token.Value<DateTime>();
				default:
					return token.ToString();
			}
		}

		/// <summary>The conversions behind Get&lt;T&gt;: numbers between kinds, lists and dictionaries element
		/// by element, anything else through Newtonsoft.</summary>
		public static object ConvertTo(object value, Type type)
		{
			if (value == null)
			{
				if (!type.IsValueType || Nullable.GetUnderlyingType(type) != null)
					return null;
				throw new InvalidCastException("Cannot convert null to " + type.Name);
			}
			if (type.IsInstanceOfType(value))
				return value;
			Type underlying = Nullable.GetUnderlyingType(type);
			if (underlying != null)
				return ConvertTo(value, underlying);
			if (value is JToken)
				return ((JToken)value).ToObject(type);
			if (type.IsEnum)
				return value is string ? Enum.Parse(type, (string)value) : Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
			if ((type.IsPrimitive || type == typeof(decimal)) && value is IConvertible)
				return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			if (type == typeof(string) && value is IConvertible)
				return Convert.ToString(value, CultureInfo.InvariantCulture);
			if (type.IsGenericType && value is IEnumerable && !(value is string))
			{
				Type definition = type.GetGenericTypeDefinition();
				Type[] arguments = type.GetGenericArguments();
				if (arguments.Length == 1 && (definition == typeof(List<>) || definition == typeof(IList<>) || definition == typeof(ICollection<>)
					|| definition == typeof(IEnumerable<>) || definition == typeof(IReadOnlyList<>) || definition == typeof(IReadOnlyCollection<>)) && !(value is IDictionary))
				{
					var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(arguments[0]));
					foreach (object item in (IEnumerable)value)
						list.Add(ConvertTo(item, arguments[0]));
					return list;
				}
				if (arguments.Length == 2 && value is IDictionary && (definition == typeof(Dictionary<,>) || definition == typeof(IDictionary<,>)
					|| definition == typeof(IReadOnlyDictionary<,>)))
				{
					var dictionary = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(arguments));
					foreach (DictionaryEntry entry in (IDictionary)value)
						dictionary[ConvertTo(entry.Key, arguments[0])] = ConvertTo(entry.Value, arguments[1]);
					return dictionary;
				}
			}
			if (type.IsArray && value is IEnumerable && !(value is string))
			{
				var items = new List<object>();
				foreach (object item in (IEnumerable)value) items.Add(item);
				Array array = Array.CreateInstance(type.GetElementType(), items.Count);
				for (int i = 0; i < items.Count; i++)
					array.SetValue(ConvertTo(items[i], type.GetElementType()), i);
				return array;
			}
			try
			{
				return Encode(value).ToObject(type);
			}
			catch (Exception e)
			{
				throw new InvalidCastException("Cannot convert " + value.GetType().Name + " to " + type.Name, e);
			}
		}

		public static bool IsNumber(object value)
		{
			return value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint
				|| value is long || value is ulong || value is float || value is double || value is decimal;
		}

		static bool IsWhole(object value)
		{
			return value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint || value is long || value is ulong;
		}

		public static object AddNumbers(object a, object b)
		{
			if (IsWhole(a) && IsWhole(b))
				return Convert.ToInt64(a, CultureInfo.InvariantCulture) + Convert.ToInt64(b, CultureInfo.InvariantCulture);
			return Convert.ToDouble(a, CultureInfo.InvariantCulture) + Convert.ToDouble(b, CultureInfo.InvariantCulture);
		}

		public static bool ListContains(IEnumerable<object> list, object item)
		{
			JToken wanted = Encode(item);
			foreach (object existing in list)
				if (JToken.DeepEquals(Encode(existing), wanted))
					return true;
			return false;
		}

		public static DateTime? ParseDate(string iso)
		{
			if (string.IsNullOrEmpty(iso))
				return null;
			return DateTime.Parse(iso, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
		}

		public static string FormatDate(DateTime date)
		{
			// This stub writes seven fractional digits, while Parse dates carry milliseconds,
			// three digits.
			return date.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.fffffff'Z'", CultureInfo.InvariantCulture);
		}
	}
}
