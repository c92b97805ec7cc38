using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Preferences kept in one JSON file in the persistent data folder: read on first use, written by Save.
/// </summary>
public static class JSONPlayerPrefs
{
    [Serializable]
    private class Preference
    {
        public string key;
        public string value;
    }

    [Serializable]
    private class Preferences
    {
        public List<Preference> values = new List<Preference>();
    }

    private static Preferences preferences;

    private static string FilePath => Application.persistentDataPath + "/PlayerPrefs.json";

    private static Preferences Loaded()
    {
        if (preferences == null)
        {
            preferences = File.Exists(FilePath) ? JsonUtility.FromJson<Preferences>(File.ReadAllText(FilePath)) : new Preferences();
        }

        return preferences;
    }

    private static Preference Find(string key)
    {
        return Loaded().values.Find(p => p.key == key);
    }

    public static string GetString(string key, string defaultValue = "")
    {
        Preference preference = Find(key);
        return preference == null ? defaultValue : preference.value;
    }

    public static void SetString(string key, string value)
    {
        Preference preference = Find(key);

        if (preference == null)
        {
            preferences.values.Add(new Preference { key = key, value = value });
        }
        else
        {
            preference.value = value;
        }
    }

    public static bool GetBool(string key, bool defaultValue = false)
    {
        return bool.Parse(GetString(key, defaultValue.ToString()));
    }

    public static void SetBool(string key, bool value)
    {
        SetString(key, value.ToString());
    }

    public static void Save()
    {
        File.WriteAllText(FilePath, JsonUtility.ToJson(Loaded(), true));
    }
}
