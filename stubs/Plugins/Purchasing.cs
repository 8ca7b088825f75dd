// Stand-in for Unity IAP (UnityEngine.Purchasing, .Security): a store that lists the configured products
// and refuses every purchase as unpaid. Only a test's own call to StandInStore.PayNextPurchase() makes
// the next purchase succeed; the receipt validator reads only receipts this stand-in issued.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

    public interface IPurchasingModule { }
    public interface IStoreExtension { }
    public interface IAppleExtensions : IStoreExtension { void RestoreTransactions(Action<bool> callback); }
    public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
        public string id { get; }
        public ProductType type { get; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }
        public string localizedTitle { get; internal set; }
        public string localizedDescription { get; internal set; }
        /// <summary>
        /// Every product reports USD here, and its title, description and price come from its id.
        /// In Unity IAP the store supplies all of these.
        /// </summary>
        public string isoCurrencyCode => "USD";
        public decimal localizedPrice { get; internal set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            // The stand-in store prices a weekly product at 2.99 and any other at 9.99.
            var price = definition.id.IndexOf("week", StringComparison.OrdinalIgnoreCase) >= 0 ? 2.99m : 9.99m;
            metadata = new ProductMetadata
            {
                localizedPrice = price,
                localizedPriceString = "$" + price.ToString(System.Globalization.CultureInfo.InvariantCulture),
                localizedTitle = definition.id,
                localizedDescription = definition.id.IndexOf("week", StringComparison.OrdinalIgnoreCase) >= 0 ? "Premium for a week" : "Premium for a month",
            };
        }

        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        /// <summary>
        /// This is always true here, while Unity IAP reports whether the store currently offers the
        /// product.
        /// </summary>
        public bool availableToPurchase => true;
        public bool hasReceipt => receipt != null;
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
    }

    public class ProductCollection
    {
        internal ProductCollection(Product[] products) { all = products; }
        public Product[] all { get; }
        public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
        public Product purchasedProduct { get; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
        /// <summary>
        /// The modules are ignored here, while Unity IAP uses them to choose which store it talks
        /// to.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();
        public ConfigurationBuilder AddProduct(string id, ProductType type) { products.Add(new ProductDefinition(id, type)); return this; }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new StandInStore(listener, new ProductCollection(builder.products.Select(d => new Product(d)).ToArray()));
            EngineLoop.Post(() => listener.OnInitialized(store, store));
        }
    }

    public class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        internal const string StoreName = "StandInStore";
        private static bool payNext;
        private readonly IStoreListener listener;

        internal StandInStore(IStoreListener listener, ProductCollection products)
        {
            this.listener = listener;
            this.products = products;
        }

        /// <summary>For a test's own call only: the next purchase is paid instead of refused.</summary>
        public static void PayNextPurchase() => payNext = true;

        public ProductCollection products { get; }

        public void InitiatePurchase(Product product)
        {
            var paid = payNext;
            payNext = false;
            EngineLoop.Post(() =>
            {
                if (!paid)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                product.transactionID = Guid.NewGuid().ToString("N");
                var payload = JsonSerializer.Serialize(new Dictionary<string, string>
                {
                    ["productId"] = product.definition.id,
                    ["purchaseToken"] = product.transactionID,
                    ["purchaseTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString(),
                });
                product.receipt = JsonSerializer.Serialize(new Dictionary<string, string>
                {
                    ["Store"] = StoreName,
                    ["TransactionID"] = product.transactionID,
                    ["Payload"] = payload,
                });
                // The returned PurchaseProcessingResult is discarded. Unlike Unity IAP, Pending
                // does not hold the transaction open for a later ConfirmPendingPurchase, and the
                // purchase is not delivered again on the next initialization.
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            });
        }

        public T GetExtension<T>() where T : IStoreExtension => (T)(object)this;

        /// <summary>There is nothing to restore in this store.</summary>
        public void RestoreTransactions(Action<bool> callback) => EngineLoop.Post(() => callback(false));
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
        string transactionID { get; }
        DateTime purchaseDate { get; }
    }

    public class GooglePlayReceipt : IPurchaseReceipt
    {
        public string productID { get; internal set; }
        public string transactionID { get; internal set; }
        public string purchaseToken { get; internal set; }
        public DateTime purchaseDate { get; internal set; }
    }

    public class AppleInAppPurchaseReceipt : IPurchaseReceipt
    {
        public string productID { get; internal set; }
        public string transactionID { get; internal set; }
        public string originalTransactionIdentifier { get; internal set; }
        public DateTime purchaseDate { get; internal set; }
        public DateTime subscriptionExpirationDate { get; internal set; }
    }

    /// <summary>Generated key data in a real project; the stand-in store has no keys.</summary>
    public static class GooglePlayTangle { public static byte[] Data() => new byte[0]; }
    public static class AppleTangle { public static byte[] Data() => new byte[0]; }

    public class CrossPlatformValidator
    {
        /// <summary>
        /// The keys and bundle id are ignored here. Unity IAP's validator checks the receipt
        /// signature against them and throws for a receipt with another bundle id.
        /// </summary>
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId) { }

        /// <summary>Accepts only receipts the stand-in store issued; anything else is an invalid receipt.</summary>
        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            try
            {
                var receipt = JsonSerializer.Deserialize<Dictionary<string, string>>(unityIAPReceipt);
                if (receipt == null || !receipt.TryGetValue("Store", out var store) || store != StandInStore.StoreName)
                    throw new IAPSecurityException("Receipt was not issued by this store");
                var payload = JsonSerializer.Deserialize<Dictionary<string, string>>(receipt["Payload"]);
                var date = DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(payload["purchaseTime"])).UtcDateTime;
                // The expiry is always one month after the purchase, even for a weekly product,
                // whereas Unity IAP reads it from the receipt itself.
                if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
                    return new IPurchaseReceipt[] { new AppleInAppPurchaseReceipt { productID = payload["productId"], transactionID = receipt["TransactionID"], originalTransactionIdentifier = receipt["TransactionID"], purchaseDate = date, subscriptionExpirationDate = date.AddMonths(1) } };
                return new IPurchaseReceipt[] { new GooglePlayReceipt { productID = payload["productId"], transactionID = receipt["TransactionID"], purchaseToken = payload["purchaseToken"], purchaseDate = date } };
            }
            catch (Exception e) when (!(e is IAPSecurityException))
            {
                throw new IAPSecurityException("Invalid receipt: " + e.Message);
            }
        }
    }
}
