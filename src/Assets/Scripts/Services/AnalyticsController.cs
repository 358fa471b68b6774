using System.Collections.Generic;
using Firebase.Analytics;

// the game's analytics: every event goes to Firebase Analytics
public class AnalyticsController
{
    static AnalyticsController _instance;

    class PendingEvent
    {
        public string Name;
        public Dictionary<string, string> Params;
    }

    bool isInited;
    List<PendingEvent> pendingEvents = new List<PendingEvent>();

    public static AnalyticsController Instance
    {
        get
        {
            if (_instance == null)
            {
                new AnalyticsController();
            }
            return _instance;
        }
    }

    public AnalyticsController()
    {
        _instance = this;
    }

    // events logged before Init (e.g. by GameSession.Init) are handed over here, in their order
    public void Init()
    {
        if (isInited)
        {
            return;
        }
        isInited = true;
        for (int i = 0; i < pendingEvents.Count; i++)
        {
            FirebaseAnalytics.LogEvent(pendingEvents[i].Name, pendingEvents[i].Params);
        }
        pendingEvents.Clear();
    }

    // third: the event is also meant for a third-party analytics service; the game ships none,
    // so Firebase gets every event either way
    public static void LogEvent(string name, Dictionary<string, string> p = null, bool third = true)
    {
        Instance.Log(name, p);
    }

    void Log(string name, Dictionary<string, string> p)
    {
        if (!isInited)
        {
            PendingEvent e = new PendingEvent();
            e.Name = name;
            e.Params = p != null ? new Dictionary<string, string>(p) : null;
            pendingEvents.Add(e);
            return;
        }
        FirebaseAnalytics.LogEvent(name, p);
    }
}
