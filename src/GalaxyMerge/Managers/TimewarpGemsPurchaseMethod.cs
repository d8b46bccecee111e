/*
 * Buys a time warp for its price in gems; with fewer gems nothing is charged.
 */
using System;
using GalaxyMerge.Configs;

namespace GalaxyMerge.Managers
{
    public class TimewarpGemsPurchaseMethod : PurchaseMethod<TimewarpConfig>
    {
        public override bool CanBuy(TimewarpConfig config)
        {
            return ShopManager.Instance.Gems >= config.Price;
        }

        public override void Charge(TimewarpConfig config, Action<bool> callback)
        {
            if (!CanBuy(config))
            {
                callback(false);
                return;
            }

            ShopManager.Instance.Gems -= config.Price;
            callback(true);
        }

        public override bool IsActive(TimewarpConfig config)
        {
            return true;
        }

        public override void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }
    }
}
