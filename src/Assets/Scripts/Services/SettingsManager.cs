/*
 * Binds UI input fields named "ed_" plus a key to public fields of arbitrary objects through
 * reflection, with SettingsStorage as the shared value store between them. AddParameter registers
 * a binding and seeds storage from the field's current value. readToInputFields shows the stored
 * values. writeFromInputFields parses text back into both the field and storage. updateFromStorage
 * pushes stored values into the fields, for example after SettingsStorage.load.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Reflection;

public class SettingsManager
{

  Dictionary<string, KeyValuePair<object, string>> props = new Dictionary<string, KeyValuePair<object, string>>();

  public void AddParameter(string inputName, object obj, string fieldName)
  {
    // The prefix is stripped, so "speed" and "ed_speed" both bind key "speed" to the object named
    // "ed_speed".
    if (inputName.StartsWith("ed_"))
      inputName = inputName.Substring(3);

    GameObject inputField = GameObject.Find("ed_" + inputName);
    if (inputField)
    {
      // Dictionary.Add throws if the same key is registered twice.
      props.Add(inputName, new KeyValuePair<object, string>(obj, fieldName));
      SettingsStorage._[inputName] = obj.GetType().GetField(fieldName).GetValue(obj);
    }
    else
    {
      Debug.LogError("SettingsManager: cant find input: " + "ed_" + inputName);
    }

  }

  public void readToInputFields()
  {
    foreach (string str in props.Keys)
    {
      GameObject.Find("ed_" + str).GetComponent<InputField>().text = SettingsStorage._[str].ToString();
    }
  }

  public void writeFromInputFields()
  {
    foreach (string str in props.Keys)
    {
      var kv = props[str];
      FieldInfo field = kv.Key.GetType().GetField(kv.Value);
      // Fields that are not of type float are parsed as int. Text that fails to parse skips that
      // entry, leaving its field and stored value unchanged.
      if (field.FieldType == typeof(float))
      {
        float fa;
        if (!float.TryParse(GameObject.Find("ed_" + str).GetComponent<InputField>().text, out fa)) continue;
        field.SetValue(kv.Key, fa);
        SettingsStorage._[str] = fa;
      }
      else
      {
        int ia;
        if (!int.TryParse(GameObject.Find("ed_" + str).GetComponent<InputField>().text, out ia)) continue;
        field.SetValue(kv.Key, ia);
        SettingsStorage._[str] = ia;
      }
    }
  }

  public void updateFromStorage()
  {
    foreach (string str in props.Keys)
    {
      var kv = props[str];
      FieldInfo field = kv.Key.GetType().GetField(kv.Value);
      field.SetValue(kv.Key, SettingsStorage._[str]);
    }
  }

}
