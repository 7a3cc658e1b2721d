/*
 * Sets up Unity IAP with seven consumable token packs and acts as the store's listener. Each pack
 * has one shared id and one Google Play id. Start initializes only when no controller exists yet.
 * The controller and extension provider are static, so every Purchaser instance shares them.
 * OnInitialized stores them and writes localized prices into seven labels. UI buttons call
 * BuyConsumable, which starts a purchase only after initialization has succeeded. When the store
 * reports a purchase, ProcessPurchase credits tokens through the AppManager on the same GameObject
 * and logs a GameSparks stats event.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using TMPro;
using GameSparks.Api.Requests;

public class Purchaser : MonoBehaviour, IStoreListener
{
	/// <summary>
	/// Both stay null until OnInitialized sets them together; being static, they outlive this
	/// instance.
	/// </summary>
	private static IStoreController m_StoreController;
	private static IExtensionProvider m_StoreExtensionProvider;

	/// <summary>
	/// Filled by position in OnInitialized: label N shows the price of the Nth entry in the
	/// controller's product list.
	/// </summary>
	public TextMeshProUGUI PriceLabel1;
	public TextMeshProUGUI PriceLabel2;
	public TextMeshProUGUI PriceLabel3;
	public TextMeshProUGUI PriceLabel4;
	public TextMeshProUGUI PriceLabel5;
	public TextMeshProUGUI PriceLabel6;
	public TextMeshProUGUI PriceLabel7;


	/// <summary>
	/// ProcessPurchase compares against these exact strings; the part after "Token_" is what
	/// BuyConsumable callers pass.
	/// </summary>
	public static string k001Token = "Token_001";
	public static string k003Token = "Token_003";
	public static string k005Token = "Token_005";
	public static string k010Token = "Token_010";
	public static string k025Token = "Token_025";
	public static string k050Token = "Token_050";
	public static string k100Token = "Token_100";

	/// <summary>
	/// Each is bound to the token id with the same number in InitializePurchasing.
	/// </summary>
	private static string k001TokenGooglePlayConsumable = "item_a_a";
	private static string k003TokenGooglePlayConsumable = "item_b_a";
	private static string k005TokenGooglePlayConsumable = "item_c_a";
	private static string k010TokenGooglePlayConsumable = "item_d_a";
	private static string k025TokenGooglePlayConsumable = "item_e_a";
	private static string k050TokenGooglePlayConsumable = "item_f_a";
	private static string k100TokenGooglePlayConsumable = "item_g_a";

	void Start()
	{
		// A controller left by an earlier instance means the store is already set up.
		if (m_StoreController == null)
		{
			InitializePurchasing();
		}
	}

	/// <summary>
	/// Registers the packs as consumables so they can be bought repeatedly. Unity IAP later calls
	/// OnInitialized or OnInitializeFailed on this object asynchronously.
	/// </summary>
	public void InitializePurchasing() 
	{
		if (IsInitialized())
		{
			return;
		}

		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

		builder.AddProduct(k001Token, ProductType.Consumable, new IDs(){{k001TokenGooglePlayConsumable, "GooglePlay"}});
		builder.AddProduct(k003Token, ProductType.Consumable, new IDs(){{k003TokenGooglePlayConsumable, "GooglePlay"}});
		builder.AddProduct(k005Token, ProductType.Consumable, new IDs(){{k005TokenGooglePlayConsumable, "GooglePlay"}});
		builder.AddProduct(k010Token, ProductType.Consumable, new IDs(){{k010TokenGooglePlayConsumable, "GooglePlay"}});
		builder.AddProduct(k025Token, ProductType.Consumable, new IDs(){{k025TokenGooglePlayConsumable, "GooglePlay"}});
		builder.AddProduct(k050Token, ProductType.Consumable, new IDs(){{k050TokenGooglePlayConsumable, "GooglePlay"}});
		builder.AddProduct(k100Token, ProductType.Consumable, new IDs(){{k100TokenGooglePlayConsumable, "GooglePlay"}});


		UnityPurchasing.Initialize(this, builder);
	}


	private bool IsInitialized()
	{
		// True only after OnInitialized has stored both objects; a failed initialization leaves it
		// false.
		return m_StoreController != null && m_StoreExtensionProvider != null;
	}

	//Consumable Products
	public void BuyConsumable(string packageID)
	{
		// Builds the product id from a suffix, e.g. "025" gives "Token_025". A suffix with no
		// product, such as "25", is refused in BuyProductID as not found.
		BuyProductID("Token_"+packageID);
	}

	/// <summary>
	/// Only starts a purchase; the outcome arrives later through ProcessPurchase or
	/// OnPurchaseFailed. Refusals here are only logged, so the caller gets no signal.
	/// </summary>
	void BuyProductID(string productId)
	{
		if (IsInitialized())
		{
			Product product = m_StoreController.products.WithID(productId);

			if (product != null && product.availableToPurchase)
			{
				Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
				m_StoreController.InitiatePurchase(product);
			}
			else
			{
				Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
			}
		}
		else
		{
			Debug.Log("BuyProductID FAIL. Not initialized.");
		}
	}

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		Debug.Log("OnInitialized: PASS");

		// Stored before prices are read, because IsInitialized and BuyProductID depend on these
		// fields.
		m_StoreController = controller;
		m_StoreExtensionProvider = extensions;

		// Needs at least seven products in the list; the label order follows the list order, not
		// the id constants.
		PriceLabel1.text = m_StoreController.products.all[0].metadata.localizedPriceString;
        PriceLabel2.text = m_StoreController.products.all[1].metadata.localizedPriceString;
        PriceLabel3.text = m_StoreController.products.all[2].metadata.localizedPriceString;
        PriceLabel4.text = m_StoreController.products.all[3].metadata.localizedPriceString;
        PriceLabel5.text = m_StoreController.products.all[4].metadata.localizedPriceString;
        PriceLabel6.text = m_StoreController.products.all[5].metadata.localizedPriceString;
        PriceLabel7.text = m_StoreController.products.all[6].metadata.localizedPriceString;
       


        Debug.Log (string.Empty);
	}


	public void OnInitializeFailed(InitializationFailureReason error)
	{
		// The static fields stay null, so purchases keep being refused until a later Start runs
		// initialization again.
		Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
	}


	/// <summary>
	/// Matches the id by exact ordinal comparison and credits the count in its name, e.g.
	/// "Token_050" adds 50 tokens. Returning Complete tells the store the consumable has been
	/// handled, including for unrecognized ids.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args) 
	{
		if (String.Equals(args.purchasedProduct.definition.id, k001Token, StringComparison.Ordinal))
		{
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
			// Requires an AppManager component on this same GameObject.
			GetComponent<AppManager>().AddToken(1);
			// The stats event records the UTC date as day.month.year text, zero spent tokens, and
			// the pack size as new tokens. The response handler is empty, so the result is
			// ignored.
			DateTime d = DateTime.UtcNow;
            string date = d.ToString("dd.MM.yyyy");
            new LogEventRequest().SetEventKey("Stats2").SetEventAttribute("SPENTTOKEN", 0).SetEventAttribute("NEWTOKEN", 1).SetEventAttribute("DATE", date).Send((response2) =>
			{
			});
		}
		else if (String.Equals(args.purchasedProduct.definition.id, k003Token, StringComparison.Ordinal))
		{
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));

			GetComponent<AppManager>().AddToken(3);
			DateTime d = DateTime.UtcNow;
            string date = d.ToString("dd.MM.yyyy");
            new LogEventRequest().SetEventKey("Stats2").SetEventAttribute("SPENTTOKEN", 0).SetEventAttribute("NEWTOKEN", 3).SetEventAttribute("DATE", date).Send((response2) =>
			{
			});
		}
		else if (String.Equals(args.purchasedProduct.definition.id, k005Token, StringComparison.Ordinal))
		{
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));


			GetComponent<AppManager>().AddToken(5);
			DateTime d = DateTime.UtcNow;
            string date = d.ToString("dd.MM.yyyy");
            new LogEventRequest().SetEventKey("Stats2").SetEventAttribute("SPENTTOKEN", 0).SetEventAttribute("NEWTOKEN", 5).SetEventAttribute("DATE", date).Send((response2) =>
			{
			});
		}
		else if (String.Equals(args.purchasedProduct.definition.id, k010Token, StringComparison.Ordinal))
		{
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));


			GetComponent<AppManager>().AddToken(10);
			DateTime d = DateTime.UtcNow;
            string date = d.ToString("dd.MM.yyyy");
            new LogEventRequest().SetEventKey("Stats2").SetEventAttribute("SPENTTOKEN", 0).SetEventAttribute("NEWTOKEN", 10).SetEventAttribute("DATE", date).Send((response2) =>
			{
			});
		}
		else if (String.Equals(args.purchasedProduct.definition.id, k025Token, StringComparison.Ordinal))
		{
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));

			GetComponent<AppManager>().AddToken(25);
			DateTime d = DateTime.UtcNow;
            string date = d.ToString("dd.MM.yyyy");
            new LogEventRequest().SetEventKey("Stats2").SetEventAttribute("SPENTTOKEN", 0).SetEventAttribute("NEWTOKEN", 25).SetEventAttribute("DATE", date).Send((response2) =>
			{
			});
		}
		else if (String.Equals(args.purchasedProduct.definition.id, k050Token, StringComparison.Ordinal))
		{
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));


			GetComponent<AppManager>().AddToken(50);
			DateTime d = DateTime.UtcNow;
            string date = d.ToString("dd.MM.yyyy");
            new LogEventRequest().SetEventKey("Stats2").SetEventAttribute("SPENTTOKEN", 0).SetEventAttribute("NEWTOKEN", 50).SetEventAttribute("DATE", date).Send((response2) =>
			{
			});
		}
		else if (String.Equals(args.purchasedProduct.definition.id, k100Token, StringComparison.Ordinal))
		{
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));

			GetComponent<AppManager>().AddToken(100);
			DateTime d = DateTime.UtcNow;
            string date = d.ToString("dd.MM.yyyy");
            new LogEventRequest().SetEventKey("Stats2").SetEventAttribute("SPENTTOKEN", 0).SetEventAttribute("NEWTOKEN", 100).SetEventAttribute("DATE", date).Send((response2) =>
			{
			});
		}

		else
		{
			// An unknown id credits nothing but still reaches the Complete return below.
			Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
		}
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		// Logs the store-specific id rather than the shared token id; no tokens are credited.
		Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
	}
	
}
