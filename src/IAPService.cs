using Parse;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using UnityEngine.UI;
using Facebook.MiniJSON;
using UnityEngine.Events;
using UnityEngine.Analytics;
using UnityEngine.Advertisements;
using Newtonsoft.Json;

public class IAPService : MonoBehaviour, IStoreListener
{
	private static IStoreController m_StoreController;          // The Unity Purchasing system.
	private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

	private List<string> completedTransactions;
	private List<SerializedProduct> productsToVerify;

	public static string kProductIDConsumable = "consumable";
	public static string kProductIDNonConsumable = "nonconsumable";
	public static string kProductIDSubscription = "subscription";

	// Apple App Store-specific product identifier for the subscription product.
	private static string kProductNameAppleSubscription = "com.unity3d.subscription.new";

	// Google Play Store-specific product identifier subscription product.
	private static string kProductNameGooglePlaySubscription = "com.unity3d.subscription.original";

	public const string HUNDRED_CREDITS_ID = "com.galrebex.starengine.100_credits";
	public const string FIVE_HUNDRED_CREDITS_ID = "com.galrebex.starengine.500_credits";
	public const string TWELVE_HUNDRED_CREDITS_ID = "com.galrebex.starengine.1200_credits";
	public const string TWENTY_FIVE_HUNDRED_CREDITS_ID = "com.galrebex.starengine.2500_credits";
	public const string SIXTY_FIVE_HUNDRED_CREDITS_ID = "com.galrebex.starengine.6500_credits";
	public const string FOURTEEN_THOUSAND_CREDITS_ID = "com.galrebex.starengine.14000_credits";

	public event System.Action<string> onMarketPurchase;
	public event System.Action<Product> onMarketPurchaseStarted;
	public event System.Action<Product, PurchaseFailureReason> onStoreError;

	public static IAPService instance { get; private set;}

	private void Awake()
	{
		if(instance != null && instance != this){
			Destroy(this.gameObject);
		}else{
			instance = this;
		}

		if(PlayerPrefs.HasKey("completedTransactions")){
			completedTransactions = new List<string>(PlayerPrefsElite.GetStringArray("completedTransactions"));
		}else{
			completedTransactions = new List<string>();
		}

	}

	// Use this for initialization
	private void Start()
	{
		if (m_StoreController == null)
		{
			InitializePurchasing();
		}

		productsToVerify = new List<SerializedProduct>();
		List<SerializedProduct> tmpProducts = new List<SerializedProduct>();
		
		string serializedProductsJsonString = KeyValueStorage.GetValue("productsToVerify");
		if(!string.IsNullOrEmpty(serializedProductsJsonString)){
			var deserialized = (List<object>)Json.Deserialize(serializedProductsJsonString);
			
			foreach (var serverProduct in deserialized) {
				string productId = string.Empty;
				string receipt = string.Empty;
				string isoCurrencyCode = string.Empty;
				float localizedPrice = 0f;

				Dictionary<string,object> serverProductDict = (Dictionary<string, object>)serverProduct;
				foreach (var keyValuePair in serverProductDict) {
					switch(keyValuePair.Key){
						case "productId":
							productId = (string)keyValuePair.Value;
							break;
						case "receipt":
							receipt = (string)keyValuePair.Value;
							break;
						case "isoCurrencyCode":
							isoCurrencyCode = (string)keyValuePair.Value;
							break;
						case "localizedPrice":
							localizedPrice = (float)System.Convert.ToDouble(keyValuePair.Value);
							break;
					}
				}

				SerializedProduct product = new SerializedProduct(productId, receipt, isoCurrencyCode, localizedPrice);
				tmpProducts.Add(product);
			}
		}

		foreach(var productToProcess in tmpProducts){
			ProcessProduct(productToProcess, true);
		}
	}

	public class SerializedProduct{
		public string productId; 
		public string receipt; 
		public string isoCurrencyCode;
		public float localizedPrice;

		public SerializedProduct(string _productId, string _receipt, string _isoCurrencyCode, float _localizedPrice){
			productId = _productId;
			receipt = _receipt;
			isoCurrencyCode = _isoCurrencyCode;
			localizedPrice = _localizedPrice;
		}
	}

	public void InitializePurchasing()
	{
		if (IsInitialized())
		{
			return;
		}

		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

		builder.AddProduct(FIVE_HUNDRED_CREDITS_ID, ProductType.Consumable);
		builder.AddProduct(TWELVE_HUNDRED_CREDITS_ID, ProductType.Consumable);
		builder.AddProduct(TWENTY_FIVE_HUNDRED_CREDITS_ID, ProductType.Consumable);
		builder.AddProduct(SIXTY_FIVE_HUNDRED_CREDITS_ID, ProductType.Consumable);

		UnityPurchasing.Initialize(this, builder);
	}

	private bool IsInitialized()
	{
		return m_StoreController != null && m_StoreExtensionProvider != null;
	}

	public void BuyConsumable(string id)
	{
		BuyProductID(id);
	}

	void BuyProductID(string productId)
	{
		if (IsInitialized())
		{
			// ... look up the Product reference with the general product identifier and the Purchasing 
			// system's products collection.
			Product product = m_StoreController.products.WithID(productId);

			// If the look up found a product for this device's store and that product is ready to be sold ... 
			if (product != null && product.availableToPurchase)
			{
				Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));// ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed asynchronously.
				if(onMarketPurchaseStarted != null){
					onMarketPurchaseStarted(product);
				}
				m_StoreController.InitiatePurchase(product);
			}
			// Otherwise ...
			else
			{
				// ... report the product look-up failure situation  
				Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
			}
		}
		// Otherwise ...
		else
		{
			// ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or retrying initiailization.
			Debug.Log("BuyProductID FAIL. Not initialized.");
		}
	}

	public void RestorePurchases()
	{
		// If Purchasing has not yet been set up ...
		if (!IsInitialized())
		{
			// ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
			Debug.Log("RestorePurchases FAIL. Not initialized.");
			return;
		}

		// If we are running on an Apple device ... 
		if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
		{
			// ... begin restoring purchases
			Debug.Log("RestorePurchases started ...");

			// Fetch the Apple store-specific subsystem.
			var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
			// Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
			// the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
			apple.RestoreTransactions((result) => {
				// The first phase of restoration. If no more responses are received on ProcessPurchase then 
				// no purchases are available to be restored.
				Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
			});
		}
		// Otherwise ...
		else
		{
			// We are not running on an Apple device. No work is necessary to restore purchases.
			Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
		}
	}

	// --- IStoreListener

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		// Purchasing has succeeded initializing. Collect our Purchasing references.
		Debug.Log("OnInitialized: PASS");

		// Overall Purchasing system, configured with products for this application.
		m_StoreController = controller;
		// Store specific subsystem, for accessing device-specific store features.
		m_StoreExtensionProvider = extensions;

		PersistantData.instance.marketItems = new List<Product>(controller.products.all);
		ApplicationManager.instance.creditsWindow.marketItems = PersistantData.instance.marketItems;
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		// Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the 
		// user.
		Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
		SerializedProduct purchasedProduct = new SerializedProduct(
			args.purchasedProduct.definition.id, 
			args.purchasedProduct.receipt, 
			args.purchasedProduct.metadata.isoCurrencyCode,
			(float)args.purchasedProduct.metadata.localizedPrice);

		return ProcessProduct (purchasedProduct);
	}

	private PurchaseProcessingResult ProcessProduct(SerializedProduct purchasedProduct, bool isRetry = false)
	{
		string originalJson = string.Empty;
		bool passedClientValidation = false;
		string transactionId = string.Empty;

		// Normally a purchase can be validated as follows:
		try
		{
			var crossPlatformValidator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(),
				Application.bundleIdentifier);
			
			// On Google Play, result has a single product ID.
			var result = crossPlatformValidator.Validate(purchasedProduct.receipt);

			// For informational purposes, we list the receipt(s)
			if(Application.platform == RuntimePlatform.Android){
				foreach (IPurchaseReceipt productReceipt in result) {
					originalJson = ((GooglePlayReceipt)productReceipt).purchaseToken;
				}
				transactionId = originalJson;
			}// Below Code for the iOS store
			else if(Application.platform == RuntimePlatform.IPhonePlayer){
				Dictionary<string,object> deserializedJson = (Dictionary<string,object>)Json.Deserialize(purchasedProduct.receipt);
				if(deserializedJson != null){
					originalJson = (string)deserializedJson["Payload"];
				}
				
				foreach (IPurchaseReceipt productReceipt in result) {
					transactionId = productReceipt.transactionID;
				}
			}
			
			passedClientValidation = true;
		}catch{
			passedClientValidation = false;
		}

		if(completedTransactions != null && completedTransactions.Contains(transactionId)){
			return PurchaseProcessingResult.Complete;
		}

		var properties = new Dictionary<string, object>();

		bool grantCreditsLocally = !isRetry && passedClientValidation;

		switch (purchasedProduct.productId)
		{
			case HUNDRED_CREDITS_ID:
				properties.Add("amount", 100);
				if(grantCreditsLocally){
					StoreInventory.AddCredits(100);
				}
				break;
			case FIVE_HUNDRED_CREDITS_ID:
				properties.Add("amount", 500);
				if (grantCreditsLocally){
					StoreInventory.AddCredits(500);
				}
				break;
			case TWELVE_HUNDRED_CREDITS_ID:
				properties.Add("amount", 1200);
				if (grantCreditsLocally){
					StoreInventory.AddCredits(1200);
				}
				break;
			case TWENTY_FIVE_HUNDRED_CREDITS_ID:
				properties.Add("amount", 2500);
				if (grantCreditsLocally){
					StoreInventory.AddCredits(2500);
				}
				break;
			case SIXTY_FIVE_HUNDRED_CREDITS_ID:
				properties.Add("amount", 6500);
				if (grantCreditsLocally){
					StoreInventory.AddCredits(6500);
				}
				break;
			case FOURTEEN_THOUSAND_CREDITS_ID:
				properties.Add("amount", 14000);
				if (grantCreditsLocally){
					StoreInventory.AddCredits(14000);
				}
				break;
		}

		if(isRetry){
			Analytics.CustomEvent("Retry IAP");
		}

		string platform = string.Empty;
		if (Application.platform == RuntimePlatform.Android) {
			platform = "google";
		} else if(Application.platform == RuntimePlatform.IPhonePlayer){
			platform = "apple";
		}

		properties.Add("payer", true);
		properties.Add("passedClientValidation", passedClientValidation);
		properties.Add("transactionId", transactionId);
		properties.Add("receipt", originalJson);
		properties.Add("price", purchasedProduct.localizedPrice);
		properties.Add("currencyCode", purchasedProduct.isoCurrencyCode);
		properties.Add("originalJson", purchasedProduct.receipt);
		properties.Add("productId", purchasedProduct.productId);
		properties.Add("platform", platform);
		TransactionManager.instance.addTransaction("addCredits",  properties, onAddCreditsCallback, true );

		if(onMarketPurchase != null){
			onMarketPurchase(purchasedProduct.productId);
		}

		productsToVerify.Add(purchasedProduct);
		saveProductsToVerifyList();

		return PurchaseProcessingResult.Complete;
	}

	private void onAddCreditsCallback(int result, ParseException error, Dictionary<string, object> requestParameters){
        if(result > 0){
			StoreInventory.SetCredits(result);

			string transactionId = (string)requestParameters["transactionId"];
			if(!completedTransactions.Contains(transactionId)){
				completedTransactions.Add(transactionId);
				PlayerPrefsElite.SetStringArray("completedTransactions", completedTransactions.ToArray());
			}

			Analytics.CustomEvent("Successfully Saved Credits to Backend");
			productsToVerify.RemoveAll(delegate(SerializedProduct product) { 
				return (getTransactionIdFromReciept(product.receipt) == transactionId); 
			});
		}

		if (error != null){
			UserNotificationManager.instance.showConfirmationDialog("Error adding credits. Will retry on App restart", "Close", "Star Engine", null);
			Debug.LogError("IAP ERROR: Saving credits to user failed with: " + error.Message);
			Analytics.CustomEvent("Failed To Save Credits to Backend");
			object passedValidation;
			if(!requestParameters.TryGetValue("passedClientValidation", out passedValidation) || !(passedValidation is bool) || (bool)passedValidation){
				StoreInventory.RemoveCredits((int)requestParameters["amount"]);
			}
		}

		saveProductsToVerifyList();
	}

	private string getTransactionIdFromReciept(string receipt){
		string transactionId=string.Empty;
		
		try
		{
			var crossPlatformValidator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(),
				Application.bundleIdentifier);
			
			// On Google Play, result has a single product ID.
			IPurchaseReceipt[] result = crossPlatformValidator.Validate(receipt);
			
			if(Application.platform == RuntimePlatform.Android){
				foreach (IPurchaseReceipt productReceipt in result) {
					receipt = ((GooglePlayReceipt)productReceipt).purchaseToken;
				}
				transactionId = receipt;
			}// Below Code for the iOS store
			else if(Application.platform == RuntimePlatform.IPhonePlayer){
				Dictionary<string,object> deserializedJson = (Dictionary<string,object>)Json.Deserialize(receipt);
				if(deserializedJson != null){
					receipt = (string)deserializedJson["Payload"];
				}
				
				foreach (IPurchaseReceipt productReceipt in result) {
					transactionId = productReceipt.transactionID;
				}
			}
}catch{}
		
		return transactionId;
	}

	private void saveProductsToVerifyList(){
		KeyValueStorage.SetValue("productsToVerify", JsonConvert.SerializeObject(productsToVerify));
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		// A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
		// this reason with the user to guide their troubleshooting actions.
		if(onStoreError != null){
			onStoreError(product, failureReason);
		}
	}
}
