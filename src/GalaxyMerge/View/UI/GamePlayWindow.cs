/*
 * Main in-game HUD: shows the gold and gem totals and opens the settings, upgrades, shop and
 * in-app purchase windows. Init keeps the two counters current through the shop manager's change
 * events. It also ties the window to the parallax planets: when planets appear, every active
 * window is hidden, and when they disappear, this window is shown again.
 */
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using GalaxyMerge.Utils;
using GalaxyMerge.Visuals;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GalaxyMerge.View.UI
{
    public class GamePlayWindow : Window
    {
        public CanvasGroup ShowMergerButtonGroup;
        public CanvasGroup GemsGroup;
        public CanvasGroup OverlayImageGroup;

        public Button DamageBoosterButton;
        public Button ShopButton;
        public Button TimewarpButton;
        public Button HidehangarButton;
        public Button DailyLoginButton;

        [SerializeField] private TMP_Text _creditsText;
        [SerializeField] private TMP_Text _gemsText;

        protected override void Init()
        {
            base.Init();
            ShopManager.Instance.OnGoldAmountChanged += gold => _creditsText.text = gold.ToPrettyString();
            ShopManager.Instance.OnGemAmountChanged += gems => _gemsText.text = gems.ToPrettyString();
            Parallax.Instance.OnPlanetsAppear += Window.HideActiveWindows;
            Parallax.Instance.OnPlanetsDisappear += Show;
        }

        /// <summary>
        /// Sets the interactable state of all five main buttons together.
        /// </summary>
        public void EnableAllButtons(bool interactable)
        {
            DamageBoosterButton.interactable = interactable;
            ShopButton.interactable = interactable;
            TimewarpButton.interactable = interactable;
            HidehangarButton.interactable = interactable;
            DailyLoginButton.interactable = interactable;
        }

        protected override Type GetWindowType()
        {
            return typeof(GamePlayWindow);
        }

        /// <summary>
        /// Always returns true, so the click guards below never block.
        /// </summary>
        private bool CanClick()
        {
            return true;
        }

        public void OnSettingsClick()
        {
            if (CanClick() == false)
            {
                return;
            }

            Show<SettingsWindow>();
        }

        public void OnUpgradesClick()
        {
            if (CanClick() == false)
            {
                return;
            }

            // Shows only the upgrades window's shop panel, through the instance returned by Get.
            Get<UpgradesWindow>().UpgradeShopWindowPanel.Show();
        }

        public void OnShowMergerClick()
        {
            // Merge-area visibility is handed to the manual flight controller. This handler and
            // the next do nothing else.
            ManualFlightController.Instance.SetMergeAreaVisible(true);
        }

        public void OnHideMergerClick()
        {
            ManualFlightController.Instance.SetMergeAreaVisible(false);
        }

        public void OnShopClick()
        {
            if (CanClick() == false)
            {
                return;
            }

            Show<UpgradesWindow>();
        }

        public void OnIAPClick()
        {
            if (CanClick() == false)
            {
                return;
            }

            Show<InappShopWindowPanel>();
        }
    }
}
