// Stand-in for Unity Analytics' AnalyticsEvent, StoreType and AnalyticsResult.
// Nothing is sent: each event is kept in memory with its name and data.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    /// <summary>
    /// Unity's AnalyticsResult also has error values such as NotInitialized and TooManyRequests;
    /// this stub has only Ok, which Record gives for every event.
    /// </summary>
    public enum AnalyticsResult
    {
        Ok,
    }

    public enum StoreType
    {
        /// <summary>
        /// Unity's StoreType also has Premium.
        /// </summary>
        Soft,
    }

    public static class AnalyticsEvent
    {
        private static readonly List<KeyValuePair<string, IDictionary<string, object>>> events =
            new List<KeyValuePair<string, IDictionary<string, object>>>();

        public static AnalyticsResult Custom(string eventName, IDictionary<string, object> eventData = null) =>
            Record(eventName, eventData);

        public static AnalyticsResult TutorialStart(string tutorialId = null, IDictionary<string, object> eventData = null) =>
            Record("tutorial_start", With(eventData, "tutorial_id", tutorialId));

        public static AnalyticsResult TutorialStep(int stepIndex, string tutorialId = null, IDictionary<string, object> eventData = null) =>
            Record("tutorial_step", With(With(eventData, "step_index", stepIndex), "tutorial_id", tutorialId));

        public static AnalyticsResult StoreOpened(StoreType storeType, IDictionary<string, object> eventData = null) =>
            Record("store_opened", With(eventData, "type", storeType));

        private static IDictionary<string, object> With(IDictionary<string, object> data, string key, object value)
        {
            var result = data == null ? new Dictionary<string, object>() : new Dictionary<string, object>(data);
            if (value != null)
                result[key] = value;
            return result;
        }

        private static AnalyticsResult Record(string eventName, IDictionary<string, object> eventData)
        {
            lock (events)
                events.Add(new KeyValuePair<string, IDictionary<string, object>>(eventName, eventData));
            return AnalyticsResult.Ok;
        }
    }
}
