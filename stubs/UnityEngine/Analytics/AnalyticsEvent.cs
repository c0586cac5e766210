// Stand-in for UnityEngine.Analytics (AnalyticsEvent, AnalyticsResult): events are recorded and logged, never sent.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    public static class AnalyticsEvent
    {
        // Every event sent, with a copy of its data (the scripts clear and reuse their dictionaries).
        public static readonly List<(string strEvent, Dictionary<string, object> data)> Recorded = new List<(string, Dictionary<string, object>)>();

        public static AnalyticsResult Custom(string strCustomEventName, IDictionary<string, object> eventData = null)
        {
            var data = eventData == null ? new Dictionary<string, object>() : new Dictionary<string, object>(eventData);
            Recorded.Add((strCustomEventName, data));
            Host.Log("ANALYTICS " + strCustomEventName + " {" + string.Join(", ", data.Select(pair => pair.Key + "=" + pair.Value)) + "}");
            return AnalyticsResult.Ok;
        }
    }
}
