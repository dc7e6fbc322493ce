// Stand-in for UnityEngine.Analytics (Unity Analytics): every event is written to the log.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

	public static class Analytics
	{
		public static AnalyticsResult CustomEvent(string customEventName) => CustomEvent(customEventName, null);
		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			string data = eventData == null || eventData.Count == 0 ? "" : " {" + string.Join(", ", eventData.Select(p => p.Key + ": " + p.Value)) + "}";
			Debug.Log("Analytics event: " + customEventName + data);
			// Always Ok here, whereas Unity Analytics can return other results, such as
			// NotInitialized or AnalyticsDisabled.
			return AnalyticsResult.Ok;
		}

		public static AnalyticsResult SetUserId(string userId)
		{
			Debug.Log("Analytics user id: " + userId);
			return AnalyticsResult.Ok;
		}
	}
}
