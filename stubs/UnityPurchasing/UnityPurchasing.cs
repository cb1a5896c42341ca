// Stand-in for Unity IAP (UnityEngine.Purchasing and .Security), a billing service: products get their
// prices from the stand-in store's catalog (catalog.json beside it, or the IAP_CATALOG_PATH setting);
// every purchase is answered unpaid (OnPurchaseFailed) unless a test has called
// StandInStore.PayNextPurchase, and then ProcessPurchase gets a receipt the validator accepts.
// Restoring finds no receipts; the Apple extensions report failure.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable }

    public enum InitializationFailureReason { }

    public enum PurchaseFailureReason { PaymentDeclined }

    public enum PurchaseProcessingResult { Complete }

    public class ProductDefinition
    {
        public string id { get; internal set; }
        public string storeSpecificId { get; internal set; }
        public ProductType type { get; internal set; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        public bool availableToPurchase { get; internal set; }
        public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        public Product[] all { get; internal set; }

        public Product WithID(string id)
        {
            return Array.Find(all, p => p.definition.id == id);
        }
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreExtension
    {
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IStoreConfiguration
    {
    }

    public interface IAppleConfiguration : IStoreConfiguration
    {
        string appReceipt { get; }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; internal set; }
    }

    public class StandardPurchasingModule
    {
        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition { id = id, storeSpecificId = id, type = type });
            return this;
        }

        public T Configure<T>() where T : IStoreConfiguration
        {
            // Any requested configuration type gets a StandInStore, so only IAppleConfiguration
            // casts; its appReceipt is always empty, where Unity returns the device's App Store
            // receipt.
            return (T)(object)new StandInStore();
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>
        /// OnInitialized is called before Initialize returns and OnInitializeFailed is never
        /// called; Unity IAP initializes asynchronously and reports failure when no product can be
        /// fetched.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new StandInStore { listener = listener };
            Dictionary<string, string> catalog = StandInStore.Catalog();
            var list = new List<Product>();
            foreach (ProductDefinition d in builder.products)
            {
                catalog.TryGetValue(d.id, out string price);
                list.Add(new Product { definition = d, metadata = new ProductMetadata { localizedPriceString = price ?? string.Empty }, availableToPurchase = price != null });
            }
            store.products = new ProductCollection { all = list.ToArray() };
            listener.OnInitialized(store, store);
        }
    }

    /// <summary>The stand-in store: its catalog, its answers, and the record of what was asked.</summary>
    public class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions, IAppleConfiguration
    {
        static bool payNext;
        internal static readonly HashSet<string> issuedTransactions = new HashSet<string>();

        /// <summary>Every product id a purchase was asked for.</summary>
        public static readonly List<string> PurchasesAsked = new List<string>();

        internal IStoreListener listener;
        public ProductCollection products { get; internal set; }

        static StandInStore()
        {
            PlayerLoop.Resetting += () => { payNext = false; PurchasesAsked.Clear(); };
        }

        /// <summary>For tests only: the next purchase is paid.</summary>
        public static void PayNextPurchase()
        {
            payNext = true;
        }

        internal static Dictionary<string, string> Catalog()
        {
            string path = Environment.GetEnvironmentVariable("IAP_CATALOG_PATH");
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(AppContext.BaseDirectory, "catalog.json");
            return File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                : new Dictionary<string, string>();
        }

        public void InitiatePurchase(Product product)
        {
            PurchasesAsked.Add(product.definition.id);
            bool paid = payNext;
            payNext = false;
            PlayerLoop.NextFrame(() =>
            {
                if (!paid)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                string transaction = Guid.NewGuid().ToString("N");
                issuedTransactions.Add(transaction);
                product.receipt = JsonSerializer.Serialize(new Dictionary<string, string>
                {
                    { "Store", "StandInStore" }, { "TransactionID", transaction }, { "ProductID", product.definition.id },
                });
                listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
                if (product.definition.type == ProductType.Consumable)
                    product.receipt = null;
            });
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            return (T)(object)this;
        }

        public void RestoreTransactions(Action<bool> callback)
        {
            callback(false);
        }

        public string appReceipt { get { return string.Empty; } }
    }
}

namespace UnityEngine.Purchasing.Security
{
    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message) { }
    }

    public interface IPurchaseReceipt
    {
        string productID { get; }
        DateTime purchaseDate { get; }
        string transactionID { get; }
    }

    public class AppleInAppPurchaseReceipt : IPurchaseReceipt
    {
        public string productID { get; internal set; }
        public DateTime purchaseDate { get; internal set; }
        public string transactionID { get; internal set; }
    }

    public class AppleReceipt
    {
        public AppleInAppPurchaseReceipt[] inAppPurchaseReceipts = new AppleInAppPurchaseReceipt[0];
    }

    public static class GooglePlayTangle
    {
        /// <summary>
        /// Empty key data, where Unity's generated tangle classes return the store keys the
        /// validators need.
        /// </summary>
        public static byte[] Data() { return new byte[0]; }
    }

    public static class AppleTangle
    {
        public static byte[] Data() { return new byte[0]; }
    }

    public class AppleValidator
    {
        public AppleValidator(byte[] appleRootCertificate) { }

        /// <summary>
        /// Every call throws, where Unity's AppleValidator parses and checks the given receipt.
        /// </summary>
        public AppleReceipt Validate(byte[] receiptData)
        {
            throw new IAPSecurityException("no Apple receipt");
        }
    }

    /// <summary>Accepts only receipts the stand-in store issued.</summary>
    public class CrossPlatformValidator
    {
        /// <summary>
        /// The keys and bundle id are ignored; Unity's validator checks signatures with them, while
        /// this one only looks up the transaction id.
        /// </summary>
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId) { }

        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            Dictionary<string, string> r;
            try
            {
                r = JsonSerializer.Deserialize<Dictionary<string, string>>(unityIAPReceipt ?? string.Empty);
            }
            catch (JsonException)
            {
                throw new IAPSecurityException("unreadable receipt");
            }
            if (r == null || !r.TryGetValue("TransactionID", out string transaction) || !StandInStore.issuedTransactions.Contains(transaction))
                throw new IAPSecurityException("receipt not issued by the store");
            // The result is always an Apple receipt dated at validation time, where Unity returns
            // a receipt matching the store with the purchase's own date.
            return new IPurchaseReceipt[] { new AppleInAppPurchaseReceipt { productID = r["ProductID"], purchaseDate = DateTime.Now, transactionID = transaction } };
        }
    }
}
