using UnityEngine;

#if USE_ANALYTICS
using UnityEngine.Analytics;
#endif
using System.Collections.Generic;
using System.Diagnostics;
using QuateVia;

/// <summary>
/// Various wrapper functions that simplify calling Unity Analytics.
/// </summary>
public static class AnalyticsHelper
{

	[Conditional("USE_ANALYTICS")]
	public static void CustomEvent(string eventName, IDictionary<string, object> eventData = null)
	{
	}

}
