// Stand-in for Unity IAP (UnityEngine.Purchasing): billing stand-in, answers unpaid; only a test's PayNextPurchase makes the store pay.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing {
	public enum ProductType { Consumable, NonConsumable, Subscription }
	public enum PurchaseProcessingResult { Complete, Pending }
	public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

	public class ProductDefinition {
		public string id, storeSpecificId;
		public ProductType type;

		public ProductDefinition(string id, string storeSpecificId, ProductType type) {
			this.id = id;
			this.storeSpecificId = storeSpecificId;
			this.type = type;
		}

		public ProductDefinition(string id, ProductType type) : this(id, id, type) {
		}
	}

	public class Product {
		public ProductDefinition definition;
		public string receipt, transactionID;
		public bool availableToPurchase;
		public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
	}

	public class ProductCollection {
		public Product[] all;

		public Product WithID(string id) {
			return Array.Find(all, p => p.definition.id == id);
		}
	}

	public class PurchaseEventArgs {
		public Product purchasedProduct { get; private set; }

		internal PurchaseEventArgs(Product product) {
			purchasedProduct = product;
		}
	}

	public interface IStoreController {
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
		void InitiatePurchase(string productId);
		void ConfirmPendingPurchase(Product product);
	}

	public interface IExtensionProvider {
		T GetExtension<T>();
	}

	public interface IStoreListener {
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public interface IPurchasingModule {}

	public class StandardPurchasingModule : IPurchasingModule {
		public static StandardPurchasingModule Instance() {
			return new StandardPurchasingModule();
		}
	}

	public class ConfigurationBuilder {
		internal List<ProductDefinition> products = new List<ProductDefinition>();

		/// <summary>
		/// The modules are ignored here, while in Unity they decide which store the builder sets
		/// up.
		/// </summary>
		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) {
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type) {
			products.Add(new ProductDefinition(id, type));
			return this;
		}
	}

	public static class UnityPurchasing {
		static bool payNext;

		static UnityPurchasing() {
			Host.Resetting += () => payNext = false;
		}

		/// <summary>
		/// The listener hears OnInitialized at once, inside this call, and never hears
		/// OnInitializeFailed, while Unity initializes asynchronously and can report failure.
		/// </summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder) {
			Store store = new Store { listener = listener };
			store.products = new ProductCollection {
				all = builder.products.ConvertAll(d => new Product { definition = d, availableToPurchase = true }).ToArray()
			};
			listener.OnInitialized(store, store);
		}

		public static void ClearTransactionLog() {
		}

		// Test-only: the store pays for the next purchase (its receipt is unsigned, so validation still refuses it).
		public static void PayNextPurchase() {
			payNext = true;
		}

		class Store : IStoreController, IExtensionProvider {
			internal IStoreListener listener;
			public ProductCollection products { get; internal set; }

			public void InitiatePurchase(string productId) {
				Product p = products.WithID(productId);
				if (p == null) {
					Host.Invoke(0, () => listener.OnPurchaseFailed(new Product { definition = new ProductDefinition(productId, ProductType.Consumable) }, PurchaseFailureReason.ProductUnavailable));
					return;
				}
				InitiatePurchase(p);
			}

			// The store answers on a later frame.
			public void InitiatePurchase(Product product) {
				bool paid = payNext;
				payNext = false;
				Host.Invoke(0, () => {
					if (!paid) {
						listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
						return;
					}
					product.transactionID = Guid.NewGuid().ToString();
					product.receipt = "{\"Store\":\"GooglePlay\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"stand-in, unsigned\"}";
					listener.ProcessPurchase(new PurchaseEventArgs(product));
				});
			}

			/// <summary>
			/// Does nothing here, while in Unity it finishes a purchase that ProcessPurchase left
			/// Pending.
			/// </summary>
			public void ConfirmPendingPurchase(Product product) {
			}

			/// <summary>
			/// Always gives null, or the type's default, here, unlike Unity, which hands out store
			/// extensions.
			/// </summary>
			public T GetExtension<T>() {
				return default(T);
			}
		}
	}
}
