// Stand-in for PlayerPrefsX (community PlayerPrefs helper): bool, long, string[] and int[] values stored
// in UnityEngine.PlayerPrefs (a bool as an int 0/1, a long as two ints, an array as one string).
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

public static class PlayerPrefsX
{
    public static bool SetBool(string name, bool value)
    {
        PlayerPrefs.SetInt(name, value ? 1 : 0);
        // Always true here, and nothing is caught, so an exception from PlayerPrefs reaches the
        // caller, whereas PlayerPrefsX catches it and returns false.
        return true;
    }

    public static bool GetBool(string name)
    {
        return PlayerPrefs.GetInt(name) == 1;
    }

    public static bool GetBool(string name, bool defaultValue)
    {
        if (PlayerPrefs.HasKey(name))
        {
            return GetBool(name);
        }
        return defaultValue;
    }

    public static void SetLong(string key, long value)
    {
        PlayerPrefs.SetInt(key + "_lowBits", (int)(value & 0xFFFFFFFFL));
        PlayerPrefs.SetInt(key + "_highBits", (int)(value >> 32));
    }

    public static long GetLong(string key, long defaultValue)
    {
        if (!PlayerPrefs.HasKey(key + "_lowBits") || !PlayerPrefs.HasKey(key + "_highBits"))
        {
            return defaultValue;
        }
        long low = (uint)PlayerPrefs.GetInt(key + "_lowBits");
        long high = PlayerPrefs.GetInt(key + "_highBits");
        return (high << 32) | low;
    }

    public static long GetLong(string key)
    {
        return GetLong(key, 0);
    }

    // each item as "<length>:<text>"
    public static bool SetStringArray(string key, string[] stringArray)
    {
        var sb = new StringBuilder();
        foreach (var s in stringArray)
        {
            string item = s ?? string.Empty;
            sb.Append(item.Length.ToString(CultureInfo.InvariantCulture)).Append(':').Append(item);
        }
        PlayerPrefs.SetString(key, sb.ToString());
        return true;
    }

    public static string[] GetStringArray(string key, string defaultValue, int defaultSize)
    {
        if (!PlayerPrefs.HasKey(key))
        {
            return Filled(defaultValue, defaultSize);
        }
        string data = PlayerPrefs.GetString(key);
        var items = new List<string>();
        int pos = 0;
        while (pos < data.Length)
        {
            int colon = data.IndexOf(':', pos);
            int length;
            if (colon < 0 || !int.TryParse(data.Substring(pos, colon - pos), NumberStyles.None, CultureInfo.InvariantCulture, out length)
                || colon + 1 + length > data.Length)
            {
                Debug.LogError("PlayerPrefsX: " + key + " is not a string array");
                return Filled(defaultValue, defaultSize);
            }
            items.Add(data.Substring(colon + 1, length));
            pos = colon + 1 + length;
        }
        return items.ToArray();
    }

    // the items separated by commas
    public static bool SetIntArray(string key, int[] intArray)
    {
        var parts = new string[intArray.Length];
        for (int i = 0; i < intArray.Length; i++)
        {
            parts[i] = intArray[i].ToString(CultureInfo.InvariantCulture);
        }
        PlayerPrefs.SetString(key, string.Join(",", parts));
        return true;
    }

    public static int[] GetIntArray(string key, int defaultValue, int defaultSize)
    {
        if (!PlayerPrefs.HasKey(key))
        {
            return Filled(defaultValue, defaultSize);
        }
        string data = PlayerPrefs.GetString(key);
        if (data.Length == 0)
        {
            return new int[0];
        }
        string[] parts = data.Split(',');
        var result = new int[parts.Length];
        for (int i = 0; i < parts.Length; i++)
        {
            if (!int.TryParse(parts[i], NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out result[i]))
            {
                Debug.LogError("PlayerPrefsX: " + key + " is not an int array");
                return Filled(defaultValue, defaultSize);
            }
        }
        return result;
    }

    static T[] Filled<T>(T value, int size)
    {
        var array = new T[size];
        for (int i = 0; i < size; i++)
        {
            array[i] = value;
        }
        return array;
    }
}
