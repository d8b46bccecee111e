/*
 * Gives the shop's offered aircraft (the dearest one sold for gold) for a rewarded ad, once the
 * ad cooldown since the last one has passed and an ad is loaded. Only a watched ad buys it, and
 * it restarts the cooldown. Scene0 puts it before the gold method, so that the offered row uses it.
 */
using System;
using GalaxyMerge.Configs;
using GalaxyMerge.Controllers;
using GalaxyMerge.Profile;
using Swift.Ads;

namespace GalaxyMerge.Managers
{
    public class AircraftAdPurchaseMethod : PurchaseMethod<AircraftConfig>
    {
        public override bool CanBuy(AircraftConfig config)
        {
            return IsActive(config) && AircraftController.Instance.HasFreeSlots();
        }

        public override void Charge(AircraftConfig config, Action<bool> callback)
        {
            if (!CanBuy(config))
            {
                callback(false);
                return;
            }

            Ad.Show(AdType.Rewarded, AdPlaces.Home, finished =>
            {
                if (finished)
                    ShopData.Data.LastAircraftForAdWatchTime = DateTime.Now.ToString();
                callback(finished);
            });
        }

        public override bool IsActive(AircraftConfig config)
        {
            return ShopManager.Instance.IsVideoAdReady() && config == ShopManager.Instance.GetHighestCostAircraftForGold();
        }

        public override void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }
    }
}
