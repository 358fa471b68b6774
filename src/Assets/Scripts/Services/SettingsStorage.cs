/*
 * A lazily created singleton holds named setting values, which are saved to gameplay.cfg under the
 * persistent data path in a small binary format. Keys must already be present in props, as
 * SettingsManager.AddParameter does, because load copies only file entries whose keys exist.
 * Defaults should therefore be registered before load is called. save keeps int, float, double,
 * bool and string values and leaves other types out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

[Serializable]
public class SettingsStorage
{

  private static SettingsStorage _instance;
  private static string filePath;
  public Dictionary<string, object> props = new Dictionary<string, object>();

  private SettingsStorage()
  {

  }

  static SettingsStorage()
  {
    string gamePropsFileName = "gameplay.cfg";
    // The path is fixed once, when the type is first used.
    filePath = Path.Combine(Application.persistentDataPath, gamePropsFileName);
  }

  public static SettingsStorage _
  {
    get
    {
      if (_instance == null)
      {
        _instance = new SettingsStorage();
      }
      return _instance;
    }
  }

  public object this[string key]
  {
    // Reading an unregistered key throws KeyNotFoundException, while setting one adds it.
    get { return props[key]; }
    set { props[key] = value; }
  }

  public static void save()
  {
    Stream pStream = null;

    try
    {
      // FileMode.Create replaces any existing file. Errors are logged rather than thrown.
      pStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
      BinaryWriter writer = new BinaryWriter(pStream);
      writeProps(writer, SettingsStorage._.props);
      writer.Flush();
    }
    catch (Exception ex)
    {
      Debug.LogError("Config saving failed: " + ex.Message);
    }
    finally
    {
      if (pStream != null)
        pStream.Close();
    }
  }



  /// <summary>
  /// Loads the config from file
  /// </summary>
  /// <returns>Returns false if loading fails and defaults must be set manually</returns>
  public static Boolean load()
  {
    Stream pStream = null;

    try
    {
      // The whole file is read before any value is copied, so a missing or malformed file returns
      // false without changing props.
      pStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
      BinaryReader reader = new BinaryReader(pStream);
      Dictionary<string, object> loaded = readProps(reader);

      // copy from storage only stuff we need!
      foreach (string key in loaded.Keys)
      {
        if (_.props.ContainsKey(key))
          _[key] = loaded[key];
      }
    }
    catch (Exception)
    {
      return false;
    }
    finally
    {
      if (pStream != null)
        pStream.Close();
    }

    return true;

  }

  private static void writeProps(BinaryWriter writer, Dictionary<string, object> values)
  {
    List<KeyValuePair<string, object>> entries = new List<KeyValuePair<string, object>>();
    foreach (KeyValuePair<string, object> kv in values)
    {
      // The filter runs before the count is written, so the count prefix matches the entries that
      // follow.
      if (kv.Value is int || kv.Value is float || kv.Value is double || kv.Value is bool || kv.Value is string)
        entries.Add(kv);
    }

    writer.Write(entries.Count);
    foreach (KeyValuePair<string, object> kv in entries)
    {
      writer.Write(kv.Key);
      // Each entry is a length-prefixed key, one type byte (0 int, 1 float, 2 double, 3 bool, 4
      // string), then the value. For example, "lives" = 3 writes the key string, byte 0, then a
      // 4-byte little-endian int.
      if (kv.Value is int)
      {
        writer.Write((byte)0);
        writer.Write((int)kv.Value);
      }
      else if (kv.Value is float)
      {
        writer.Write((byte)1);
        writer.Write((float)kv.Value);
      }
      else if (kv.Value is double)
      {
        writer.Write((byte)2);
        writer.Write((double)kv.Value);
      }
      else if (kv.Value is bool)
      {
        writer.Write((byte)3);
        writer.Write((bool)kv.Value);
      }
      else
      {
        writer.Write((byte)4);
        writer.Write((string)kv.Value);
      }
    }
  }

  private static Dictionary<string, object> readProps(BinaryReader reader)
  {
    int count = reader.ReadInt32();
    // A negative count means a corrupt header, and throwing sends load to its false path.
    if (count < 0)
      throw new FormatException("Invalid config entry count");

    Dictionary<string, object> result = new Dictionary<string, object>();
    for (int i = 0; i < count; i++)
    {
      // If the file holds a key twice, the later value wins.
      string key = reader.ReadString();
      byte type = reader.ReadByte();
      switch (type)
      {
        case 0:
          result[key] = reader.ReadInt32();
          break;
        case 1:
          result[key] = reader.ReadSingle();
          break;
        case 2:
          result[key] = reader.ReadDouble();
          break;
        case 3:
          result[key] = reader.ReadBoolean();
          break;
        case 4:
          result[key] = reader.ReadString();
          break;
        default:
          throw new FormatException("Unknown config value type");
      }
    }
    return result;
  }

  /// <summary>
  /// may be usefull if you broke smth)))
  /// </summary>
  public static void DeleteConfigFile()
  {
    File.Delete(filePath);
  }




}
