/*
 * Reports game events to AppsFlyer. Init sets the dev key and the app id, choosing the pro or
 * regular id from the global config flag. It then starts the SDK and registers the in-app
 * validation listener, naming a callbacks object that it creates and keeps across scene loads. A
 * purchase is stored in static pending fields. SendEventInappPurchase stores it and calls
 * ConfirmIAP at once, which sends af_purchase and clears the fields. FailIAP logs an error and
 * clears them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using GalaxyMerge.Configs;
using GalaxyMerge.Managers;

namespace GalaxyMerge.Utils
{
    public class AppsFlyerAnalytics : IAnalyticsProvider
    {
        /// <summary>
        /// These fields are static so that the static ConfirmIAP and FailIAP can read and clear
        /// them without an instance.
        /// </summary>
        private static Product _pendingProduct;
        private static string _pendingProductType;

        readonly string _devKey = "YOUR_APPSFLYER_DEV_KEY";
        readonly string _publicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
        readonly string _publicKeyPro = "YOUR_GOOGLE_PLAY_PUBLIC_KEY_PRO";

        public void Init()
        {
            AppsFlyer.setAppsFlyerKey(_devKey);
            AppsFlyer.setAppID(SwiftGoogleSheetParser.SheetSingleton<GlobalConfig, GlobalConfigManager>.Main.ProVersion ? "com.example.galaxymerge.pro" : "com.example.galaxymerge");
            AppsFlyer.init(_devKey, "AppsFlyerTrackerCallbacks");
            // The object's name matches the name passed to init and createValidateInAppListener.
            GameObject appsFlyerTrackerCb = new GameObject("AppsFlyerTrackerCallbacks");
            appsFlyerTrackerCb.AddComponent<AppsFlyerTrackerCallbacks>();
            UnityEngine.Object.DontDestroyOnLoad(appsFlyerTrackerCb);

            AppsFlyer.createValidateInAppListener("AppsFlyerTrackerCallbacks", "onInAppBillingSuccess", "onInAppBillingFailure");
        }

        public void SendEventUnlockPlane(int planeLvl)
        {

        } 

        public void SendEventPlayAd(AdPlaces adPlaces)
        {
            // AdPlaces.None sends no event at all.
            if (adPlaces == AdPlaces.None) return;

            var eventData = GetBaseEventData();
            
            eventData.Add("af_adrev_ad_type", adPlaces.ToString());
            eventData.Add("af_currency", "USD");
            // Every ad view reports the same fixed revenue of 0.02 USD, whatever the ad place.
            eventData.Add("af_revenue", "0.02");
            
            AppsFlyer.trackRichEvent("af_ad_view", eventData);
        }

        public void SendEventBooster(string boosterName)
        {
        }

        public static void ConfirmIAP()
        {
            // Once the fields have been cleared, a repeated call sends nothing.
            if (_pendingProduct == null) return;

            var eventData = GetBaseEventData();
            
            eventData.Add("af_content_type", _pendingProductType);
            eventData.Add("af_content_id", _pendingProduct.receipt);
            eventData.Add("af_revenue", _pendingProduct.metadata.localizedPrice.ToString());
            eventData.Add("af_currency", _pendingProduct.metadata.isoCurrencyCode);

            AppsFlyer.trackRichEvent("af_purchase", eventData);

            _pendingProduct = null;
            _pendingProductType = null;
        }

        public static void FailIAP()
        {
            Debug.LogError("Apps flyer validation failed");

            _pendingProduct = null;
            _pendingProductType = null;
        }

        public void SendEventRateUsWindow(string result)
        {
        }

        public void SendEventInappPurchase(Product product, string type)
        {
            _pendingProduct = product;
            _pendingProductType = type;

            ConfirmIAP();
        }

        /// <summary>
        /// A new dictionary is returned on each call, so entries added for one event never leak
        /// into another.
        /// </summary>
        static Dictionary<string, string> GetBaseEventData()
        {
            return new Dictionary<string, string>();
        }

        public void SendEventBuyUpgrade(string upgradeName)
        {
        }
    }
}
