/*
 * Buys the next level of an upgrade for gold at UpgradeData's current price, below the level at
 * which the item hides its upgrade button; with less gold nothing is charged.
 */
using System;
using GalaxyMerge.Configs;
using GalaxyMerge.Profile;
using GalaxyMerge.Utils;

namespace GalaxyMerge.Managers
{
    public class UpgradeGoldPurchaseMethod : PurchaseMethod<UpgradeConfig>
    {
        public override bool CanBuy(UpgradeConfig config)
        {
            return ShopManager.Instance.Gold >= UpgradeData.GetCurrentPrice(config);
        }

        public override void Charge(UpgradeConfig config, Action<bool> callback)
        {
            if (!CanBuy(config))
            {
                callback(false);
                return;
            }

            ShopManager.Instance.Gold -= UpgradeData.GetCurrentPrice(config);
            callback(true);
        }

        public override bool IsActive(UpgradeConfig config)
        {
            return UpgradeData.GetUpgradeData(config).Level < config.MaxLevel - 1;
        }

        public override void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }

        public override void SetUp(UpgradeConfig config)
        {
            base.SetUp(config);
            PriceText.text = UpgradeData.GetCurrentPrice(config).ToPrettyString();
        }
    }
}
