/*
 * Buys an aircraft in the shop for gems: the button shows on the unlocked levels that ShopManager
 * doesn't sell for gold, at the level's GemPrice. It buys while the hangar has a free slot and the
 * player has the gems; otherwise nothing is charged.
 */
using System;
using GalaxyMerge.Configs;
using GalaxyMerge.Controllers;
using GalaxyMerge.Utils;

namespace GalaxyMerge.Managers
{
    public class AircraftGemsPurchaseMethod : PurchaseMethod<AircraftConfig>
    {
        public override bool CanBuy(AircraftConfig config)
        {
            return IsActive(config) && AircraftController.Instance.HasFreeSlots()
                   && ShopManager.Instance.Gems >= config.GemPrice.GetValue();
        }

        public override void Charge(AircraftConfig config, Action<bool> callback)
        {
            if (!CanBuy(config))
            {
                callback(false);
                return;
            }

            ShopManager.Instance.Gems -= config.GemPrice.GetValue();
            callback(true);
        }

        public override bool IsActive(AircraftConfig config)
        {
            return ShopManager.Instance.IsUnlocked(config) && !ShopManager.Instance.IsAvailableForPurchaseForGold(config);
        }

        public override void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }

        public override void SetUp(AircraftConfig config)
        {
            base.SetUp(config);
            PriceText.text = config.GemPrice.GetValue().ToPrettyString();
        }
    }
}
