// Stand-in for Unity IAP (UnityEngine.Purchasing and its receipt validator, UnityEngine.Purchasing.Security): a plain stand-in, not the real library; no store, no network.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.Purchasing.Security;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable }

    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public enum PurchaseProcessingResult { Complete, Pending }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid,
        UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown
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
        void InitiatePurchase(string productId);
    }

    public interface IStoreExtension
    {
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public ProductType type { get; private set; }

        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.type = type;
        }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; private set; }
        public string isoCurrencyCode { get; private set; }

        public ProductMetadata(string localizedPriceString, string isoCurrencyCode)
        {
            this.localizedPriceString = localizedPriceString;
            this.isoCurrencyCode = isoCurrencyCode;
        }
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public string receipt { get; internal set; }

        public Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
        }
    }

    public class ProductCollection
    {
        public Product[] all { get; private set; }

        public ProductCollection(Product[] all)
        {
            this.all = all;
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }

        public PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }
    }

    public class StandardPurchasingModule
    {
        private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance()
        {
            return instance;
        }
    }

    public static class GooglePlay
    {
        public const string Name = "GooglePlay";
    }

    public static class AppleAppStore
    {
        public const string Name = "AppleAppStore";
    }

    /// <summary>A product's id in each store: <c>new IDs { { id, store }, … }</c>.</summary>
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> byStore = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (string store in stores)
            {
                byStore[store] = id;
            }
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return byStore.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            // The module argument is ignored in this stub; Unity IAP builds the configuration from
            // it.
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            // storeIDs is ignored in this stub, so products keep only their generic id; Unity IAP
            // uses the per-store ids it maps.
            products.RemoveAll(p => p.id == id);
            products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    /// <summary>
    /// The stand-in store. Initialize answers on the next frame with every product added, priced in
    /// CurrencyCode. Every purchase fails unpaid (PaymentDeclined) on the next frame, unless a test
    /// has called SucceedNextPurchase: that purchase goes to ProcessPurchase with a receipt, which the
    /// keyless validator then refuses.
    /// </summary>
    public static class UnityPurchasing
    {
        private static string currencyCode;
        private static bool succeedNextPurchase;

        /// <summary>
        /// The store's currency (ISO 4217). Defaults to the machine region's currency, or USD when
        /// the region is invariant or unknown; set null to return to that default.
        /// </summary>
        public static string CurrencyCode
        {
            get { return currencyCode ?? MachineCurrency(); }
            set { currencyCode = value; }
        }

        /// <summary>Test hook: the next InitiatePurchase succeeds (ProcessPurchase) instead of failing.</summary>
        public static void SucceedNextPurchase()
        {
            succeedNextPurchase = true;
        }

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            ProductDefinition[] definitions = builder.products.ToArray();
            Player.Later(() =>
            {
                string currency = CurrencyCode;
                Product[] products = new Product[definitions.Length];
                for (int i = 0; i < definitions.Length; i++)
                {
                    // A plain price list: 1 price tier for a consumable, 2 for an unlock.
                    int tier = definitions[i].type == ProductType.NonConsumable ? 2 : 1;
                    products[i] = new Product(definitions[i], new ProductMetadata(FormatPrice(tier, currency), currency));
                }
                Store store = new Store(listener, products);
                listener.OnInitialized(store, store);
            });
        }

        internal static bool TakeSucceedNextPurchase()
        {
            bool succeed = succeedNextPurchase;
            succeedNextPurchase = false;
            return succeed;
        }

        private static string MachineCurrency()
        {
            try
            {
                RegionInfo region = RegionInfo.CurrentRegion;
                string code = region.ISOCurrencySymbol;
                if (region.Name != "IV" && !string.IsNullOrEmpty(code) && code != "XDR")
                {
                    return code;
                }
            }
            catch (ArgumentException)
            {
            }
            return "USD";
        }

        private static string FormatPrice(int tier, string currency)
        {
            CultureInfo culture = CultureFor(currency);
            if (culture == null)
            {
                return currency + " " + (tier - 0.01m).ToString("0.00", CultureInfo.InvariantCulture);
            }
            NumberFormatInfo format = culture.NumberFormat;
            decimal amount = format.CurrencyDecimalDigits == 0 ? tier * 1000m : tier - 0.01m;
            return amount.ToString("C", format);
        }

        // The machine's own culture when it uses that currency, else the first culture that does.
        private static CultureInfo CultureFor(string currency)
        {
            if (UsesCurrency(CultureInfo.CurrentCulture, currency))
            {
                return CultureInfo.CurrentCulture;
            }
            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                if (UsesCurrency(culture, currency))
                {
                    return culture;
                }
            }
            return null;
        }

        private static bool UsesCurrency(CultureInfo culture, string currency)
        {
            try
            {
                return !culture.IsNeutralCulture && culture.Name.Length > 0
                    && new RegionInfo(culture.Name).ISOCurrencySymbol == currency;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        private class Store : IStoreController, IExtensionProvider, IAppleExtensions
        {
            private readonly IStoreListener listener;
            private readonly ProductCollection collection;
            private int transactions;

            public Store(IStoreListener listener, Product[] products)
            {
                this.listener = listener;
                collection = new ProductCollection(products);
            }

            public ProductCollection products
            {
                get { return collection; }
            }

            public void InitiatePurchase(string productId)
            {
                Product product = Array.Find(collection.all, p => p.definition.id == productId);
                if (product == null)
                {
                    Debug.Log("[store] unknown product " + productId);
                    return;
                }
                bool succeed = TakeSucceedNextPurchase();
                Debug.Log("[store] purchase " + productId + (succeed ? " (test: paid)" : " (unpaid)"));
                Player.Later(() =>
                {
                    if (succeed)
                    {
                        transactions++;
                        product.receipt = "{\"Store\":\"" + GooglePlay.Name + "\",\"TransactionID\":\"standin."
                            + transactions + "\",\"Payload\":\"\"}";
                        // The result of ProcessPurchase is ignored in this stub; in Unity IAP,
                        // Pending keeps the transaction open until ConfirmPendingPurchase is
                        // called.
                        listener.ProcessPurchase(new PurchaseEventArgs(product));
                    }
                    else
                    {
                        listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    }
                });
            }

            public T GetExtension<T>() where T : IStoreExtension
            {
                return this is T ? (T)(object)this : default(T);
            }

            public void RestoreTransactions(Action<bool> callback)
            {
                // This stub always reports false and replays nothing; on the App Store, Unity IAP
                // reports whether the restore succeeded and sends restored purchases through
                // ProcessPurchase.
                Player.Later(() => callback(false));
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
        public IAPSecurityException(string message) : base(message)
        {
        }
    }

    /// <summary>Holds no keys, so it refuses every receipt.</summary>
    public class CrossPlatformValidator
    {
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
        }

        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            // Unity IAP's validator checks the receipt's signature and returns the parsed
            // receipts, where this stub throws for every input.
            throw new IAPSecurityException("Receipt refused: the validator holds no keys.");
        }
    }

    /// <summary>The generated Google Play key class, holding no key.</summary>
    public class GooglePlayTangle
    {
        public static byte[] Data()
        {
            return new byte[0];
        }
    }

    /// <summary>The generated Apple root certificate class, holding no certificate.</summary>
    public class AppleTangle
    {
        public static byte[] Data()
        {
            return new byte[0];
        }
    }
}
