/*
 * Shop list of UpgradeConfig entries from the sheet-backed UpgradeConfigManager singleton. After
 * every item setup it refreshes the credits, gems and slot readouts of UpgradesWindow, so balances
 * shown there track each rebuild of the list.
 */
using System.Collections.Generic;
using SwiftGoogleSheetParser;
using GalaxyMerge.Configs;
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using GalaxyMerge.Profile;
using UnityEngine;
using UnityEngine.UI;

namespace GalaxyMerge.View.UI
{
    public class UpgradeShopWindowPanel : ShopWindowPanel<UpgradeConfig, UpgradeShopItem>
    {
        private UpgradesWindow _upgradesWindow;

        public override void Init()
        {
            base.Init();
            _upgradesWindow = Window.Get<UpgradesWindow>();
        }

        protected override List<UpgradeConfig> GetConfigs()
        {
            return SheetDictionarySingleton<UpgradeConfig, UpgradeConfigManager>.Instance.Items;
        }

        protected override void OnSetUpDone()
        {
            base.OnSetUpDone();
            
            // Looks the window up again if Init found none, so that the resource refresh below has
            // a target.
            if (_upgradesWindow == null)
            {
                _upgradesWindow = Window.Get<UpgradesWindow>();
            }

            _upgradesWindow.UpdateResourcesText();
        }
    }
}
