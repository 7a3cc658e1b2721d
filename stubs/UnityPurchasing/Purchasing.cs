// Stand-in for Unity IAP: a billing stand-in with no store behind it. Every product is offered
// with no price text, and every purchase answers as declined; only a test's own call to
// UnityPurchasing.PayForTests makes purchases go through.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable }
    public enum PurchaseProcessingResult { Complete }
    public enum InitializationFailureReason { PurchasingUnavailable }
    public enum PurchaseFailureReason { PaymentDeclined }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IExtensionProvider { }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public class ProductDefinition
    {
        public string id, storeSpecificId;
    }

    public class ProductMetadata
    {
        public string localizedPriceString = "";
    }

    public class Product
    {
        public ProductDefinition definition;
        public ProductMetadata metadata = new ProductMetadata();
        public bool availableToPurchase = true;
    }

    public class ProductCollection
    {
        public Product[] all;
        public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct;
    }

    public class IDs : IEnumerable
    {
        internal readonly Dictionary<string, string> ids = new Dictionary<string, string>();
        /// <summary>
        /// This stub takes a single store name, unlike Unity IAP, whose Add takes any number of
        /// stores.
        /// </summary>
        public void Add(string id, string store) => ids[store] = id;
        public IEnumerator GetEnumerator() => ids.GetEnumerator();
    }

    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        internal readonly List<Product> products = new List<Product>();

        public static ConfigurationBuilder Instance(IPurchasingModule module) => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            products.Add(new Product { definition = new ProductDefinition { id = id, storeSpecificId = storeIDs.ids.Values.First() } });
            return this;
        }
    }

    public static class UnityPurchasing
    {
        static bool paid;

        // For tests only: purchases go through as paid from now on.
        public static void PayForTests() => paid = true;

        class Controller : IStoreController, IExtensionProvider
        {
            internal IStoreListener listener;
            public ProductCollection products { get; internal set; }

            public void InitiatePurchase(Product product)
            {
                if (paid) listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
                else listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            }
        }

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var controller = new Controller { listener = listener, products = new ProductCollection { all = builder.products.ToArray() } };
            // This stub answers OnInitialized at once, inside Initialize, unlike Unity IAP, which
            // initializes asynchronously and calls back later.
            listener.OnInitialized(controller, controller);
        }
    }
}
