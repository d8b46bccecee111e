/*
 * Buys an in-app item through the store (SwiftPurchaser). The product itself hands out what was
 * bought when the store reports it paid; this answers success only then. A declined purchase
 * answers nothing, so the next click replaces the waiting handler.
 */
using System;
using GalaxyMerge.Configs;
using Swift.Purchaser;

namespace GalaxyMerge.Managers
{
    public class InappStorePurchaseMethod : PurchaseMethod<InappConfig>
    {
        private Action<IProduct> _onPurchase;

        public override bool CanBuy(InappConfig config)
        {
            return true;
        }

        public override void Charge(InappConfig config, Action<bool> callback)
        {
            SwiftPurchaser.OnPurchaseSuccess -= _onPurchase;
            _onPurchase = product =>
            {
                if (product != config.Product)
                    return;
                SwiftPurchaser.OnPurchaseSuccess -= _onPurchase;
                callback(true);
            };
            SwiftPurchaser.OnPurchaseSuccess += _onPurchase;
            SwiftPurchaser.Instance.BuyProduct(config.Product);
        }

        public override bool IsActive(InappConfig config)
        {
            return true;
        }

        public override void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }
    }
}
