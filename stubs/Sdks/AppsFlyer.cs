// Stand-in for the legacy AppsFlyer Unity plugin (global namespace): each call logs what it would
// send.
using System.Collections.Generic;
using System.Linq;

public static class AppsFlyer
{
	public static void setAppsFlyerKey(string key)
	{
		UnityEngine.Debug.Log($"[AppsFlyer] setAppsFlyerKey {key}");
	}

	public static void setAppID(string appleAppId)
	{
		UnityEngine.Debug.Log($"[AppsFlyer] setAppID {appleAppId}");
	}

	public static void init(string devKey, string callbackObject)
	{
		UnityEngine.Debug.Log($"[AppsFlyer] init, callbacks to {callbackObject}");
	}

	public static void createValidateInAppListener(string aObject, string callbackMethod, string callbackFailedMethod)
	{
		UnityEngine.Debug.Log($"[AppsFlyer] in-app validation answers to {aObject}.{callbackMethod} / {callbackFailedMethod}");
	}

	public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
	{
		var values = eventValues == null ? "" : string.Join(", ", eventValues.Select(p => $"{p.Key}={p.Value}"));
		UnityEngine.Debug.Log($"[AppsFlyer] trackRichEvent {eventName} {values}");
	}
}

/// <summary>The object the plugin's native side sends its answers to; the stand-in sends none.</summary>
public class AppsFlyerTrackerCallbacks : UnityEngine.MonoBehaviour
{
}
