// Stand-in for Opencoding's command handler system (Opencoding.CommandHandlerSystem): methods marked
// [CommandHandler] on registered objects run as console commands; Execute is what the host calls with a typed line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace Opencoding.CommandHandlerSystem
{
	[AttributeUsage(AttributeTargets.Method)]
	public class CommandHandlerAttribute : Attribute
	{
		public string Name { get; set; }
		public string Description { get; set; }
	}

	// Names a static method of the given type that lists suggestions for the parameter (the host offers none).
	[AttributeUsage(AttributeTargets.Parameter)]
	public class AutocompleteAttribute : Attribute
	{
		/// <summary>
		/// This stub discards type and methodName, unlike Opencoding's attribute, which keeps them
		/// so the suggestion method can be found.
		/// </summary>
		public AutocompleteAttribute(Type type, string methodName) { }
	}

	public static class CommandHandlers
	{
		class Handler
		{
			public object target;
			public MethodInfo method;
			public string name;
		}

		static readonly List<Handler> handlers = new List<Handler>();

		const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

		public static void RegisterCommandHandlers(object target)
		{
			if (target == null) return;
			lock (handlers)
			{
				foreach (MethodInfo method in target.GetType().GetMethods(Members))
				{
					CommandHandlerAttribute attribute = method.GetCustomAttribute<CommandHandlerAttribute>();
					if (attribute == null) continue;
					string name = string.IsNullOrEmpty(attribute.Name) ? method.Name : attribute.Name;
					handlers.RemoveAll(h => string.Equals(h.name, name, StringComparison.OrdinalIgnoreCase));
					handlers.Add(new Handler { target = target, method = method, name = name });
				}
			}
		}

		public static void UnregisterCommandHandlers(object target)
		{
			lock (handlers) handlers.RemoveAll(h => ReferenceEquals(h.target, target));
		}

		// Runs a typed console line: the command's name, then its arguments (quotes keep spaces in one argument).
		// An unknown command or a bad argument is refused with an error.
		public static bool Execute(string line)
		{
			List<string> words = Split(line ?? "");
			if (words.Count == 0) return false;
			Handler handler;
			lock (handlers) handler = handlers.FirstOrDefault(h => string.Equals(h.name, words[0], StringComparison.OrdinalIgnoreCase));
			if (handler == null)
			{
				Debug.LogError("Unknown command: " + words[0]);
				return false;
			}
			if (handler.target is UnityEngine.Object o && !o)
			{
				Debug.LogError("Command " + handler.name + " belongs to a destroyed object");
				return false;
			}
			ParameterInfo[] parameters = handler.method.GetParameters();
			int required = parameters.Count(p => !p.IsOptional);
			if (words.Count - 1 < required || words.Count - 1 > parameters.Length)
			{
				Debug.LogError(handler.name + " takes " + Usage(handler) + " (" + (words.Count - 1) + " arguments given)");
				return false;
			}
			object[] args = new object[parameters.Length];
			for (int i = 0; i < parameters.Length; i++)
			{
				if (i + 1 >= words.Count) { args[i] = parameters[i].DefaultValue; continue; }
				if (!TryConvert(words[i + 1], parameters[i].ParameterType, out args[i]))
				{
					Debug.LogError(handler.name + ": '" + words[i + 1] + "' is not a valid " + parameters[i].ParameterType.Name + " for " + parameters[i].Name);
					return false;
				}
			}
			try
			{
				handler.method.Invoke(handler.method.IsStatic ? null : handler.target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return false;
			}
			return true;
		}

		static string Usage(Handler handler) =>
			string.Join(" ", handler.method.GetParameters().Select(p => "<" + p.Name + ":" + p.ParameterType.Name + ">"));

		static bool TryConvert(string text, Type type, out object value)
		{
			value = null;
			if (type == typeof(string)) { value = text; return true; }
			if (type == typeof(int)) { bool ok = int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i); value = i; return ok; }
			if (type == typeof(float)) { bool ok = float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f); value = f; return ok; }
			if (type == typeof(bool))
			{
				if (bool.TryParse(text, out bool b)) { value = b; return true; }
				if (text == "1" || text == "0") { value = text == "1"; return true; }
				return false;
			}
			if (type.IsEnum)
			{
				if (int.TryParse(text, out _)) return false;
				bool ok = Enum.TryParse(type, text, true, out object e);
				value = e;
				return ok;
			}
			return false;
		}

		static List<string> Split(string line)
		{
			var words = new List<string>();
			var word = new StringBuilder();
			bool quoted = false, any = false;
			foreach (char c in line)
			{
				if (c == '"') { quoted = !quoted; any = true; continue; }
				if (char.IsWhiteSpace(c) && !quoted)
				{
					if (any) words.Add(word.ToString());
					word.Clear();
					any = false;
					continue;
				}
				word.Append(c);
				any = true;
			}
			if (any) words.Add(word.ToString());
			return words;
		}
	}
}
