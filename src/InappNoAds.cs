/*
 * Describes a non-consumable ad-removal purchase. When it completes, it reports to analytics, sets
 * the ads-disabled flag in the ads profile node and persists it.
 */
using GalaxyMerge.Controllers;
using GalaxyMerge.Profile;
using GalaxyMerge.Utils;
using Swift.Purchaser;
using UnityEngine.Purchasing;
using MngProfile = GalaxyMerge.Profile.ProfileNode<GalaxyMerge.Profile.AdsData.AdsDataContainer, GalaxyMerge.Profile.AdsData>;

public class InappNoAds : IProduct
{
    public readonly string productId;
    public readonly string defaultPrice;

    public string ProductId => productId;

    public ProductType ProductType => ProductType.NonConsumable;

    public string DefaultPrice => defaultPrice;

    public void OnPurchaseCompleted(Product product, bool silent)
    {
        SingletonBehaviour<AnalyticsManager>.Instance.SendEventInappPurchase(product, "RemoveAds");
        // The flag is saved on its own node first, and then the whole profile is saved through the
        // global controller.
        MngProfile.Data.adsDisabled = true;
        MngProfile.Save();
        SingletonBehaviour<GlobalController>.Instance.SaveProfile();
    }

    public InappNoAds(string id, string price)
    {
        productId = id;
        defaultPrice = price;
    }
}
