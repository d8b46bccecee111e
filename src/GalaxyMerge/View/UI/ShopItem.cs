/*
 * Base class for shop entries bought through PurchaseMethod components under the same object. Init
 * collects those methods, and must run before SetUp or any buy check. SetUp stores the item, shows
 * only the methods active for it and refreshes their prices. OnBuyClick charges through the first
 * active method. On success it calls the subclass hook and raises OnItemBought, and in every case
 * it refreshes the upgrades window.
 */
using System;
using GalaxyMerge.Managers;
using UnityEngine;

namespace GalaxyMerge.View.UI
{
    public abstract class ShopItem<T> : MonoBehaviour
    {
        public RectTransform Rect { get; private set; }
        public bool HasActiveMethods { get; private set; }
        public T Item { get; private set; }

        private PurchaseMethod<T>[] _purchaseMethods;

        public event Action OnItemBought;

        public virtual void Init()
        {
            Rect = GetComponent<RectTransform>();
            // Passing true also collects methods on inactive objects, so hidden methods can be
            // re-enabled later by SetUp.
            _purchaseMethods = GetComponentsInChildren<PurchaseMethod<T>>(true);
        }

        public bool CanBuy()
        {
            foreach (PurchaseMethod<T> button in _purchaseMethods)
            {
                if (button.CanBuy(Item))
                {
                    return true;
                }
            }

            return false;
        }

        public bool CanBuyForFree()
        {
            foreach (PurchaseMethod<T> button in _purchaseMethods)
            {
                // A free purchase needs a method that is both affordable and free.
                if (button.CanBuy(Item) && button.IsFree)
                {
                    return true;
                }
            }

            return false;
        }

        public virtual void SetUp(T item)
        {
            Item = item;

            HasActiveMethods = false;
            foreach (var button in _purchaseMethods)
            {
                var active = button.IsActive(item);
                button.SetActive(active);
                if (active)
                {
                    button.SetUp(item);
                    HasActiveMethods = true;
                }
            }

            // UpdatePrice sets up and checks for free every method, including those just made
            // inactive.
            UpdatePrice();
        }

        public void SetFree()
        {
            foreach (var button in _purchaseMethods)
            {
                if (button.IsActive(Item))
                {
                    button.SetFree();
                }
            }
        }

        private void UpdatePrice()
        {
            foreach (var button in _purchaseMethods)
            {
                button.SetUp(Item);
                if (button.IsFree)
                {
                    button.SetFree();
                }
            }
        }

        public void OnBuyClick()
        {
            foreach (PurchaseMethod<T> purchaseMethod in _purchaseMethods)
            {
                if (purchaseMethod.IsActive(Item))
                {
                    // Only the first active method charges; the break skips the rest.
                    purchaseMethod.Charge(Item, success =>
                                                {
                                                    if (success)
                                                    {
                                                        OnItemPurchaseSuccess(purchaseMethod);
                                                        OnItemBought?.Invoke();
                                                    }

                                                    // The window refreshes after both a failed and a
                                                    // successful charge.
                                                    Window.Get<UpgradesWindow>().UpdateShopItems();
                                                });
                    break;
                }
            }
        }

        protected abstract void OnItemPurchaseSuccess(PurchaseMethod<T> purchaseMethod);
    }
}
