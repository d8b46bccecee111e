// Stand-in for Unity IAP (UnityEngine.Purchasing): a local store that knows the products it was
// given and answers every purchase unpaid (payment declined) unless a test sets StandInStore.Paid.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
	/// <summary>
	/// Runs a local in-process store for the game's IAP code. UnityPurchasing.Initialize hands the
	/// listener a controller over the configured products. InitiatePurchase declines each purchase
	/// unless StandInStore.Paid is set. A paid purchase gets a JSON receipt that is recorded in
	/// IssuedReceipts, and CrossPlatformValidator accepts only receipts found there.
	/// </summary>
	public enum ProductType { Consumable, NonConsumable }

	public enum PurchaseFailureReason { SignatureInvalid, PaymentDeclined }

	public enum PurchaseProcessingResult { Complete, Pending }

	public enum InitializationFailureReason { }

	public interface IPurchasingModule { }

	public interface IExtensionProvider { }

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEvent);
	}

	/// <summary>The stand-in store's switch: false (the default) declines every payment; only tests set it.</summary>
	public static class StandInStore
	{
		public static bool Paid;

		internal const string Marker = "StandInStore";
		internal static readonly Dictionary<string, (string productId, string transactionId, DateTime date)> IssuedReceipts =
			new Dictionary<string, (string, string, DateTime)>();
		private static int _lastTransaction;

		internal static string IssueReceipt(Product product, out string transactionId)
		{
			transactionId = $"{Marker}.{++_lastTransaction}";
			var receipt = JsonConvert.SerializeObject(new { Store = Marker, TransactionID = transactionId, ProductId = product.definition.id });
			IssuedReceipts[receipt] = (product.definition.id, transactionId, DateTime.UtcNow);
			return receipt;
		}
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			Products.Add(new ProductDefinition(id, type));
			return this;
		}
	}

	public class ProductDefinition
	{
		public string id { get; }
		public string storeSpecificId { get; }
		internal ProductType type { get; }

		internal ProductDefinition(string id, ProductType type)
		{
			this.id = id;
			storeSpecificId = id;
			this.type = type;
		}
	}

	public class ProductMetadata
	{
		// The stand-in store has no price list: every product costs the same plain price.
		public string localizedPriceString => "0.99 USD";
		public decimal localizedPrice => 0.99m;
		public string isoCurrencyCode => "USD";
	}

	public class Product
	{
		public ProductDefinition definition { get; }
		public ProductMetadata metadata { get; } = new ProductMetadata();
		public bool availableToPurchase => true;
		public string receipt { get; internal set; }
		public string transactionID { get; internal set; }

		internal Product(ProductDefinition definition)
		{
			this.definition = definition;
		}
	}

	public class ProductCollection
	{
		private readonly List<Product> _products = new List<Product>();

		internal ProductCollection(IEnumerable<ProductDefinition> definitions)
		{
			foreach (var definition in definitions) _products.Add(new Product(definition));
		}

		public Product WithID(string id) => _products.Find(p => p.definition.id == id);
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; }

		internal PurchaseEventArgs(Product product)
		{
			purchasedProduct = product;
		}
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			Debug.Log($"[IAP] store initialized with {builder.Products.Count} products");
			// OnInitialized is called synchronously inside Initialize, whereas Unity reports
			// initialization later and asynchronously.
			listener.OnInitialized(new StoreController(listener, new ProductCollection(builder.Products)), new ExtensionProvider());
		}

		private class ExtensionProvider : IExtensionProvider { }

		private class StoreController : IStoreController
		{
			private readonly IStoreListener _listener;

			public ProductCollection products { get; }

			public StoreController(IStoreListener listener, ProductCollection products)
			{
				_listener = listener;
				this.products = products;
			}

			public void InitiatePurchase(Product product)
			{
				if (!StandInStore.Paid)
				{
					Debug.Log($"[IAP] purchase of {product.definition.id}: payment declined");
					_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
					return;
				}

				product.receipt = StandInStore.IssueReceipt(product, out var transactionId);
				product.transactionID = transactionId;
				Debug.Log($"[IAP] purchase of {product.definition.id}: paid, transaction {transactionId}");
				var result = _listener.ProcessPurchase(new PurchaseEventArgs(product));
				// A Pending result is only logged here, whereas Unity keeps such a purchase open
				// until it is confirmed and delivers it again on the next initialization.
				Debug.Log($"[IAP] purchase of {product.definition.id}: {result}");
			}
		}
	}
}

namespace UnityEngine.Purchasing.Security
{
	public interface IPurchaseReceipt
	{
		string productID { get; }
		DateTime purchaseDate { get; }
		string transactionID { get; }
	}

	public class IAPSecurityException : Exception
	{
		public IAPSecurityException(string message) : base(message) { }
	}

	// Normally generated by the IAP obfuscator from the store keys; the stand-in store has no key.
	public static class GooglePlayTangle
	{
		public static byte[] Data() => new byte[0];
	}

	public static class AppleTangle
	{
		public static byte[] Data() => new byte[0];
	}

	public class CrossPlatformValidator
	{
		/// <summary>
		/// All three arguments are ignored in this stub, unlike Unity's validator, which checks
		/// receipt signatures against the given keys.
		/// </summary>
		public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
		{
		}

		/// <summary>Accepts only receipts the stand-in store issued for a paid purchase.</summary>
		public IPurchaseReceipt[] Validate(string unityIAPReceipt)
		{
			if (unityIAPReceipt == null || !StandInStore.IssuedReceipts.TryGetValue(unityIAPReceipt, out var issued))
				throw new IAPSecurityException("receipt not issued by this store");
			return new IPurchaseReceipt[] { new Receipt(issued.productId, issued.date, issued.transactionId) };
		}

		private class Receipt : IPurchaseReceipt
		{
			public string productID { get; }
			public DateTime purchaseDate { get; }
			public string transactionID { get; }

			public Receipt(string productId, DateTime date, string transactionId)
			{
				productID = productId;
				purchaseDate = date;
				transactionID = transactionId;
			}
		}
	}
}
