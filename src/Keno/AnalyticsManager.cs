/*
 * Forwards analytics to the Facebook SDK through a lazily created singleton. LogEvent copies
 * string parameters into the object-valued dictionary that FB.LogAppEvent takes. SessionStart
 * activates the app.
 */
using System.Collections.Generic;
using Facebook.Unity;

namespace Keno
{
	public class AnalyticsManager
	{
		public enum AnalyticsType
		{
			All
		}

		private static AnalyticsManager mInstance;
		public static AnalyticsManager Instance
		{
			get
			{
				if (mInstance == null)
				{
					mInstance = new AnalyticsManager();
				}
				return mInstance;
			}
		}

		// Every event goes to Facebook's app events
		public void LogEvent(AnalyticsType type, string eventName, Dictionary<string, string> parameters = null)
		{
			// This stays null when no parameters are given, so the event is logged with no
			// parameter dictionary rather than an empty one.
			Dictionary<string, object> eventParameters = null;
			if (parameters != null)
			{
				eventParameters = new Dictionary<string, object>();
				foreach (KeyValuePair<string, string> parameter in parameters)
				{
					eventParameters.Add(parameter.Key, parameter.Value);
				}
			}
			// The value-to-sum argument is null, so no numeric value is attached to the event.
			FB.LogAppEvent(eventName, null, eventParameters);
		}

		public void SessionStart(AnalyticsType type)
		{
			FB.ActivateApp();
		}
	}
}
