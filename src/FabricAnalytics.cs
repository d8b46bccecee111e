/*
 * Reports events as custom Fabric Answers events, each with a one-entry attribute dictionary and a
 * matching debug log. Every reporting method returns at once in the editor, so only device builds
 * send anything.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

public class FabricAnalytics : IAnalyticsProvider
{
	public void Init()
	{
		Debug.Log("FabricAnalytics Init");
	}

	public void SendEventBooster(string boosterName)
	{
		if(Application.isEditor)
			return;
			
		var atts = new Dictionary<string, object>();
        atts.Add("Booster", boosterName);
        Fabric.Answers.Answers.LogCustom("Time_Booster", atts);

		Debug.Log("Fabric SendEventBooster " + boosterName);
	}

	public void SendEventPlayAd(AdPlaces adPlace)
	{
		if(Application.isEditor)
			return;

		var atts = new Dictionary<string, object>();
        atts.Add("Ad event", adPlace.ToString());
        Fabric.Answers.Answers.LogCustom("Ad_Place", atts);

		Debug.Log("Fabric SendEventPlayAd " + adPlace.ToString());
	}

	public void SendEventUnlockPlane(int planeLvl)
	{
		if(Application.isEditor)
			return;

		var atts = new Dictionary<string, object>();
        // The level is sent as a string attribute, not as a number.
        atts.Add("Plane lvl", planeLvl.ToString());
        Fabric.Answers.Answers.LogCustom("Unlock_Plane", atts);

		Debug.Log("Fabric SendEventUnlockPlane " + planeLvl.ToString());

		// Sends a second event for plane level 2 and for every level from 10 up. Level 12 produces
		// both Unlock_Plane and Unlock_TopPlanes, while level 5 produces only Unlock_Plane.
		if(planeLvl >= 10 || planeLvl == 2)
		{
			atts = new Dictionary<string, object>();
			atts.Add("Plane lvl", planeLvl.ToString());
			Fabric.Answers.Answers.LogCustom("Unlock_TopPlanes", atts);

			Debug.Log("Fabric SendEventUnlockPlane " + planeLvl.ToString());
		}
	}

	public void SendEventInappPurchase(string inappId)
	{
		if(Application.isEditor)
			return;

		var atts = new Dictionary<string, object>();
        atts.Add("Inapp ID", inappId);
        Fabric.Answers.Answers.LogCustom("Inapp_Purchase", atts);

		Debug.Log("Fabric SendEventInappPurchase " + inappId);
	}

	public void SendEventRateUsWindow(string result)
	{
		if(Application.isEditor)
			return;

		var atts = new Dictionary<string, object>();
        atts.Add("Result", result);
        Fabric.Answers.Answers.LogCustom("RateUs_Window", atts);

		Debug.Log("Fabric SendEventRateUs " + result);
	}

	/// <summary>
	/// Left empty, so purchases forwarded by AnalyticsManager, which passes a Product, produce no
	/// Fabric event.
	/// </summary>
	public void SendEventInappPurchase(Product product, string type)
	{
	}

	public void SendEventBuyUpgrade(string upgradeName)
	{
		if(Application.isEditor)
			return;

		var atts = new Dictionary<string, object>();
        atts.Add("UpgradeName", upgradeName);
        Fabric.Answers.Answers.LogCustom("Upgrade_Bought", atts);

		Debug.Log("Fabric SendEventBuyUpgrade " + upgradeName);
	}
}
