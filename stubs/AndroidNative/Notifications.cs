// Stand-in for Stans Assets Android Native (local notifications and the id factory): scheduled
// notifications are kept in a list (nothing is posted to a device); cancelling clears them.
using System.Collections.Generic;
using UnityEngine;

namespace SA.Common.Util
{
    public static class IdFactory
    {
        const string Key = "SA.Common.Util.IdFactory_Key";

        // a new id each call, kept in PlayerPrefs as the plugin does
        public static int NextId
        {
            get
            {
                int id = 1;
                if (PlayerPrefs.HasKey(Key))
                {
                    id = PlayerPrefs.GetInt(Key) + 1;
                }
                PlayerPrefs.SetInt(Key, id);
                return id;
            }
        }
    }
}

public class AndroidNotificationBuilder
{
    int id;
    string title;
    string message;
    int time;

    public AndroidNotificationBuilder(int id, string title, string message, int time)
    {
        this.id = id;
        this.title = title;
        this.message = message;
        this.time = time;
    }

    public int Id
    {
        get { return id; }
    }

    public string Title
    {
        get { return title; }
    }

    public string Message
    {
        get { return message; }
    }

    // seconds from scheduling until the notification is shown
    public int Time
    {
        get { return time; }
    }
}

public class AndroidNotificationManager
{
    static AndroidNotificationManager instance;

    List<AndroidNotificationBuilder> scheduled = new List<AndroidNotificationBuilder>();

    public static AndroidNotificationManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new AndroidNotificationManager();
            }
            return instance;
        }
    }

    // the plugin's manager is a Unity object: the game tests it as one
    public static implicit operator bool(AndroidNotificationManager manager)
    {
        // Always true for an instance: unlike a Unity object, this plain object is never
        // destroyed, so this test of it never fails.
        return (object)manager != null;
    }

    public int ScheduleLocalNotification(AndroidNotificationBuilder builder)
    {
        scheduled.Add(builder);
        Debug.Log("Notification " + builder.Id + " in " + builder.Time + " s: " + builder.Title + " | " + builder.Message);
        return builder.Id;
    }

    public void CancelAllLocalNotifications()
    {
        scheduled.Clear();
    }

    // tests: the notifications waiting to be shown
    public IList<AndroidNotificationBuilder> Scheduled
    {
        get { return scheduled; }
    }
}
