// Stand-in for Unity IAP's UnityPurchasing, ConfigurationBuilder and StandardPurchasingModule: a store that lists the registered products and answers every purchase unpaid.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
    public class StandardPurchasingModule : IPurchasingModule
    {
        private static StandardPurchasingModule _instance;

        public static StandardPurchasingModule Instance()
        {
            if (_instance == null)
                _instance = new StandardPurchasingModule();
            return _instance;
        }
    }

    public class ConfigurationBuilder
    {
        public HashSet<ProductDefinition> products { get; private set; }

        private ConfigurationBuilder()
        {
            products = new HashSet<ProductDefinition>();
        }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        // As in Unity IAP, the listener hears back on a later frame.
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            Debug.Log("[IAP] Initialize: " + builder.products.Count + " products");
            List<Product> products = new List<Product>();
            foreach (ProductDefinition definition in builder.products)
                products.Add(new Product(definition));

            EngineLoop.Post(() =>
            {
                if (products.Count == 0)
                {
                    listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                    return;
                }
                listener.OnInitialized(new PurchasingManager(listener, products), new ExtensionProvider());
            });
        }
    }

    internal class ExtensionProvider : IExtensionProvider
    {
    }

    /// <summary>
    /// The stand-in store's controller. No payment can be taken here, so every purchase the game starts
    /// fails as declined. Only a test may complete one, through completePurchaseForTest.
    /// </summary>
    public class PurchasingManager : IStoreController
    {
        private readonly IStoreListener _listener;
        private readonly List<Product> _products;

        internal PurchasingManager(IStoreListener listener, List<Product> products)
        {
            _listener = listener;
            _products = products;
        }

        public ProductCollection products
        {
            get { return new ProductCollection(_products); }
        }

        public void InitiatePurchase(string productId)
        {
            Product product = products.WithID(productId);
            PurchaseFailureReason reason = product == null ? PurchaseFailureReason.ProductUnavailable : PurchaseFailureReason.PaymentDeclined;
            Debug.Log("[IAP] InitiatePurchase: " + productId + " -> " + reason);
            EngineLoop.Post(() => _listener.OnPurchaseFailed(product, reason));
        }

        /// <summary>
        /// For tests only: pays for the product and hands it to the listener's ProcessPurchase.
        /// </summary>
        internal PurchaseProcessingResult completePurchaseForTest(string productId)
        {
            Product product = products.WithID(productId);
            if (product == null)
                throw new ArgumentException("Unknown product " + productId);

            product.transactionID = "TEST." + Guid.NewGuid().ToString("N");
            // Shaped like a Google Play receipt: Payload holds json and signature as a JSON string.
            string json = JsonConvert.SerializeObject(new Dictionary<string, string> { { "orderId", product.transactionID }, { "productId", productId } });
            string payload = JsonConvert.SerializeObject(new Dictionary<string, string> { { "json", json }, { "signature", string.Empty } });
            product.receipt = JsonConvert.SerializeObject(new Dictionary<string, string> { { "Store", "fake" }, { "TransactionID", product.transactionID }, { "Payload", payload } });

            Debug.Log("[IAP] completePurchaseForTest: " + productId);
            return _listener.ProcessPurchase(new PurchaseEventArgs(product));
        }
    }
}
