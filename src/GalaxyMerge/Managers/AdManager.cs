/*
 * Picks the platform ad configuration at startup and initializes the ad layer with an AdMob
 * provider. It also decides when an interstitial is due, from an in-memory count of shop openings.
 */
using Facebook.Unity;
using GalaxyMerge.Profile;
using GalaxyMerge.Utils;
using Swift.Ads;
using UnityEngine;

namespace GalaxyMerge.Managers
{
    public class AdManager : SingletonBehaviour<AdManager>
    {
        [SerializeField] private AdsConfig androidConfig;

        [SerializeField] private AdsConfig iosConfig;

        private AdsConfig config;

        private bool adsDisabled;

        int shopOpens = 0;

        /// <summary>
        /// Only calls that pass the gate are counted: ads enabled, and the tutorial either
        /// completed or at step 10 or later. Every Nth counted call returns true and resets the
        /// count. With N = 3, calls one and two return false and call three returns true.
        /// </summary>
        public bool ShouldShowInterstitial()
        {
            if (AdsData.Data.adsDisabled || !(TutorialData.Data.Completed || TutorialData.Data.Step >= 10))
                return false;
            shopOpens++;
            if(shopOpens >= GlobalConfigManager.Main.ShopOpensToShowInterstitial)
            {
                shopOpens = 0;
                return true;
            }
            return false;
        }

        protected override void Awake()
        {
            base.Awake();
            Debug.Log("AD MANAGER ADMOB was loaded");
            // Any platform other than Android, including the desktop editor, gets the iOS config.
            if (Application.platform == RuntimePlatform.Android)
            {
                config = androidConfig;
            }
            else
            {
                config = iosConfig;
            }

            // The lambda is stored rather than evaluated here, so a later change to the saved
            // ads-disabled flag is still seen.
            Ad.Init(new AdmobAdProvider(), config, () => AdsData.Data.adsDisabled);
             
        }
 
    }
}
