// Stands in for the Parse client SDK's ParseObject (fields, pending operations, save/fetch/delete) and its attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Parse
{
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class ParseClassNameAttribute : Attribute
	{
		public ParseClassNameAttribute(string className) { ClassName = className; }
		public string ClassName { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public sealed class ParseFieldNameAttribute : Attribute
	{
		public ParseFieldNameAttribute(string fieldName) { FieldName = fieldName; }
		public string FieldName { get; private set; }
	}

	/// <summary>
	/// An object of one class on the server. Local changes are kept as pending operations (set,
	/// delete, increment, add-unique) and sent on SaveAsync; lists and dictionaries changed in place
	/// are found by comparing them with the last server copy, as the real SDK does.
	/// </summary>
	public class ParseObject
	{
		static readonly Dictionary<string, Type> subclasses = new Dictionary<string, Type>();

		internal readonly object mutex = new object();
		readonly string className;
		// The last copy known to be on the server, one JSON value per field.
		Dictionary<string, JToken> serverData = new Dictionary<string, JToken>();
		// The fields as the game sees them: server data with the pending operations applied.
		Dictionary<string, object> estimated = new Dictionary<string, object>();
		Dictionary<string, FieldOperation> operations = new Dictionary<string, FieldOperation>();

		public ParseObject() : this(null) { }

		internal ParseObject(string className)
		{
			if (className == null)
			{
				className = ClassNameOf(GetType());
				if (className == null)
					throw new ArgumentException("A ParseObject needs a class name; subclasses carry [ParseClassName].");
				RegisterType(GetType());
			}
			this.className = className;
		}

		public string ClassName { get { return className; } }
		public string ObjectId { get; set; }
		public DateTime? CreatedAt { get; internal set; }
		public DateTime? UpdatedAt { get; internal set; }

		public ICollection<string> Keys
		{
			get { lock (mutex) return new List<string>(estimated.Keys); }
		}

		public object this[string key]
		{
			get
			{
				lock (mutex)
				{
					object value;
					if (!estimated.TryGetValue(key, out value))
						throw new KeyNotFoundException("The given key '" + key + "' was not present in the ParseObject.");
					return value;
				}
			}
			set { lock (mutex) PerformOperation(key, FieldOperation.Set(value)); }
		}

		public void Add(string key, object value)
		{
			lock (mutex)
			{
				if (estimated.ContainsKey(key))
					throw new ArgumentException("Key already exists", key);
				PerformOperation(key, FieldOperation.Set(value));
			}
		}

		public bool ContainsKey(string key)
		{
			lock (mutex) return estimated.ContainsKey(key);
		}

		public T Get<T>(string key)
		{
			return (T)ParseCoder.ConvertTo(this[key], typeof(T));
		}

		/// <summary>Gives default(T) and false when the key is missing or cannot be converted.</summary>
		public bool TryGetValue<T>(string key, out T result)
		{
			object value;
			lock (mutex)
			{
				if (!estimated.TryGetValue(key, out value))
				{
					result = default(T);
					return false;
				}
			}
			try
			{
				result = (T)ParseCoder.ConvertTo(value, typeof(T));
				return true;
			}
			catch (Exception)
			{
				result = default(T);
				return false;
			}
		}

		public void Increment(string key)
		{
			lock (mutex) PerformOperation(key, FieldOperation.Increment(1L));
		}

		public void AddUniqueToList(string key, object value)
		{
			lock (mutex) PerformOperation(key, FieldOperation.AddUnique(new List<object> { value }));
		}

		public bool IsDirty
		{
			get { lock (mutex) return operations.Count > 0 || ChangedContainers().Count > 0; }
		}

		/// <summary>Drops every unsaved change and goes back to the last server copy.</summary>
		public void Revert()
		{
			lock (mutex)
			{
				operations.Clear();
				RebuildEstimated();
			}
		}

		public Task SaveAsync()
		{
			return UnityEngine.Engine.Background(() => Save());
		}

		public Task DeleteAsync()
		{
			return UnityEngine.Engine.Background(() =>
			{
				if (ObjectId == null)
					return;
				ParseServer.Delete(className, ObjectId, ParseUser.CurrentSessionToken);
			});
		}

		internal virtual void Save()
		{
			JObject payload;
			Dictionary<string, FieldOperation> sent;
			lock (mutex)
			{
				sent = TakeOperations();
				payload = EncodeOperations(sent);
			}
			JObject result;
			try
			{
				result = ParseServer.Save(className, ObjectId, payload, ParseUser.CurrentSessionToken);
			}
			catch (Exception)
			{
				lock (mutex) RestoreOperations(sent);
				throw;
			}
			lock (mutex) MergeAfterSave(result, sent.Keys);
		}

		internal void Fetch()
		{
			if (ObjectId == null)
				throw new ParseException(ParseException.ErrorCode.MissingObjectId, "Cannot fetch an object without an objectId.");
			JObject result = ParseServer.Fetch(className, ObjectId, ParseUser.CurrentSessionToken);
			lock (mutex) MergeFromServer(result, true);
		}

		public static ParseQuery<ParseObject> GetQuery(string className)
		{
			return new ParseQuery<ParseObject>(className);
		}

		public static void RegisterSubclass<T>() where T : ParseObject, new()
		{
			RegisterType(typeof(T));
		}

		#region internals

		internal static string ClassNameOf(Type type)
		{
			var attribute = type.GetCustomAttribute<ParseClassNameAttribute>(false);
			return attribute == null ? null : attribute.ClassName;
		}

		internal static void RegisterType(Type type)
		{
			string name = ClassNameOf(type);
			if (name == null)
				return;
			lock (subclasses) subclasses[name] = type;
		}

		/// <summary>A new, empty object of the class: the registered subclass when there is one.</summary>
		internal static ParseObject CreateFor(string className)
		{
			Type type;
			lock (subclasses)
			{
				if (!subclasses.TryGetValue(className, out type))
				{
					// A subclass the game has not registered yet is looked for among the loaded
					// classes carrying [ParseClassName].
					type = FindSubclass(className);
					if (type != null) subclasses[className] = type;
				}
			}
			if (type == null && className == "_User") type = typeof(ParseUser);
			if (type == null && className == "_Installation") type = typeof(ParseInstallation);
			if (type != null)
				return (ParseObject)Activator.CreateInstance(type, true);
			return new ParseObject(className);
		}

		static Type FindSubclass(string className)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = assembly.GetTypes(); }
				catch (ReflectionTypeLoadException e) { types = e.Types; }
				foreach (Type candidate in types)
					if (candidate != null && typeof(ParseObject).IsAssignableFrom(candidate) && !candidate.IsAbstract
						&& ClassNameOf(candidate) == className && candidate.GetConstructor(Type.EmptyTypes) != null)
						return candidate;
			}
			return null;
		}

		/// <summary>Builds an object from the server's JSON form (className, objectId, dates, fields).</summary>
		internal static ParseObject FromServer(JObject json)
		{
			ParseObject obj = CreateFor((string)json["className"]);
			lock (obj.mutex) obj.MergeFromServer(json, true);
			return obj;
		}

		/// <summary>Fields handled apart from the field list (identity, dates, secrets).</summary>
		internal virtual bool IsSpecialKey(string key)
		{
			return key == "className" || key == "objectId" || key == "createdAt" || key == "updatedAt" || key == "__type";
		}

		internal virtual void ReadSpecialKeys(JObject json)
		{
		}

		/// <summary>Takes the server copy; pending operations are applied on top again when keepOperations.</summary>
		internal void MergeFromServer(JObject json, bool replaceAll)
		{
			if (json["objectId"] != null) ObjectId = (string)json["objectId"];
			if (json["createdAt"] != null) CreatedAt = ParseCoder.ParseDate((string)json["createdAt"]);
			if (json["updatedAt"] != null) UpdatedAt = ParseCoder.ParseDate((string)json["updatedAt"]);
			ReadSpecialKeys(json);
			if (replaceAll)
				serverData = new Dictionary<string, JToken>();
			foreach (var property in json.Properties())
			{
				if (IsSpecialKey(property.Name))
					continue;
				serverData[property.Name] = property.Value.DeepClone();
			}
			RebuildEstimated();
		}

		/// <summary>Takes the server copy and forgets every pending change (after a sign-up or log-in).</summary>
		internal void ResetFromServer(JObject json)
		{
			operations.Clear();
			MergeFromServer(json, true);
		}

		/// <summary>The server copy in the server's JSON form.</summary>
		internal JObject ServerJson()
		{
			var json = new JObject { ["className"] = className };
			if (ObjectId != null) json["objectId"] = ObjectId;
			if (CreatedAt != null) json["createdAt"] = ParseCoder.FormatDate(CreatedAt.Value);
			if (UpdatedAt != null) json["updatedAt"] = ParseCoder.FormatDate(UpdatedAt.Value);
			foreach (var pair in serverData)
				json[pair.Key] = pair.Value.DeepClone();
			return json;
		}

		void MergeAfterSave(JObject json, IEnumerable<string> sentKeys)
		{
			if (json["objectId"] != null) ObjectId = (string)json["objectId"];
			if (json["createdAt"] != null) CreatedAt = ParseCoder.ParseDate((string)json["createdAt"]);
			if (json["updatedAt"] != null) UpdatedAt = ParseCoder.ParseDate((string)json["updatedAt"]);
			ReadSpecialKeys(json);
			foreach (string key in sentKeys)
			{
				if (IsSpecialKey(key))
					continue;
				JToken stored = json[key];
				if (stored == null)
					serverData.Remove(key);
				else
					serverData[key] = stored.DeepClone();
				// A field changed again while the save was on its way keeps the newer local value.
				if (operations.ContainsKey(key))
					continue;
				if (stored == null)
					estimated.Remove(key);
				else
					estimated[key] = ParseCoder.Decode(stored);
			}
		}

		void RebuildEstimated()
		{
			estimated = new Dictionary<string, object>();
			foreach (var pair in serverData)
				estimated[pair.Key] = ParseCoder.Decode(pair.Value);
			foreach (var pair in operations)
				ApplyToEstimated(pair.Key, pair.Value);
		}

		void PerformOperation(string key, FieldOperation operation)
		{
			FieldOperation previous;
			operations.TryGetValue(key, out previous);
			ApplyToEstimated(key, operation);
			operations[key] = FieldOperation.Merge(previous, operation, estimated.ContainsKey(key) ? estimated[key] : null, estimated.ContainsKey(key));
		}

		void ApplyToEstimated(string key, FieldOperation operation)
		{
			object current;
			bool exists = estimated.TryGetValue(key, out current);
			object next;
			if (operation.Apply(current, exists, out next))
				estimated[key] = next;
			else
				estimated.Remove(key);
		}

		/// <summary>Fields whose list or dictionary was changed in place since the last server copy.</summary>
		List<string> ChangedContainers()
		{
			var changed = new List<string>();
			foreach (var pair in estimated)
			{
				if (!(pair.Value is IEnumerable) || pair.Value is string)
					continue;
				JToken known;
				serverData.TryGetValue(pair.Key, out known);
				FieldOperation pending;
				if (operations.TryGetValue(pair.Key, out pending))
				{
					// A list changed in place after an add-unique: compared with what the add-unique made of it.
					object made;
					if (pending.Kind != FieldOperation.OperationKind.AddUnique || !pending.Apply(known == null ? null : ParseCoder.Decode(known), known != null, out made))
						continue;
					known = ParseCoder.Encode(made);
				}
				JToken now;
				try { now = ParseCoder.Encode(pair.Value); }
				catch (Exception) { continue; }
				if (known == null || !JToken.DeepEquals(known, now))
					changed.Add(pair.Key);
			}
			return changed;
		}

		Dictionary<string, FieldOperation> TakeOperations()
		{
			foreach (string key in ChangedContainers())
				operations[key] = FieldOperation.Set(estimated[key]);
			var taken = operations;
			operations = new Dictionary<string, FieldOperation>();
			return taken;
		}

		void RestoreOperations(Dictionary<string, FieldOperation> failed)
		{
			foreach (var pair in failed)
			{
				if (!operations.ContainsKey(pair.Key))
					operations[pair.Key] = pair.Value;
				else if (operations[pair.Key].Kind != FieldOperation.OperationKind.Set)
					operations[pair.Key] = FieldOperation.Set(estimated.ContainsKey(pair.Key) ? estimated[pair.Key] : null);
			}
		}

		internal virtual JObject EncodeOperations(Dictionary<string, FieldOperation> ops)
		{
			var payload = new JObject();
			foreach (var pair in ops)
				payload[pair.Key] = pair.Value.Encode();
			return payload;
		}

		#endregion
	}

	/// <summary>One pending change of one field, in the form the server applies it.</summary>
	internal sealed class FieldOperation
	{
		internal enum OperationKind { Set, Delete, Increment, AddUnique }

		public OperationKind Kind;
		public object Value;
		public object Amount;
		public List<object> Objects;

		public static FieldOperation Set(object value) { return new FieldOperation { Kind = OperationKind.Set, Value = value }; }
		public static FieldOperation Delete() { return new FieldOperation { Kind = OperationKind.Delete }; }
		public static FieldOperation Increment(object amount) { return new FieldOperation { Kind = OperationKind.Increment, Amount = amount }; }
		public static FieldOperation AddUnique(List<object> objects) { return new FieldOperation { Kind = OperationKind.AddUnique, Objects = objects }; }

		/// <summary>Applies the change to a local value; false means the field is gone.</summary>
		public bool Apply(object current, bool exists, out object result)
		{
			switch (Kind)
			{
				case OperationKind.Set:
					result = Value;
					return true;
				case OperationKind.Delete:
					result = null;
					return false;
				case OperationKind.Increment:
					result = exists && current != null ? ParseCoder.AddNumbers(current, Amount) : Amount;
					return true;
				default:
					var list = new List<object>();
					if (exists && current is IEnumerable && !(current is string))
						foreach (object item in (IEnumerable)current) list.Add(item);
					foreach (object item in Objects)
						if (!ParseCoder.ListContains(list, item)) list.Add(item);
					result = list;
					return true;
			}
		}

		/// <summary>One operation that has the effect of both, in order.</summary>
		public static FieldOperation Merge(FieldOperation previous, FieldOperation next, object newValue, bool exists)
		{
			if (previous == null || next.Kind == OperationKind.Set || next.Kind == OperationKind.Delete)
				return next;
			if (previous.Kind == OperationKind.Increment && next.Kind == OperationKind.Increment)
				return Increment(ParseCoder.AddNumbers(previous.Amount, next.Amount));
			if (previous.Kind == OperationKind.AddUnique && next.Kind == OperationKind.AddUnique)
			{
				var objects = new List<object>(previous.Objects);
				foreach (object item in next.Objects)
					if (!ParseCoder.ListContains(objects, item)) objects.Add(item);
				return AddUnique(objects);
			}
			// Any other pair becomes a plain set of the value the game now sees.
			return exists ? Set(newValue) : Delete();
		}

		public JToken Encode()
		{
			switch (Kind)
			{
				case OperationKind.Set:
					return ParseCoder.Encode(Value);
				case OperationKind.Delete:
					return new JObject { ["__op"] = "Delete" };
				case OperationKind.Increment:
					return new JObject { ["__op"] = "Increment", ["amount"] = ParseCoder.Encode(Amount) };
				default:
					return new JObject { ["__op"] = "AddUnique", ["objects"] = ParseCoder.Encode(Objects) };
			}
		}
	}
}
