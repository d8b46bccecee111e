/*
 * Offers the player one extra aircraft, paid for with gems or with a rewarded ad. Show fills the
 * window from a config, stores the given behaviour and sets each button's look from the gem
 * balance and ad readiness. Both purchase paths end in AddPlane, which activates the stored
 * behaviour through AircraftController, sets the next-offer time and hides the window.
 */
using System;
using GalaxyMerge.Configs;
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using GalaxyMerge.Profile;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GalaxyMerge.View.UI
{
    public class AdditionalPlaneWindow : Window
    {
        [SerializeField] private SpriteRenderer _currentAircraftImage;
        [SerializeField] private Button _gemButton;
        [SerializeField] private Button _adButton;
        [SerializeField] private TMP_Text _priceText;


        private Behaviours.AircraftBehaviour _aircraft;


        protected override Type GetWindowType()
        {
            return typeof(AdditionalPlaneWindow);
        }

        public void Show(AircraftConfig config, Behaviours.AircraftBehaviour behaviour)
        {
            _currentAircraftImage.sprite = AircraftController.Instance.GetPrefab(config).BigSprite;
            _aircraft = behaviour;
            // The gem button is only dimmed to 0.35 alpha when gems fall short; its interactable
            // flag is left alone, so OnBuyForGemsClick checks the balance again itself.
            _gemButton.image.SetAlpha(CanBuyForGems() ? 1f : .35f);
            _adButton.image.SetAlpha(GlobalController.Instance.AdsAreReady() ? 1f : .35f);
            // The ad button is both dimmed and disabled while no ad is ready.
            _adButton.interactable = GlobalController.Instance.AdsAreReady();
            _priceText.text = GlobalConfigManager.Main.AdditionalAircraftGemPrice.ToString();
            _currentAircraftImage.gameObject.SetActive(true);
            _adButton.gameObject.SetActive(true);
            _gemButton.gameObject.SetActive(true);
            Show();
        }

        private bool CanBuyForGems()
        {
            return ShopManager.Instance.Gems >= GlobalConfigManager.Main.AdditionalAircraftGemPrice;
        }

        public void OnBuyForGemsClick()
        {
            if (CanBuyForGems())
            {
                // Gems are taken and the profile is saved before the plane is added.
                ShopManager.Instance.Gems -= GlobalConfigManager.Main.AdditionalAircraftGemPrice;
                ShopManager.Instance.SaveProfile();
                AddPlane();
            }
        }

        public void OnBuyForAdClick()
        {
            Swift.Ads.Ad.Show(Swift.Ads.AdType.Rewarded,AdPlaces.AdditionalAircraft,OnAdFinished);
        }

        /// <summary>
        /// Called by the rewarded ad; when finished is false, no plane is granted and the window
        /// stays open.
        /// </summary>
        public void OnAdFinished(bool finished)
        {
            if (finished)
            {
                Debug.Log("Additional plane for ads successful");
                AddPlane();
            }
        }

        private void AddPlane()
        {
            AircraftController.Instance.ActivateAircraft(_aircraft);
            // Stores a moment sixty seconds in the future, not the purchase time; for example,
            // buying at Time.time 120 stores 180.
            AircraftController.Instance.LastAdditionalPlaneTime = Time.time + 60f;
            Hide();
        }
    }
}
