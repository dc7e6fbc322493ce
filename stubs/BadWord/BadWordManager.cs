// Stand-in for Crosstales Bad Word Filter (Crosstales.BWF.Manager.BadWordManager): a real filter over the small word
// list badwords.txt shipped beside the program; whole words, case-insensitive.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;

namespace Crosstales.BWF.Manager
{
	public static class BadWordManager
	{
		// Set once the word list has loaded; the list starts loading when the class is first used.
		public static volatile bool initalized;

		static Regex filter;
		static readonly Task loading;

		static BadWordManager()
		{
			loading = Engine.Background(Load);
		}

		static void Load()
		{
			string path = Path.Combine(AppContext.BaseDirectory, "BadWord", "badwords.txt");
			string[] words = new string[0];
			try { words = File.ReadAllLines(path); }
			catch (Exception e) { Debug.LogError("BadWordManager: could not read the word list " + path + ": " + e.Message); }
			words = words.Select(w => w.Trim()).Where(w => w.Length > 0 && !w.StartsWith("#")).ToArray();
			string pattern = words.Length == 0 ? "(?!)" : @"\b(" + string.Join("|", words.Select(Regex.Escape)) + @")\b";
			filter = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
			initalized = true;
		}

		public static bool Contains(string text)
		{
			loading.Wait();
			return !string.IsNullOrEmpty(text) && filter.IsMatch(text);
		}

		// Each bad word is replaced by as many '*' as it has letters.
		public static string ReplaceAll(string text)
		{
			loading.Wait();
			if (string.IsNullOrEmpty(text)) return text;
			return filter.Replace(text, m => new string('*', m.Length));
		}
	}
}
