/*
 * Developer window whose buttons change profile data directly: they add gems or gold, disable ads,
 * mark the tutorial done, raise the highest aircraft level, toggle the dev balance and overwrite
 * the "version" PlayerPrefs key. Some actions save their data section and then the whole profile,
 * while others call no save here.
 */
using System;
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using GalaxyMerge.Profile;
using UnityEngine;

namespace GalaxyMerge.View.UI
{
    public class CheatsWindow : Window
    {
        [SerializeField] private UnityEngine.UI.Slider _devSlider;

        protected override Type GetWindowType()
        {
            return typeof(CheatsWindow);
        }

        protected override void OnShow()
        {
            base.OnShow();

            // The slider mirrors the dev-balance flag as 0 or 1 each time the window opens.
            _devSlider.value = GlobalData.Data.UseDevBalance ? 1 : 0;
        }

        public void EnableCheats()
        {
            DebugDamageInfo.Instance.ActivateInfo();
        }

        public void AddGems()
        {
            ShopManager.Instance.Gems += 50;
        }

        public void AddGold()
        {
            ShopManager.Instance.Gold += 1000000000;
        }


        public void DisableAds()
        {
            AdsData.Data.adsDisabled = true;
            AdsData.Save();
            GlobalController.Instance.SaveProfile();
        }
        
        public void DisableRewAds() 
        {
            Swift.Ads.Ad.DisableRew();
        }

        public void MarkTutorialCompleted()
        {
            TutorialData.Data.Completed = true;
            TutorialData.Data.Step = 100;
            TutorialData.Save();
            GlobalController.Instance.SaveProfile();
        }

        public void UnlockAllAircrafts()
        {
            // This sets only the highest level value; nothing is saved here.
            ShopData.Data.HighestAircraftLevel = 20;
        }

        public void UseDevBalance()
        {
            // The flag is toggled and saved before the slider is synced, so the slider shows the
            // stored value.
            GlobalData.Data.UseDevBalance = !GlobalData.Data.UseDevBalance;
            GlobalData.Save();
            GlobalController.Instance.SaveProfile();
            _devSlider.value = GlobalData.Data.UseDevBalance ? 1 : 0;
        }

        public void ResetVersion()
        {
            PlayerPrefs.SetInt("version", 1);
            PlayerPrefs.Save();
        }

    }
}
