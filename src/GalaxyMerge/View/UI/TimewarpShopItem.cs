/*
 * A shop entry that sells a time warp: buying it grants the gold the game would earn over the
 * configured number of hours.
 */
using System;
using System.Numerics;
using GalaxyMerge.Configs;
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using GalaxyMerge.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GalaxyMerge.View.UI
{
    public class TimewarpShopItem : ShopItem<TimewarpConfig>
    {
        [SerializeField]
        private Image _icon;

        [SerializeField]
        private TMP_Text _titleText;

        [SerializeField]
        private TMP_Text _valueText;

        [SerializeField]
        private TMP_Text _priceText;

        private BigInteger _calculatedGold;

        public override void SetUp(TimewarpConfig config)
        {
            base.SetUp(config);

            _titleText.text = config.Hours + " hours time warp";

            _icon.sprite = config.Icon;

            // The gold is computed once in SetUp, from GlobalController's earnings up to now plus
            // Hours. Purchasing adds this stored amount, so it can be out of date if the item was
            // set up long before the purchase.
            _calculatedGold = SingletonBehaviour<GlobalController>.Instance.CalculateEarnings(DateTime.Now + TimeSpan.FromHours(config.Hours));

            _valueText.text = _calculatedGold.ToPrettyString();

            _priceText.text = config.Price.ToString();
        }

        protected override void OnItemPurchaseSuccess(PurchaseMethod<TimewarpConfig> purchaseMethod)
        {
            ShopManager.Instance.Gold += _calculatedGold;
            Debug.Log("Timewarp was bought");
        }
    }
}
