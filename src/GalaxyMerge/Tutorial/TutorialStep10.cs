/*
 * Guides the player through buying a first upgrade. Only the shop button is enabled, and a finger
 * hint points at it. Once the upgrades window opens, its exit is blocked and repeating hints lead
 * to the upgrades tab and then to the first upgrade item. When the tab first shows, the player
 * gets 10000 gold. Buying that item unblocks the window and completes the step, which also turns
 * wave spawning and suggested buying back on.
 */
using System.Collections;
using GalaxyMerge.Behaviours;
using GalaxyMerge.Configs;
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using GalaxyMerge.Utils;
using GalaxyMerge.View.UI;
using ZalraTia;
using UnityEngine;

namespace GalaxyMerge.Tutorial
{
    public class TutorialStep10: TutorialStep
    {
        private bool completed;
        /// <summary>
        /// These flags end the two hint coroutines. Each is set by the handler for the action the
        /// matching coroutine points at.
        /// </summary>
        private bool _upgradeTabOpened;
        private bool _upgradeBought;
        
        private GamePlayWindow gamePlayWindow;
        private UpgradesWindow upgradesWindow;
        
        public override void OnStepStart()
        {
            SingletonBehaviour<BoosterController>.Instance.CanSpawnBooster = false;
            Window.Get<GamePlayWindow>().EnableAllButtons(false);
            // This must come after EnableAllButtons(false), because that call would otherwise
            // disable the shop button again.
            Window.Get<GamePlayWindow>().ShopButton.interactable = true;
            MergeController.Instance.CanBuySuggested = false;
            MergeController.Instance.CanDrag = true;
            SingletonBehaviour<WaveController>.Instance.CanSpawnWave = false;
            
            gamePlayWindow = Window.Get<GamePlayWindow>();
            upgradesWindow = Window.Get<UpgradesWindow>();
            
            SingletonBehaviour<TutorialController>.Instance.ShowFingerClickAnim(gamePlayWindow.ShopButton.transform, 1f, true);
            upgradesWindow.OnWindowOpen += OnShopWindowOpen;
        }

        private void OnShopWindowOpen()
        {
            upgradesWindow.OnWindowOpen -= OnShopWindowOpen;

            // BlockExit stays true until OnUpgradeBought, so the player cannot leave the window
            // before buying.
            upgradesWindow.BlockExit = true;
            
            SingletonBehaviour<TutorialController>.Instance.StopFingerAnim();

            SwiftRoutine.Start(PointFingerAtUpgradeTab());
            
            upgradesWindow.OnUpgradesPanelShown += OnUpgradeWindowOpen;
        }

        /// <summary>
        /// Repeats the tab hint every 2 seconds (0.5 s plus 1.5 s) until OnUpgradeWindowOpen sets
        /// _upgradeTabOpened.
        /// </summary>
        private IEnumerator PointFingerAtUpgradeTab()
        {
            while (!_upgradeTabOpened)
            {
                yield return new WaitForSeconds(0.5f);
                
                
                SingletonBehaviour<TutorialController>.Instance.ShowFingerClickAnim(upgradesWindow.UpgradesButton.transform, 1f, false);
                
                yield return new WaitForSeconds(1.5f);
            }
        }

        private void OnUpgradeWindowOpen()
        {
            upgradesWindow.OnUpgradesPanelShown -= OnUpgradeWindowOpen;
            
            _upgradeTabOpened = true;

            // The gold is added before SetItems refreshes the panel, so the item display reflects
            // the new balance.
            SingletonBehaviour<ShopManager>.Instance.Gold += 10000;
            upgradesWindow.UpgradeShopWindowPanel.SetItems();
            // The window's shop button is disabled until the purchase so the player stays on the
            // upgrades panel.
            upgradesWindow.ShopButton.interactable = false;
            SingletonBehaviour<TutorialController>.Instance.StopFingerAnim();

            SwiftRoutine.Start(PointFingerAtUpgrade());
            
            // The handler goes on the first item of the panel, which is the same item
            // PointFingerAtUpgrade points at.
            upgradesWindow.UpgradeShopWindowPanel.Items[0].OnItemBought += OnUpgradeBought;
        }

        private IEnumerator PointFingerAtUpgrade()
        {
            while (!_upgradeBought)
            {
                yield return new WaitForSeconds(0.5f);
                
                
                SingletonBehaviour<TutorialController>.Instance.ShowFingerClickAnim(upgradesWindow.UpgradeShopWindowPanel.Items[0].UpgradeButton.transform, 1f, false);
                
                yield return new WaitForSeconds(1.5f);
            }
        }

        /// <summary>
        /// Undoes each lock from this step before completing: the shop button, the finger hint, the
        /// item handler and the exit block.
        /// </summary>
        private void OnUpgradeBought()
        {
            _upgradeBought = true;
            upgradesWindow.ShopButton.interactable = true;
            SingletonBehaviour<TutorialController>.Instance.StopFingerAnim();
            upgradesWindow.UpgradeShopWindowPanel.Items[0].OnItemBought -= OnUpgradeBought;
            upgradesWindow.BlockExit = false;
            CompleteStep();
        }

        private void CompleteStep()
        {
            upgradesWindow.OnUpgradesPanelHidden -= CompleteStep;
            completed = true;
            SingletonBehaviour<WaveController>.Instance.CanSpawnWave = true;
            // Waves and suggested buying were switched off in OnStepStart. They are switched back
            // on here for the steps that follow.
            MergeController.Instance.CanBuySuggested = true;
        }

        public override bool IsStepDone()
        {
            return completed;
        }

        public override void OnStepFinish()
        {
            Session.OnStepComplete();
        }
    }
}
