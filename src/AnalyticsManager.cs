/*
 * Fans game events out to a list of analytics providers. Start initializes and registers three
 * providers, and each public Send method loops over them in registration order, passing on the
 * same arguments. The list is the only shared state, so an event sent before Start runs reaches no
 * provider.
 */
using System.Collections.Generic;
using GalaxyMerge.Utils;
using UnityEngine;
using UnityEngine.Purchasing;

public class AnalyticsManager : SingletonBehaviour<AnalyticsManager>
{
    private List<IAnalyticsProvider> _providers = new List<IAnalyticsProvider>();

    public void Start()
    {
        AddAnalytics(new FabricAnalytics());
        AddAnalytics(new FacebookAnalytics());
        AddAnalytics(new AppsFlyerAnalytics());
    }

    /// <summary>
    /// Init runs before the provider joins the list, so no provider is called before it has been
    /// initialized.
    /// </summary>
    private void AddAnalytics(IAnalyticsProvider provider)
    {
        provider.Init();
        _providers.Add(provider);
    }

    /// <summary>
    /// The providers are not behaviours, so the pause message reaches Facebook through here.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        foreach (var provider in _providers)
            (provider as FacebookAnalytics)?.OnApplicationPause(pauseStatus);
    }

    public void SendEventUnlockPlane(int planeNum)
    {
        for (int i = 0; i < _providers.Count; i++)
        {
            _providers[i].SendEventUnlockPlane(planeNum);
        }
    }

	public void SendEventPlayAd(AdPlaces adPlace)
	{
		for (int i = 0; i < _providers.Count; i++)
		{
			_providers[i].SendEventPlayAd(adPlace);
		}
	}

	public void SendEventBooster(string boosterName)
	{
		for (int i = 0; i < _providers.Count; i++)
		{
			_providers[i].SendEventBooster(boosterName);
		}
	}
	
	public void SendEventInappPurchase(Product product, string type)
	{
		for (int i = 0; i < _providers.Count; i++)
		{
			_providers[i].SendEventInappPurchase(product, type);
		}
	}

	/// <summary>
	/// Forwards to the providers' rate-us window event, which has a different method name.
	/// </summary>
	public void SendEventRateUs(string result)
	{
		for (int i = 0; i < _providers.Count; i++)
		{
			_providers[i].SendEventRateUsWindow(result);
		}
	}

	public void SendEventBuyUpgrade(string upgradeName)
	{
		for (int i = 0; i < _providers.Count; i++)
		{
			_providers[i].SendEventBuyUpgrade(upgradeName);
		}
	}
}
