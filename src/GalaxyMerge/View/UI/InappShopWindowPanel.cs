/*
 * Shop panel listing the in-app purchase items. GetConfigs hands the base ShopWindow the config
 * list from the in-app config manager. On show, the panel scrolls to the top, turns off dragging
 * in the merger, and hides the no-ads item once ads have been disabled.
 */
using GalaxyMerge.Configs;
using GalaxyMerge.Managers;
using GalaxyMerge.Profile;
using GalaxyMerge.Utils;
using ZalraTia;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GalaxyMerge.View.UI
{
    public class InappShopWindowPanel : ShopWindow<InappConfig, InappShopItem>
    {
        [SerializeField] private RectTransform _supportContainer;
        [SerializeField] private RectTransform _commonContainer;

        protected override Type GetWindowType()
        {
            return typeof(InappShopWindowPanel);
        }

        protected override List<InappConfig> GetConfigs()
        {
            return InappConfigManager.Instance.Items;
        }

        protected override void OnShow()
        {
            base.OnShow();

            // A normalized position of 1 is the top of a vertical scroll view.
            GetComponentInChildren<ScrollRect>().verticalNormalizedPosition = 1;
            MergeController.Instance.CanDrag = false;

            if (AdsData.Data.adsDisabled)
            {
                Items.Find(i => i.Item.InappType == InappType.NoAds).gameObject.SetActive(false);
            }
        }
    }
}
