/*
 * The other half of ParseObjectExtensions: turns the JSON objects that Json.NET gives back for a
 * saved object's fields into the plain collections the MapState getters read.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public static partial class ParseObjectExtensions
{
	/// <summary>
	/// A JObject becomes a Dictionary&lt;string, object&gt; and a JArray a List&lt;object&gt;, converted
	/// all the way down. Leaves stay JValue, which the getters cast or pass to Convert. Anything that
	/// is not a JSON token comes back unchanged.
	/// </summary>
	public static object convertJObjectToDictionary(object jsonObject){
		JObject jObject = jsonObject as JObject;
		if (jObject != null) {
			Dictionary<string,object> dictionary = new Dictionary<string, object> ();
			foreach (KeyValuePair<string, JToken> property in jObject) {
				dictionary.Add (property.Key, convertJObjectToDictionary (property.Value));
			}
			return dictionary;
		}

		JArray jArray = jsonObject as JArray;
		if (jArray != null) {
			List<object> list = new List<object> ();
			foreach (JToken item in jArray) {
				list.Add (convertJObjectToDictionary (item));
			}
			return list;
		}

		return jsonObject;
	}
}
