/*
 * Describes a consumable gem pack for the purchaser. When a purchase completes, it reports the
 * Product to analytics and then adds the configured gem count to the shop balance.
 */
using GalaxyMerge.Managers;
using GalaxyMerge.Utils;
using Swift.Purchaser;
using System.Numerics;
using UnityEngine;
using UnityEngine.Purchasing;

public class InappGems : IProduct
{
    [SerializeField]
    private float _gemsToAdd;

    public string productId;
    public string defaultPrice;

    public string ProductId => productId;

    public ProductType ProductType => ProductType.Consumable;

    public string DefaultPrice => defaultPrice;

    public void OnPurchaseCompleted(Product product, bool silent)
    {
        SingletonBehaviour<AnalyticsManager>.Instance.SendEventInappPurchase(product, "Gems");
        // The float amount becomes a BigInteger and its fraction is dropped, so 150.7 adds 150.
        SingletonBehaviour<ShopManager>.Instance.Gems += new BigInteger(_gemsToAdd);
    }

    public InappGems(string id, string price, float gems)
    {
        _gemsToAdd = gems;
        productId = id;
        defaultPrice = price;
    }
}
