// Stand-in for PlayerPrefsElite: values kept in PlayerPrefs under the same key, in a plain reversible encoding
// (base64 of the text) that this stand-in both writes and reads.
using System;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

public static class PlayerPrefsElite
{
	const string IntPrefix = "int:";

	static string Encode(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? ""));

	static string Decode(string stored)
	{
		try { return Encoding.UTF8.GetString(Convert.FromBase64String(stored ?? "")); }
		catch (FormatException) { return null; }
	}

	// A value written with a key number comes encoded by the caller (toEncryptedString) and is tagged with that
	// number; DecryptString with the same number takes the tag off and decodes it, giving the caller's text back.
	static string Encrypt(string text, int key) => key + ":" + text;

	public static string DecryptString(string value, int key)
	{
		string tag = key + ":";
		if (value == null || !value.StartsWith(tag, StringComparison.Ordinal)) return "";
		return Decode(value.Substring(tag.Length)) ?? "";
	}

	public static bool HasKey(string key) => PlayerPrefs.HasKey(key);

	public static void SetString(string key, string value) => PlayerPrefs.SetString(key, Encode(value));
	public static void SetString(string key, string value, int encryptionKey) => SetString(key, Encrypt(value, encryptionKey));

	public static string GetString(string key)
	{
		if (!PlayerPrefs.HasKey(key)) return "";
		return Decode(PlayerPrefs.GetString(key)) ?? "";
	}

	public static void SetInt(string key, int value) => SetString(key, IntPrefix + value);

	public static int GetInt(string key)
	{
		int value;
		return TryGetInt(key, out value) ? value : 0;
	}

	// True when the key holds an int this stand-in wrote; anything else (a value set another way) fails.
	public static bool VerifyInt(string key)
	{
		int value;
		return TryGetInt(key, out value);
	}

	static bool TryGetInt(string key, out int value)
	{
		value = 0;
		if (!PlayerPrefs.HasKey(key)) return false;
		string text = Decode(PlayerPrefs.GetString(key));
		return text != null && text.StartsWith(IntPrefix, StringComparison.Ordinal) && int.TryParse(text.Substring(IntPrefix.Length), out value);
	}

	public static void SetStringArray(string key, string[] value) => SetString(key, JsonConvert.SerializeObject(value ?? new string[0]));

	public static string[] GetStringArray(string key)
	{
		string text = GetString(key);
		if (string.IsNullOrEmpty(text)) return new string[0];
		try { return JsonConvert.DeserializeObject<string[]>(text) ?? new string[0]; }
		catch (JsonException) { return new string[0]; }
	}
}
