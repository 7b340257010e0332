// Stand-in for Unity IAP 1.x (UnityEngine.Purchasing and UnityEngine.Purchasing.Security), with the GooglePlayTangle
// and AppleTangle classes Unity IAP generates into a project. The store behind it answers unpaid, as a store does for
// a player who doesn't pay: initialization succeeds with the configured products (Unity's fake-store metadata:
// "$0.01", USD), and a purchase fails with PaymentDeclined unless a test's own call to
// UnityStandIn.StandInStore.SetNextPurchasePaid(productId) has set that product's next purchase paid (never read from
// the environment or settings). A paid purchase gets a Google Play style receipt signed with a key pair the stand-in
// store keeps in memory; GooglePlayTangle.Data() is its public key. CrossPlatformValidator accepts only receipts whose
// signature checks out against the key it is given and whose package is the app's; it throws IAPSecurityException for
// any other (the stand-in store issues no App Store receipts, so those always fail). Callbacks arrive on a later frame,
// from a hidden "IAPUtil" object as Unity IAP's are.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine.Purchasing.Security;
using UnityStandIn;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId, ProductType type) { this.id = id; this.storeSpecificId = storeSpecificId; this.type = type; }
        public ProductDefinition(string id, ProductType type) : this(id, id, type) { }
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
    }

    public class ProductMetadata
    {
        public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
        {
            localizedPriceString = priceString; localizedTitle = title; localizedDescription = description; isoCurrencyCode = currencyCode; this.localizedPrice = localizedPrice;
        }
        public ProductMetadata() { }
        public string localizedPriceString { get; internal set; }
        public string localizedTitle { get; internal set; }
        public string localizedDescription { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
        public decimal localizedPrice { get; internal set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata) { this.definition = definition; this.metadata = metadata; }
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; internal set; }
        public bool availableToPurchase { get; internal set; }
        public string transactionID { get; internal set; }
        public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        readonly Product[] m_products;
        internal ProductCollection(Product[] products) { m_products = products; }
        public HashSet<Product> set { get { return new HashSet<Product>(m_products); } }
        public Product[] all { get { return m_products; } }
        public Product WithID(string id) { return m_products.FirstOrDefault(p => p.definition.id == id); }
        public Product WithStoreSpecificID(string id) { return m_products.FirstOrDefault(p => p.definition.storeSpecificId == id); }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
        public Product purchasedProduct { get; private set; }
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
    }

    public interface IStoreExtension { }
    public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }
    public interface IAppleExtensions : IStoreExtension { void RestoreTransactions(Action<bool> callback); }

    public interface IPurchasingModule { }
    public class StandardPurchasingModule : IPurchasingModule
    {
        static StandardPurchasingModule s_instance;
        StandardPurchasingModule() { }
        public static StandardPurchasingModule Instance() { return s_instance ?? (s_instance = new StandardPurchasingModule()); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> m_products = new List<ProductDefinition>();
        ConfigurationBuilder() { }
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }
        public HashSet<ProductDefinition> products { get { return new HashSet<ProductDefinition>(m_products); } }
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            m_products.RemoveAll(p => p.id == id);
            m_products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>Connects the listener to the stand-in store; OnInitialized or OnInitializeFailed follows on a later frame.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder) { StandInStore.Initialize(listener, builder.m_products.ToArray()); }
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
        string productID { get; }
        DateTime purchaseDate { get; }
    }

    public enum GooglePurchaseState { Purchased, Cancelled, Refunded }

    public class GooglePlayReceipt : IPurchaseReceipt
    {
        public GooglePlayReceipt(string productID, string transactionID, string packageName, string purchaseToken, DateTime purchaseTime, GooglePurchaseState purchaseState)
        {
            this.productID = productID; this.transactionID = transactionID; this.packageName = packageName; this.purchaseToken = purchaseToken; purchaseDate = purchaseTime; this.purchaseState = purchaseState;
        }
        public string productID { get; private set; }
        public string transactionID { get; private set; }
        public string packageName { get; private set; }
        public string purchaseToken { get; private set; }
        public DateTime purchaseDate { get; private set; }
        public GooglePurchaseState purchaseState { get; private set; }
    }

    public class AppleInAppPurchaseReceipt : IPurchaseReceipt
    {
        public int quantity { get; internal set; }
        public string productID { get; internal set; }
        public string transactionID { get; internal set; }
        public string originalTransactionIdentifier { get; internal set; }
        public DateTime purchaseDate { get; internal set; }
        public DateTime subscriptionExpirationDate { get; internal set; }
        public DateTime cancellationDate { get; internal set; }
    }

    public class CrossPlatformValidator
    {
        readonly byte[] m_googlePublicKey;
        readonly string m_appBundleId;

        /// <summary>
        /// appleRootCert is not kept, so no App Store receipt can pass here. Unity IAP validates
        /// App Store receipts against that certificate.
        /// </summary>
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
            m_googlePublicKey = googlePublicKey;
            m_appBundleId = appBundleId;
        }

        /// <summary>The receipts in a Unity IAP receipt; throws IAPSecurityException unless it is genuine and for this app.</summary>
        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            JObject receipt, payload, purchase;
            try
            {
                receipt = JObject.Parse(unityIAPReceipt);
                var store = (string)receipt["Store"];
                // Each rejection here throws a plain IAPSecurityException, including the signature
                // and bundle id checks below. Unity IAP throws its subclasses
                // (StoreNotSupportedException, InvalidSignatureException,
                // InvalidBundleIdException), so a catch of one of those subclasses will not see
                // these exceptions.
                if (store != "GooglePlay") throw new IAPSecurityException("Store not supported: " + store);
                if (m_googlePublicKey == null) throw new IAPSecurityException("Cannot validate a Google Play receipt without a Google Play public key.");
                payload = JObject.Parse((string)receipt["Payload"]);
                var json = (string)payload["json"];
                var signature = Convert.FromBase64String((string)payload["signature"]);
                using (var rsa = new RSACryptoServiceProvider())
                {
                    // ImportCspBlob takes a CryptoAPI public key blob, such as the one
                    // GooglePlayTangle.Data() returns in this stub. The DER-encoded Google Play
                    // public key held by a tangle Unity IAP generates fails to import, and
                    // Validate then throws for any receipt.
                    rsa.ImportCspBlob(m_googlePublicKey);
                    if (!rsa.VerifyData(Encoding.UTF8.GetBytes(json), "SHA1", signature)) throw new IAPSecurityException("Invalid signature");
                }
                purchase = JObject.Parse(json);
            }
            catch (Exception e) when (e is Newtonsoft.Json.JsonException || e is FormatException || e is ArgumentException || e is CryptographicException || e is InvalidCastException || e is NullReferenceException)
            {
                throw new IAPSecurityException("Invalid receipt: " + e.Message);
            }
            if ((string)purchase["packageName"] != m_appBundleId) throw new IAPSecurityException("Invalid bundle id: " + (string)purchase["packageName"]);
            return new IPurchaseReceipt[]
            {
                new GooglePlayReceipt((string)purchase["productId"], (string)purchase["orderId"], (string)purchase["packageName"], (string)purchase["purchaseToken"],
                    DateTimeOffset.FromUnixTimeMilliseconds((long)purchase["purchaseTime"]).UtcDateTime, (GooglePurchaseState)(int)purchase["purchaseState"]),
            };
        }
    }

    /// <summary>Unity IAP generates this class with the app's Google Play public key; here it is the stand-in store's.</summary>
    public class GooglePlayTangle
    {
        public static byte[] Data() { return StandInStore.PublicKey; }
    }

    /// <summary>Unity IAP generates this class with Apple's root certificate; the stand-in store signs no App Store receipts.</summary>
    public class AppleTangle
    {
        public static byte[] Data() { return new byte[0]; }
    }
}

namespace UnityStandIn
{
    using UnityEngine;
    using UnityEngine.Purchasing;

    /// <summary>Not a Unity API: the store behind the Unity IAP stand-in. It answers unpaid; only a test sets a purchase paid.</summary>
    public static class StandInStore
    {
        static readonly RSACryptoServiceProvider s_key = new RSACryptoServiceProvider(1024);
        static readonly List<string> s_paid = new List<string>();
        static readonly System.Random s_random = new System.Random();

        internal static byte[] PublicKey { get { return s_key.ExportCspBlob(false); } }

        /// <summary>The next purchase of this product (store-specific id) is paid. For tests only.</summary>
        public static void SetNextPurchasePaid(string productId) { lock (s_paid) s_paid.Add(productId); }

        static bool TakePaid(string productId) { lock (s_paid) return s_paid.Remove(productId); }

        sealed class Util : MonoBehaviour { }
        static Util s_util;

        static void Later(Action action)
        {
            if (s_util == null)
            {
                var go = new GameObject("IAPUtil") { hideFlags = HideFlags.HideAndDontSave };
                Object.DontDestroyOnLoad(go);
                s_util = go.AddComponent<Util>();
            }
            s_util.StartCoroutine(NextFrame(action));
        }
        static IEnumerator NextFrame(Action action) { yield return null; action(); }

        internal static void Initialize(IStoreListener listener, ProductDefinition[] definitions)
        {
            var products = definitions.Select(d => new Product(d, new ProductMetadata("$0.01", "Fake title for " + d.id, "Fake description", "USD", 0.01m)) { availableToPurchase = true }).ToArray();
            var controller = new Controller(listener, new ProductCollection(products));
            Later(() =>
            {
                if (products.Length == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                else listener.OnInitialized(controller, controller);
            });
        }

        sealed class Controller : IStoreController, IExtensionProvider, IAppleExtensions
        {
            readonly IStoreListener m_listener;
            Product m_pending;
            public Controller(IStoreListener listener, ProductCollection products) { m_listener = listener; this.products = products; }
            public ProductCollection products { get; private set; }
            public T GetExtension<T>() where T : IStoreExtension { return this is T t ? t : default(T); }
            /// <summary>Receipts live only in this store's memory, and those of the session were delivered already.</summary>
            public void RestoreTransactions(Action<bool> callback) { Later(() => callback(true)); }

            public void InitiatePurchase(string productId)
            {
                var product = products.WithID(productId) ?? products.WithStoreSpecificID(productId);
                if (product == null)
                {
                    Debug.LogError("Unable to purchase unknown product with id: " + productId);
                    m_listener.OnPurchaseFailed(new Product(new ProductDefinition(productId, ProductType.Consumable), new ProductMetadata()), PurchaseFailureReason.ProductUnavailable);
                    return;
                }
                if (m_pending != null) { m_listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending); return; }
                if (!product.availableToPurchase) { m_listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable); return; }
                if (product.hasReceipt && product.definition.type != ProductType.Consumable) { m_listener.OnPurchaseFailed(product, PurchaseFailureReason.DuplicateTransaction); return; }
                m_pending = product;
                Later(() =>
                {
                    m_pending = null;
                    if (!TakePaid(product.definition.storeSpecificId)) { m_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined); return; }
                    IssueReceipt(product);
                    // The result of ProcessPurchase is ignored, so returning Pending has the same
                    // effect as Complete. Unity IAP keeps a Pending purchase and delivers it again
                    // until it is confirmed.
                    m_listener.ProcessPurchase(new PurchaseEventArgs(product));
                });
            }
        }

        /// <summary>A Unity IAP receipt for a Google Play purchase, signed with the store's private key.</summary>
        static void IssueReceipt(Product product)
        {
            string orderId;
            lock (s_random) orderId = string.Format("GPA.{0:0000}-{1:0000}-{2:0000}-{3:00000}", s_random.Next(10000), s_random.Next(10000), s_random.Next(10000), s_random.Next(100000));
            var purchase = new JObject
            {
                ["orderId"] = orderId,
                ["packageName"] = Application.bundleIdentifier,
                ["productId"] = product.definition.storeSpecificId,
                ["purchaseTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                ["purchaseState"] = 0,
                ["purchaseToken"] = Guid.NewGuid().ToString("N"),
            }.ToString(Newtonsoft.Json.Formatting.None);
            string signature;
            lock (s_key) signature = Convert.ToBase64String(s_key.SignData(Encoding.UTF8.GetBytes(purchase), "SHA1"));
            var payload = new JObject { ["json"] = purchase, ["signature"] = signature }.ToString(Newtonsoft.Json.Formatting.None);
            product.transactionID = orderId;
            product.receipt = new JObject { ["Store"] = "GooglePlay", ["TransactionID"] = orderId, ["Payload"] = payload }.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}
