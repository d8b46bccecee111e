// Stand-in for Fabric Answers (Fabric.Answers): LogCustom logs the event it would send.
using System.Collections.Generic;
using System.Linq;

namespace Fabric.Answers
{
	public static class Answers
	{
		public static void LogCustom(string eventName, Dictionary<string, object> customAttributes = null)
		{
			var attributes = customAttributes == null ? "" : string.Join(", ", customAttributes.Select(p => $"{p.Key}={p.Value}"));
			UnityEngine.Debug.Log($"[Fabric] LogCustom {eventName} {attributes}");
		}
	}
}
