/*
 * Offers to swap an aircraft for its upgraded version, paid with gems or a rewarded ad. Show
 * stores both configs, fills in the images and price, and sets up the buttons. A successful
 * payment calls DoUpgrade, which makes the upgraded config the one held and hides the offer
 * controls. On hide, the held config is placed into an empty slot, so closing without paying
 * returns the original aircraft, and dragging in the merger is turned back on.
 */
using GalaxyMerge.Configs;
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using GalaxyMerge.Utils;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GalaxyMerge.View.UI
{
    public class FreeUpgradeWindow : Window
    {
        [SerializeField] Image _currentAircraftImage;
        [SerializeField] SpriteRenderer _upgradedAircraftImage;
        [SerializeField] Button _gemButton;
        [SerializeField] Button _adButton;
        [SerializeField] private TMP_Text _priceText;

        private AircraftConfig _current;
        private AircraftConfig _upgraded;

        protected override Type GetWindowType()
        {
            return typeof(FreeUpgradeWindow);
        }

        public void Show(AircraftConfig current, AircraftConfig upgraded)
        {
            _current = current;
            _upgraded = upgraded;
            _currentAircraftImage.sprite = AircraftController.Instance.GetPrefab(current).SmallSprite;
            _upgradedAircraftImage.sprite = AircraftController.Instance.GetPrefab(upgraded).BigSprite;

            // The gem button is only dimmed here, not disabled. OnUpgradeForGemsClick checks the
            // balance again before charging.
            _gemButton.image.SetAlpha(CanUpgradeForGems() ? 1 : 0.35f);
            // When no ad is ready, the ad button is both dimmed and made non-interactable.
            _adButton.image.SetAlpha(GlobalController.Instance.AdsAreReady() ? 1 : 0.35f);
            _adButton.interactable = GlobalController.Instance.AdsAreReady();

            _priceText.text = GlobalConfigManager.Main.FreeUpgradeGemPrice.ToString();
            _currentAircraftImage.gameObject.SetActive(true);
            _adButton.gameObject.SetActive(true);
            _gemButton.gameObject.SetActive(true);
            this.Show();
        }

        private bool CanUpgradeForGems()
        {
            return ShopManager.Instance.Gems >= GlobalConfigManager.Main.FreeUpgradeGemPrice;
        }

        public void OnUpgradeForGemsClick()
        {
            if (CanUpgradeForGems())
            {
                ShopManager.Instance.Gems -= GlobalConfigManager.Main.FreeUpgradeGemPrice;
                ShopManager.Instance.SaveProfile();
                DoUpgrade();
            }
        }

        public void OnUpgradeForAdClick()
        {
            Swift.Ads.Ad.Show(Swift.Ads.AdType.Rewarded, AdPlaces.FreePlaneUpgrade, OnAdFinished);
        }

        protected override void OnHide()
        {
            base.OnHide();

            if (_current != null)
            {
                AircraftController.Instance.AddAircraftToEmptySlot(_current, true, BoxConfigManager.Instance.GetById("MarketBox"), 1);
                // Cleared so a later hide does not add the aircraft a second time.
                _current = null;
            }

            AircraftController.Instance.Merger.CanDrag = true;
        }

        public void OnAdFinished(bool finished)
        {
            if (finished)
            {
                Debug.Log("Upgrade for ads successful");
                DoUpgrade();
            }
        }

        private void DoUpgrade()
        {
            // Only swaps the held config. The aircraft itself is granted when the window hides.
            _current = _upgraded;
            _currentAircraftImage.gameObject.SetActive(false);
            _adButton.gameObject.SetActive(false);
            _gemButton.gameObject.SetActive(false);
        }
    }
}
