// Stand-in for UnityEngine.Purchasing (Unity IAP, billing): the store holds the products the code registers and every purchase answers unpaid (a failure).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable, Subscription }
	public enum PurchaseProcessingResult { Complete, Pending }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
	public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

	public interface IPurchasingModule { }

	public class StandardPurchasingModule : IPurchasingModule
	{
		static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
		StandardPurchasingModule() { }
		public static StandardPurchasingModule Instance() => instance;
	}

	public class ConfigurationBuilder
	{
		internal readonly List<(string id, ProductType type)> products = new List<(string, ProductType)>();
		ConfigurationBuilder() { }
		/// <summary>
		/// The modules passed are ignored and each call returns a new, empty builder; Unity IAP
		/// sets up its store from the modules given.
		/// </summary>
		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();
		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			products.RemoveAll(p => p.id == id);
			products.Add((id, type));
			return this;
		}
	}

	public class ProductDefinition
	{
		public string id { get; }
		public ProductType type { get; }
		internal ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
	}

	public class ProductMetadata
	{
		public decimal localizedPrice { get; }
		public string isoCurrencyCode { get; }
		public string localizedPriceString { get; }
		internal ProductMetadata(decimal price)
		{
			localizedPrice = price;
			// The currency code is always US dollars here; the real metadata carries the currency
			// code of the user's store.
			isoCurrencyCode = "USD";
			localizedPriceString = price.ToString("C", CultureInfo.GetCultureInfo("en-US"));
		}
	}

	public class Product
	{
		public ProductDefinition definition { get; }
		public ProductMetadata metadata { get; }
		/// <summary>
		/// Always true in this stub; in Unity IAP a product the store does not offer reports false.
		/// </summary>
		public bool availableToPurchase => true;
		public string receipt { get; }
		internal Product(ProductDefinition definition, ProductMetadata metadata) { this.definition = definition; this.metadata = metadata; }
	}

	public class ProductCollection
	{
		public Product[] all { get; }
		internal ProductCollection(Product[] all) { this.all = all; }
		public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
	}

	public class PurchaseEventArgs
	{
		/// <summary>
		/// Never set in this stub, so it is always null; Unity IAP fills it with the product that
		/// was bought.
		/// </summary>
		public Product purchasedProduct { get; }
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IStoreExtension { }
	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public static class UnityPurchasing
	{
		// Prices of the store's products (in US dollars) by product id; a product without one costs nothing.
		public static readonly Dictionary<string, decimal> prices = new Dictionary<string, decimal>();

		// The store answers on a later frame, as the real one does.
		static readonly Queue<Action> answers = new Queue<Action>();
		static UnityPurchasing() { Engine.BeforeFrame += Answer; }
		internal static void Later(Action answer) { lock (answers) answers.Enqueue(answer); }
		static void Answer()
		{
			while (true)
			{
				Action a;
				lock (answers) { if (answers.Count == 0) return; a = answers.Dequeue(); }
				try { a(); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			Product[] products = builder.products
				.Select(p => new Product(new ProductDefinition(p.id, p.type), new ProductMetadata(prices.TryGetValue(p.id, out decimal price) ? price : 0m)))
				.ToArray();
			Store store = new Store(listener, new ProductCollection(products));
			Later(() => listener.OnInitialized(store, store));
		}

		class Store : IStoreController, IExtensionProvider, IAppleExtensions
		{
			readonly IStoreListener listener;
			public ProductCollection products { get; }
			public Store(IStoreListener listener, ProductCollection products) { this.listener = listener; this.products = products; }

			public void InitiatePurchase(Product product)
			{
				if (product == null || !products.all.Contains(product))
				{
					Debug.Log("Store: product unavailable");
					Later(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable));
				}
				else
				{
					Debug.Log("Store: purchase of " + product.definition.id + " not paid");
					Later(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
				}
			}

			public T GetExtension<T>() where T : IStoreExtension => this is T t ? t : default(T);

			// Nothing was ever bought in this store, so there is nothing to restore.
			public void RestoreTransactions(Action<bool> callback) { Later(() => callback(true)); }
		}
	}
}

namespace UnityEngine.Purchasing.Security
{
	public class IAPSecurityException : Exception
	{
		public IAPSecurityException() { }
		public IAPSecurityException(string message) : base(message) { }
	}

	public interface IPurchaseReceipt
	{
		string transactionID { get; }
	}

	public class GooglePlayReceipt : IPurchaseReceipt
	{
		public string transactionID { get; }
		public string purchaseToken { get; }
	}

	// The project's store keys: none is held here.
	public static class GooglePlayTangle { public static byte[] Data() => new byte[0]; }
	public static class AppleTangle { public static byte[] Data() => new byte[0]; }

	// Receipt validation always refuses: there is no key to check a receipt against.
	public class CrossPlatformValidator
	{
		public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId) { }
		public IPurchaseReceipt[] Validate(string unityIAPReceipt)
		{
			throw new IAPSecurityException("Receipt validation refused: no store key");
		}
	}
}
