/*
 * Reports app activation, ad plays and purchases to the Facebook SDK and ignores the other events.
 * Init and the resume handler both activate the app; when the SDK is not initialized yet, they
 * initialize it and activate from its completion callback.
 */
using Facebook.Unity;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

public class FacebookAnalytics : IAnalyticsProvider
{
    public void Init()
    {
        Debug.Log("FacebookAnalytics Init");

        if (FB.IsInitialized)
        {
            FB.ActivateApp();
        }
        else
        {
            FB.Init( () =>
            {
                FB.ActivateApp();
            });
        }
    }

    public void SendEventBooster(string boosterName)
    {

    }

    /// <summary>
    /// Called by AnalyticsManager. Only a resume (pauseStatus false) triggers activation; a pause
    /// does nothing.
    /// </summary>
    public void OnApplicationPause(bool pauseStatus)
    {
        if (!pauseStatus)
        {
            if (FB.IsInitialized)
            {
                FB.ActivateApp();
            }
            else
            {
                FB.Init( () =>
                {
                    FB.ActivateApp();
                });
            }
        }
    }

    public void SendEventPlayAd(AdPlaces adPlace)
    {
        // Ads shown at the Home place are not counted.
        if (adPlace == AdPlaces.Home)
            return;

        FB.LogAppEvent(
            "AdPlayed",
            1);
    }

    public void SendEventUnlockPlane(int planeLvl)
    {
    }

    public void SendEventRateUsWindow(string result)
    {

    }

    public void SendEventInappPurchase(Product product, string type)
    {
        // A purchase that arrives before the SDK has finished initializing is dropped, not queued.
        if (!FB.IsInitialized)
            return;

        float price = (float)product.metadata.localizedPrice;
        string currency = product.metadata.isoCurrencyCode;
        Dictionary<string, object> atts = new Dictionary<string, object>();
        // The attribute key is the caller's type label, such as "Gems", and its value is the store
        // transaction ID.
        atts.Add(type, product.transactionID);
        FB.LogPurchase(price, currency, atts);
    }

    public void SendEventBuyUpgrade(string upgradeName)
    {

    }
}
