// Stand-in for the Facebook SDK for Unity (Facebook.Unity): Init completes at once, and every
// event call logs what it would send.
using System.Collections.Generic;
using System.Linq;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void HideUnityDelegate(bool isUnityShown);

	public static class FB
	{
		public static bool IsInitialized { get; private set; }

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
			UnityEngine.Debug.Log("[Facebook] initialized");
			onInitComplete?.Invoke();
		}

		public static void ActivateApp()
		{
			UnityEngine.Debug.Log("[Facebook] ActivateApp");
		}

		public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
		{
			UnityEngine.Debug.Log($"[Facebook] LogAppEvent {logEvent} value={valueToSum}{Format(parameters)}");
		}

		public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
		{
			UnityEngine.Debug.Log($"[Facebook] LogPurchase {logPurchase} {currency}{Format(parameters)}");
		}

		private static string Format(Dictionary<string, object> parameters) =>
			parameters == null ? "" : " " + string.Join(", ", parameters.Select(p => $"{p.Key}={p.Value}"));
	}
}
