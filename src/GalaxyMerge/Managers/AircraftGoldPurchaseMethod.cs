/*
 * Buys an aircraft in the shop for gold. The button shows on the levels ShopManager sells for gold
 * (the other unlocked ones are sold for gems), at the level's current gold price; it buys while the
 * hangar has a free slot and the player has the price. Otherwise nothing is charged.
 */
using System;
using GalaxyMerge.Configs;
using GalaxyMerge.Controllers;
using GalaxyMerge.Profile;
using GalaxyMerge.Utils;

namespace GalaxyMerge.Managers
{
    public class AircraftGoldPurchaseMethod : PurchaseMethod<AircraftConfig>
    {
        public override bool CanBuy(AircraftConfig config)
        {
            return ShopManager.Instance.IsAvailableForPurchaseForGold(config) && AircraftController.Instance.HasFreeSlots()
                   && ShopManager.Instance.Gold >= AircraftData.GetCurrentGoldPrice(config);
        }

        public override void Charge(AircraftConfig config, Action<bool> callback)
        {
            if (!CanBuy(config))
            {
                callback(false);
                return;
            }

            ShopManager.Instance.Gold -= AircraftData.GetCurrentGoldPrice(config);
            callback(true);
        }

        public override bool IsActive(AircraftConfig config)
        {
            return ShopManager.Instance.IsAvailableForPurchaseForGold(config);
        }

        public override void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }

        public override void SetUp(AircraftConfig config)
        {
            base.SetUp(config);
            PriceText.text = AircraftData.GetCurrentGoldPrice(config).ToPrettyString();
        }
    }
}
