/*
 * Shop list of TimewarpConfig entries read from the sheet-backed TimewarpConfigManager singleton.
 * Each time the list is shown it scrolls to the top, since verticalNormalizedPosition 1 is the top
 * of a ScrollRect.
 */
using System;
using System.Collections.Generic;
using SwiftGoogleSheetParser;
using GalaxyMerge.Configs;
using GalaxyMerge.Managers;
using UnityEngine.UI;

namespace GalaxyMerge.View.UI
{
    public class TimewarpShopWindowPanel : ShopWindow<TimewarpConfig, TimewarpShopItem>
    {
        protected override System.Type GetWindowType()
        {
            return typeof(TimewarpShopWindowPanel);
        }

        protected override List<TimewarpConfig> GetConfigs()
        {
            return SheetDictionarySingleton<TimewarpConfig, TimewarpConfigManager>.Instance.Items;
        }

        protected override void OnShow()
        {
            base.OnShow();
            GetComponentInChildren<ScrollRect>().verticalNormalizedPosition = 1;
        }
    }
}
