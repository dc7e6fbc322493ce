/*
 * Stores and reads string values in PlayerPrefs through PlayerPrefsElite. Each key passes through
 * toEncryptedString first, so callers must use the same plain key in both calls.
 */
using UnityEngine;

public class KeyValueStorage
{
    public static string GetValue(string key)
    {
        string encKey = key.toEncryptedString();
        string result = string.Empty;
        if(PlayerPrefs.HasKey(encKey)){
            result = PlayerPrefsElite.DecryptString(PlayerPrefsElite.GetString(encKey), 3);
        }

        return result;
    }

    public static void SetValue(string key, string value){
        PlayerPrefsElite.SetString(key.toEncryptedString(), value.toEncryptedString(), 3);
    }
}
