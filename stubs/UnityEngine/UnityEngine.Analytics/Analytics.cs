// Stand-in for the Unity engine's Analytics service (the engine and its service are not available here).
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Analytics
{
    /// <summary>Nothing is sent anywhere: each custom event is logged as one line.</summary>
    public static class Analytics
    {
        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            var line = new StringBuilder("Analytics: ");
            line.Append(customEventName);
            if (eventData != null && eventData.Count > 0)
            {
                line.Append(" {");
                bool first = true;
                foreach (KeyValuePair<string, object> pair in eventData)
                {
                    if (!first) line.Append(", ");
                    first = false;
                    line.Append(pair.Key).Append('=').Append(pair.Value);
                }
                line.Append('}');
            }
            Debug.Log(line.ToString().Replace("\r", "\\r").Replace("\n", "\\n"));
        }
    }
}
