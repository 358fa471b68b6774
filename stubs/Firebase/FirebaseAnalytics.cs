// Stand-in for Firebase Analytics (Google's analytics SDK): keeps every logged event with its parameters
// in a list and prints each to standard error; nothing is sent anywhere.
using System.Collections.Generic;
using System.Text;

namespace Firebase.Analytics
{
    public class LoggedEvent
    {
        public string Name;
        public Dictionary<string, string> Parameters;

        public override string ToString()
        {
            var sb = new StringBuilder(Name);
            if (Parameters != null && Parameters.Count > 0)
            {
                sb.Append(" {");
                bool first = true;
                foreach (var p in Parameters)
                {
                    if (!first) sb.Append(", ");
                    sb.Append(p.Key).Append('=').Append(p.Value);
                    first = false;
                }
                sb.Append('}');
            }
            return sb.ToString();
        }
    }

    public static class FirebaseAnalytics
    {
        static List<LoggedEvent> loggedEvents = new List<LoggedEvent>();

        /// <summary>
        /// Any name is accepted and kept here; Firebase rejects event names that break its naming
        /// rules.
        /// </summary>
        public static void LogEvent(string name, Dictionary<string, string> parameters)
        {
            var e = new LoggedEvent();
            e.Name = name;
            e.Parameters = parameters != null ? new Dictionary<string, string>(parameters) : new Dictionary<string, string>();
            loggedEvents.Add(e);
            UnityEngine.Debug.Log("Analytics: " + e);
        }

        // tests: what was logged, oldest first
        public static IList<LoggedEvent> LoggedEvents
        {
            get { return loggedEvents; }
        }
    }
}
