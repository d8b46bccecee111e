/*
 * Wraps Unity IAP for the game's in-app products. Init turns each in-app config row into a gems or
 * no-ads product, registers it in the static product list and starts store initialization. The
 * store later calls OnInitialized, after which prices, purchases and restore checks work.
 * ProcessPurchase, called by the store, validates the receipt locally, lets the matching product
 * apply its reward and raises OnPurchaseSuccess. The product list, store handles and pending flag
 * are static, so every instance shares them.
 */
using System;
using System.Collections.Generic;
using GalaxyMerge.Configs;
using GalaxyMerge.Managers;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

namespace Swift.Purchaser
{
    public class SwiftPurchaser : MonoBehaviour, IStoreListener
    {
        private static SwiftPurchaser _instance;

        /// <summary>
        /// Lazily finds an existing component, or creates one on a new GameObject, and keeps it
        /// across scene loads.
        /// </summary>
        public static SwiftPurchaser Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<SwiftPurchaser>();

                    if (_instance == null)
                        _instance = new GameObject("SwiftPurchaser").AddComponent<SwiftPurchaser>();

                    DontDestroyOnLoad(_instance.gameObject);
                }

                return _instance;
            }
        }

        /// <summary>
        /// Must be filled before InitializePurchasing, since only products listed here are
        /// registered with the store.
        /// </summary>
        private static readonly List<IProduct> Products = new List<IProduct>();

        public static void Add(IProduct product)
        {
            Products.Add(product);
        }

        private static IStoreController _storeController;
        private static IExtensionProvider _storeExtensionProvider;

        public static event Action<IProduct> OnPurchaseSuccess;

        private static bool _pendingPurchase;

        public void Init()
        {
            IProduct prod;
            foreach (InappConfig inapp in SwiftGoogleSheetParser.SheetDictionarySingleton<InappConfig, InappConfigManager>.Instance.Items)
            {
                if (inapp.InappType == InappType.Gems)
                {
                    // Rows of type Gems become gem packs carrying their value; every other type
                    // becomes a no-ads product.
                    prod = new InappGems(inapp.Id, inapp.Price, inapp.Value);
                }
                else
                {
                    prod = new InappNoAds(inapp.Id, inapp.Price);
                }

                // The product is stored back on the config row as well as in Products.
                inapp.Product = prod;

                Add(inapp.Product);
            }

            if (_storeController == null)
                InitializePurchasing();
        }

        public void InitializePurchasing()
        {
            // Initialization runs once; later calls return while both store handles are set.
            if (IsInitialized())
                return;

            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            foreach (var product in Products)
                builder.AddProduct(product.ProductId, product.ProductType);

            // This is asynchronous: the result arrives in OnInitialized or OnInitializeFailed.
            UnityPurchasing.Initialize(this, builder);
        }

        public string GetPriceString(IProduct product)
        {
            // Before initialization, or when the store does not know the id, the config price is
            // shown instead of the localized one.
            if (_storeController == null)
                return product.DefaultPrice;

            var data = _storeController?.products.WithID(product.ProductId);

            if (data == null)
                return product.DefaultPrice;

            return data.metadata.localizedPriceString;
        }

        private bool IsInitialized()
        {
            // Both handles are set together in OnInitialized, so this is true only after the store
            // has initialized successfully.
            return (_storeController != null && _storeExtensionProvider != null);
        }


        public void BuyProduct(IProduct product)
        {
            if (IsInitialized())
            {
                // A purchase starts only for a product the store knows and reports as available.
                // The outcome comes back through ProcessPurchase or OnPurchaseFailed.
                Product prod = _storeController.products.WithID(product.ProductId);

                if (prod != null && prod.availableToPurchase)

                    _storeController.InitiatePurchase(prod);
                else
                    Debug.Log("BuyProduct: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
            else
                Debug.Log("BuyProduct FAIL. Not initialized.");
        }

        public void RestorePurchases()
        {
            if (!IsInitialized()) {
                Debug.Log ("RestorePurchases FAIL. Not initialized.");
                return;
            }

            if (Application.platform == RuntimePlatform.IPhonePlayer ||
                Application.platform == RuntimePlatform.OSXPlayer) {
            } else{
                Debug.Log ("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
            }
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            Debug.Log("IAP initialized");

            _storeController = controller;
            _storeExtensionProvider = extensions;
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.Log("IAP initialization failed:" + error);
        }


        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            bool validPurchase = true;

            foreach (IProduct iap in Products)
            {
                // Ids are compared ordinally, and only the first matching product is handled.
                if (String.Equals(args.purchasedProduct.definition.id, iap.ProductId,
                    StringComparison.Ordinal))
                {
                    // The validator checks the receipt against the GooglePlayTangle and
                    // AppleTangle data and the app identifier. Validate throws
                    // IAPSecurityException for a receipt that fails.
                    var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(),
                        Application.identifier);

                    try
                    {
                        IPurchaseReceipt[] result = validator.Validate(args.purchasedProduct.receipt);

                        Debug.Log("Receipt is valid. Contents:");
                        foreach (IPurchaseReceipt productReceipt in result)
                        {
                            Debug.Log(productReceipt.productID);
                            Debug.Log(productReceipt.purchaseDate);
                            Debug.Log(productReceipt.transactionID);
                        }
                    }
                    catch (IAPSecurityException)
                    {
                        Debug.Log("Invalid receipt, not unlocking content");
                        validPurchase = false;
                    }

                    if (validPurchase)
                    {
                        // The second argument is true unless _pendingPurchase was set.
                        iap.OnPurchaseCompleted(args.purchasedProduct, !_pendingPurchase);
                        OnPurchaseSuccess?.Invoke(iap);
                    }
                    else
                    {
                        OnPurchaseFailed(args.purchasedProduct, PurchaseFailureReason.SignatureInvalid);
                    }

                    break;
                }
            }

            _pendingPurchase = false;

            // An invalid receipt returns Pending, so the store keeps the transaction unfinished. A
            // valid one, or an id matching no product, returns Complete.
            return !validPurchase
                ? PurchaseProcessingResult.Pending
                : PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            // Clears the flag, so the next ProcessPurchase passes true to OnPurchaseCompleted.
            _pendingPurchase = false;

            Debug.Log($"OnPurchaseFailed: FAIL. Product: '{product.definition.storeSpecificId}', " +
                      $"PurchaseFailureReason: {failureReason}");
        }
    }
}
