/*
 * Tabbed shop window that holds an aircraft panel and an upgrade panel. Only one panel is shown at
 * a time, and the inactive tab's button is tinted with its disabled colour. Opening the window
 * always starts on the aircraft tab and refreshes the resource readouts. Closing it hides both
 * panels and may show an interstitial ad.
 */
using System;
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using GalaxyMerge.Utils;
using Swift.Ads;
using ZalraTia;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GalaxyMerge.View.UI
{
    public class UpgradesWindow : Window
    {
        [SerializeField] private TMP_Text _creditsText;
        [SerializeField] private TMP_Text _gemsText;
        [SerializeField] private TMP_Text _freeSlotsText;
        [SerializeField] private GameObject _hangarIsFullGO;

        public AircraftShopWindowPanel AircraftShopWindowPanel;
        public UpgradeShopWindowPanel UpgradeShopWindowPanel;
        
        public Button ShopButton;
        public Button UpgradesButton;
        
        private static bool _shown;
        
        public event Action OnUpgradesPanelShown;
        public event Action OnUpgradesPanelHidden;

        protected override System.Type GetWindowType()
        {
            return typeof(UpgradesWindow);
        }

        /// <summary>
        /// The panel is rebuilt before it is shown so its items reflect current data.
        /// ShowUpgradesShop mirrors this and also raises OnUpgradesPanelShown.
        /// </summary>
        public void ShowAircraftShop()
        {
            UpgradeShopWindowPanel.Hide();
            UpgradesButton.targetGraphic.color = UpgradesButton.colors.disabledColor;

            AircraftShopWindowPanel.SetItems();
            AircraftShopWindowPanel.Show();
            ShopButton.targetGraphic.color = ShopButton.colors.normalColor;
        }

        public void ShowUpgradesShop()
        {
            AircraftShopWindowPanel.Hide();
            ShopButton.targetGraphic.color = ShopButton.colors.disabledColor;

            UpgradeShopWindowPanel.SetItems();
            UpgradeShopWindowPanel.Show();
            UpgradesButton.targetGraphic.color = UpgradesButton.colors.normalColor;

            OnUpgradesPanelShown?.Invoke();
        }

        /// <summary>
        /// Both panels are initialised from this window's Init, so their setup runs when this
        /// window registers.
        /// </summary>
        protected override void Init()
        {
            base.Init();
            AircraftShopWindowPanel.Init();
            UpgradeShopWindowPanel.Init();
        }

        protected override void OnShow()
        {
            base.OnShow();
            ShowAircraftShop();
            UpdateResourcesText();
            MergeController.Instance.CanDrag = false;

            if (!_shown)
            {
                _shown = true;
            }
        }

        protected override void OnHide()
        {
            base.OnHide();
            AircraftShopWindowPanel.Hide();
            UpgradeShopWindowPanel.Hide();

            // All three conditions must hold: AdManager wants an interstitial, one is loaded, and
            // FreeUpgradeWindow is not open.
            if (AdManager.Instance.ShouldShowInterstitial() && Ad.IsAdReady(AdType.Interstitial) && !Window.Get<FreeUpgradeWindow>().IsShown) 
            {
                Ad.Show(AdType.Interstitial, AdPlaces.Interstitial);
            }
        }

        /// <summary>
        /// Formats gems and gold with ToPrettyString, shows the free merge slot count, and shows
        /// the hangar-full marker only when AircraftController reports no free slots.
        /// </summary>
        public void UpdateResourcesText()
        {
            _gemsText.text = ShopManager.Instance.Gems.ToPrettyString();
            _creditsText.text = ShopManager.Instance.Gold.ToPrettyString();
            _freeSlotsText.text = MergeController.Instance.GetFreeSlotAmount().ToString();
            _hangarIsFullGO.SetActive(!AircraftController.Instance.HasFreeSlots());
        }

        public void UpdateShopItems()
        {
            AircraftShopWindowPanel.SetItems();
        }

        public void UpdateUpgradeItems()
        {
            UpgradeShopWindowPanel.SetItems();
        }
    }
}
