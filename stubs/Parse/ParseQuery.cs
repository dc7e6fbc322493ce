// Stands in for the Parse client SDK's ParseQuery<T> (the constraints the game uses) and the FetchAsync extension.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Parse
{
	/// <summary>A query over one class; each Where... gives a new query with one more constraint.</summary>
	public class ParseQuery<T> where T : ParseObject
	{
		readonly string className;
		readonly List<Func<JObject, bool>> constraints;

		public ParseQuery() : this(ParseObject.ClassNameOf(typeof(T)))
		{
			ParseObject.RegisterType(typeof(T));
		}

		internal ParseQuery(string className) : this(className, new List<Func<JObject, bool>>())
		{
		}

		ParseQuery(string className, List<Func<JObject, bool>> constraints)
		{
			if (className == null)
				throw new ArgumentException("The query's class has no [ParseClassName].");
			this.className = className;
			this.constraints = constraints;
		}

		/// <summary>Objects whose field (or objectId) equals one of the values.</summary>
		public ParseQuery<T> WhereContainedIn<TIn>(string key, IEnumerable<TIn> values)
		{
			var wanted = new List<JToken>();
			foreach (TIn value in values)
				wanted.Add(ParseCoder.Encode(value));
			var next = new List<Func<JObject, bool>>(constraints);
			next.Add(json =>
			{
				JToken field = json[key];
				if (field == null)
					return false;
				foreach (JToken candidate in wanted)
					if (JToken.DeepEquals(candidate, field))
						return true;
				return false;
			});
			return new ParseQuery<T>(className, next);
		}

		public Task<T> GetAsync(string objectId)
		{
			return UnityEngine.Engine.Background(() =>
			{
				JObject json = ParseServer.Fetch(className, objectId, ParseUser.CurrentSessionToken);
				return (T)ParseObject.FromServer(json);
			});
		}

		public Task<IEnumerable<T>> FindAsync()
		{
			return UnityEngine.Engine.Background(() =>
			{
				var found = new List<T>();
				foreach (JObject json in ParseServer.Find(className, Matches, ParseUser.CurrentSessionToken))
					found.Add((T)ParseObject.FromServer(json));
				return (IEnumerable<T>)found;
			});
		}

		bool Matches(JObject json)
		{
			foreach (var constraint in constraints)
				if (!constraint(json))
					return false;
			return true;
		}
	}

	public static class ParseExtensions
	{
		/// <summary>Reloads the object from the server; unsaved changes stay on top.</summary>
		public static Task<T> FetchAsync<T>(this T obj) where T : ParseObject
		{
			return UnityEngine.Engine.Background(() =>
			{
				obj.Fetch();
				ParseUser.CurrentUserChanged(obj);
				return obj;
			});
		}
	}
}
