/*
 * Connects the game's store to Google Play or Amazon in-app billing, picked by
 * GameConstants.app_platform. OnEnable subscribes one platform's handlers and starts it: Google is
 * initialised, and Amazon gets an item data request built from StoreItem assets. StartPurchase
 * saves the item and the success and cancel callbacks in fields that the later store events read,
 * so only one purchase can be in progress at a time. Every store success goes through
 * PurchaseSuccessful, which logs stats, reports to Yerdy and consumes Google consumables; the
 * consume callback then grants the item. Prices come from the Amazon price map or the Google SKU
 * list saved after the inventory query, and sdkOnline blocks purchases until the store reports
 * ready.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class InAppPurchaseManager : MonoBehaviour {
	private bool purchaseFailed = false;
	private bool purchaseCancelled = false;
	private bool productRecieved = false;

	public delegate void OnPricesUpdated();
	public delegate void OnPurchaseSuccessfull();
	public delegate void OnPurchaseCancel();
	
	/// <summary>
	/// Callbacks saved per request; the next RequestProductList or StartPurchase call overwrites
	/// them, so store events always report to the most recent caller.
	/// </summary>
	private OnPricesUpdated 			pricesUpdatedDelegate;
	private OnPurchaseSuccessfull		purchaseSuccessfullDelegate;
	private OnPurchaseCancel			purchaseCanceledDelegate;
	
	/// <summary>
	/// Item of the purchase in progress, set by StartPurchase; the Google success and consume
	/// handlers read its googleProductId instead of the id carried by the event.
	/// </summary>
	private StoreItem 					currentStoreItem;
	public GenericDialog dialog;

	/// <summary>
	/// When set, it replaces StorePopupManager.origin as the origin field of the Currency Purchase
	/// stats event.
	/// </summary>
	public static string directOrigin = null;

	/// <summary>
	/// Amazon SKU to localized price string; rebuilt from scratch on each item data response and
	/// emptied when a request fails.
	/// </summary>
	private Dictionary<string, string> productIdToPrice = new Dictionary<string, string>();

	public float purchaseTimeOut = 25;

	public static InAppPurchaseManager instance;
	
	/// <summary>
	/// False until billingSupportedEvent (Google) or onSdkAvailableEvent (Amazon) fires;
	/// StartPurchase refuses to start while it is false.
	/// </summary>
	protected bool sdkOnline = false;
	/// <summary>
	/// Filled by the user id response requested in onSdkAvailableEvent and passed to the Amazon
	/// Yerdy record; null until that response arrives.
	/// </summary>
	protected string amazonUser = null;

	/// <summary>
	/// Starts from the constant, and on Amazon the SDK's test-mode flag replaces it. On Google,
	/// true makes StartPurchase call testPurchaseProduct instead of buying the real product.
	/// </summary>
	protected bool isSandboxed = GameConstants.GOOGLE_STORE_IS_SANDBOXED;

	/// <summary>
	/// Null until a Google inventory query returns at least one SKU; GetPriceForProductID and
	/// GetPrice fall back to other values while it is null.
	/// </summary>
	private List<GoogleSkuInfo> googleSkus = null;

    /// <summary>
    /// Sends PurchaseSuccessful down the restore branch; StartPurchase(string) resets it to false.
    /// </summary>
    [HideInInspector]
    public bool restore = false;

	private void Awake() {
		// The most recently awakened component takes the static reference that other code uses.
		instance = this;	
	}

	void OnEnable(){

		// Google only initialises here and waits for billingSupportedEvent before it queries
		// inventory; Amazon requests item data right away.
		if(GameConstants.app_platform == "Google") {
			GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
			GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
			GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += googleVerifiedEvent;
			GoogleIABManager.purchaseSucceededEvent += googlePurchaseSuccessful;
			GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
			GoogleIABManager.queryInventorySucceededEvent += googleQueryInventorySuccess;
			GoogleIABManager.queryInventoryFailedEvent += googleQueryInventoryFailed;

			GoogleIABManager.consumePurchaseSucceededEvent += googleConsumeSuccessful;
			GoogleIABManager.consumePurchaseFailedEvent += googleConsumeFailed;

			#pragma warning disable
			GoogleIAB.init(GameConstants.googlePublicKey);
			#pragma warning restore
			GoogleIAB.setAutoVerifySignatures(true);

		} else if (GameConstants.app_platform == "Amazon") {
			AmazonIAPManager.itemDataRequestFailedEvent += itemDataRequestFailedEvent;
			AmazonIAPManager.itemDataRequestFinishedEvent += itemDataRequestFinishedEvent;
			AmazonIAPManager.purchaseFailedEvent += purchaseFailedEvent;
			AmazonIAPManager.purchaseSuccessfulEvent += purchaseSuccessfulEvent;
			AmazonIAPManager.onSdkAvailableEvent += onSdkAvailableEvent;
			AmazonIAPManager.onGetUserIdResponseEvent += onGetUserIdResponseEvent;
			
			// Passing null means the Amazon response updates the price map without notifying any
			// caller.
			RequestProductList (null);

		}

	}


	void OnDisable() {

		// Mirrors OnEnable handler for handler, so the static events stop calling this component
		// once it is disabled; any handler added there has to be removed here too.
		if(GameConstants.app_platform == "Google") {
			// Remove all event handlers
			GoogleIABManager.billingSupportedEvent -= billingSupportedEvent;
			GoogleIABManager.billingNotSupportedEvent -= billingNotSupportedEvent;
			GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= googleVerifiedEvent;
			GoogleIABManager.purchaseSucceededEvent -= googlePurchaseSuccessful;
			GoogleIABManager.purchaseFailedEvent -= purchaseFailedEvent;
			GoogleIABManager.queryInventorySucceededEvent -= googleQueryInventorySuccess;
			GoogleIABManager.queryInventoryFailedEvent -= googleQueryInventoryFailed;
			
			GoogleIABManager.consumePurchaseSucceededEvent -= googleConsumeSuccessful;
			GoogleIABManager.consumePurchaseFailedEvent -= googleConsumeFailed;
		

		} else if (GameConstants.app_platform == "Amazon") {
			// Remove all event handlers
			AmazonIAPManager.itemDataRequestFailedEvent -= itemDataRequestFailedEvent;
			AmazonIAPManager.itemDataRequestFinishedEvent -= itemDataRequestFinishedEvent;
			AmazonIAPManager.purchaseFailedEvent -= purchaseFailedEvent;
			AmazonIAPManager.purchaseSuccessfulEvent -= purchaseSuccessfulEvent;
			AmazonIAPManager.onSdkAvailableEvent -= onSdkAvailableEvent;
			AmazonIAPManager.onGetUserIdResponseEvent -= onGetUserIdResponseEvent;
			
		}

	}
	
	void OnApplicationQuit() {
		if(GameConstants.app_platform == "Google") {
			// unbind Google IAB when the app quits
			GoogleIAB.unbindService();
		}
	}


	/// <summary>
	/// Collects every StoreItem asset under the Products and ProductBundles resource folders that
	/// is bought for real money and has a non-empty appleProductId. That id is the one sent to
	/// Amazon, and only Amazon receives the request. A cash coin pack with an id is requested, for
	/// example, while an item bought with in-game currency is skipped.
	/// </summary>
	private void RequestProductList(OnPricesUpdated del) {
		
		pricesUpdatedDelegate = del;
		
		// Vector holding names of products that need to be looked up
		List<string> products = new List<string>();
		UnityEngine.Object[] tmpProducts = Resources.LoadAll("Products", typeof(StoreItem));
		
		
		foreach(UnityEngine.Object storeItemObject in tmpProducts) {
			StoreItem currentItem = (StoreItem) storeItemObject;
			if (!currentItem.usesInGameCurrency && (!String.IsNullOrEmpty(currentItem.appleProductId))) {
				products.Add(currentItem.appleProductId);
			}
		}
		
		UnityEngine.Object[] productBundles = Resources.LoadAll("ProductBundles", typeof(StoreItem));
		foreach(UnityEngine.Object storeItemObject in productBundles) {
			StoreItem currentItem = (StoreItem) storeItemObject;
			if (!currentItem.usesInGameCurrency && (!String.IsNullOrEmpty(currentItem.appleProductId ))) {
				products.Add(currentItem.appleProductId);
			}
		}
		// Joined only for the log line; the request itself uses the array.
		string productIdString = string.Join(",", products.ToArray());
		Debug.LogError("InAppPurchaseManager - Products to request prices for: " + productIdString);

		if ("Amazon".Equals(GameConstants.app_platform)) {
			AmazonIAP.initiateItemDataRequest(products.ToArray());
		}
	}

	/// <summary>
	/// Looks in the Amazon price map first. On Google, once SKUs are known, it maps prodId through
	/// StoreManager.GetProductForCode to a googleProductId and reads that price from the SKU list.
	/// Otherwise it returns an empty string.
	/// </summary>
	public string GetPriceForProductID(string prodId) {

		if(productIdToPrice.ContainsKey(prodId)){
			return productIdToPrice[prodId];
		}else if(GameConstants.app_platform == "Google" && googleSkus != null){
			string pid = StoreManager.instance.GetProductForCode(prodId).googleProductId;
			return GetPrice(pid);
		} else {
			return string.Empty;
		}
	}

	public void RestorePurchase(){
	}

	/**
	 * public call for direct initiation of purchase.	 */
	public void StartPurchase(string id){
		// Clears restore so a direct purchase counts as a new sale.
		restore = false;
		UtilScript.Log("InAppPurchaseManager - StartPurchase(" + id + ")");
		StoreItem sitem = null;
		// Matches on either store id and takes the first item found; an unknown id returns without
		// calling any callback.
		FastList<StoreItem> storeItems = StoreItemLoader.instance.GetStoreItems();
		foreach(StoreItem si in storeItems){
			if(si.googleProductId == id || si.appleProductId == id) {
				sitem = si;
				break;
			}
		}
		if(sitem == null) {
			return;
		}

		UtilScript.Log("Item found: " + sitem.name);

		// On success StoreManager grants the item as a real-cash purchase; cancel only logs.
		StartPurchase(sitem, delegate() {
			UtilScript.Log("InAppPurchaseManager - Purchase offer Accepted");
			StoreManager.instance.purchaseItem(sitem, InventoryManager.PurchaseType.RealCash);
			
		}, delegate() {
			UtilScript.Log("InAppPurchaseManager - Purchase offer Cancelled");
		});
	}


	/// <summary>
	/// Shared completion path for the Amazon success event and the Google purchase event. If no
	/// purchase was started in this session, the item is looked up by code. It then either grants a
	/// restore, or logs stats, builds the currency amounts for Yerdy and finishes in the way the
	/// current platform needs.
	/// </summary>
	public void PurchaseSuccessful(string productIdentifier, string receipt, string signedData = null){

		if(currentStoreItem==null){
			Debug.Log("InAppPurchaseManager.PurchaseSuccessful - curr product null, look it up by code: "  + productIdentifier);
			currentStoreItem = StoreManager.instance.GetProductForCode(productIdentifier);
		}

        // Restores skip stats, Yerdy and consumption, and never call the success delegate.
        if (restore){
            InventoryManager.instance.PurchaseItem(currentStoreItem, InventoryManager.PurchaseType.RestoredPurchase);
            GenericDialog.instance.ShowOk("Purchase Restored", "Your purchase has been restored", "Close", null);
            return;
        }
		
		Debug.Log("InAppPurchaseManager.PurchaseSuccessful, product id " + productIdentifier + ", currentStoreItem: " + currentStoreItem.productName);

        // Stored as a float; it is cut to an int and bucketed by StatsTracking.ToRange before
        // logging.
        int playerScore = (int)KeychainPrefs.GetFloat("totalCollected");

        //track the purchase event with product id, origin and earnings to date
	    StatsTracking.logEvent("Currency Purchase", 
		new String[] {"productID", "origin", "gems earned to date", "bucks earned to date"},
		new String[] {productIdentifier, directOrigin == null ? StorePopupManager.origin : directOrigin, StatsTracking.ToRange(playerScore, StatsTracking.rangesExponentialish), KeychainPrefs.GetInt("totalBucksCollected", 0) + ""});

		Debug.Log("1");
		StatsTracking.CommitLogTransaction();
		
		// Stays null for items that are neither consumables nor bundles, and for consumables whose
		// type is neither Bucks nor Coins; Yerdy is then told the purchase carries no currency.
		Dictionary<string, int> purchaseInfo = null;
		if(currentStoreItem is ConsumableItem)
		{
			ConsumableItem ci = (ConsumableItem)currentStoreItem;
			Debug.Log("Purchase successful, consumable " + ci.productKey + 
			          ", (consumableType: " + ci.consumableType + 
			          ") which give player " + ci.numberOfConsumables + " units");
			
			if(ci.consumableType == InventoryManager.ComsumableType.Bucks){
				purchaseInfo = new Dictionary<string, int>
					{ {InventoryManager.ComsumableType.Bucks.ToString(), ci.numberOfConsumables} };
			}else if(ci.consumableType == InventoryManager.ComsumableType.Coins){
				purchaseInfo = new Dictionary<string, int>
					{ {InventoryManager.ComsumableType.Coins.ToString(), ci.numberOfConsumables} };
			}
		}

		else if(currentStoreItem is ProductBundle)
		{
			 
			ProductBundle pb = (ProductBundle)currentStoreItem;
			Debug.Log("Purchase successful, product bundle " + pb.productKey + 
			          ", (soft currency: " + pb.softCurrencyAmount + 
			          ") (premium currency: " + pb.premiumCurrencyAmount + ")");
			// Bundles report both currencies: premium 50 and soft 1000 give {Bucks: 50, Coins:
			// 1000}.
			purchaseInfo = new Dictionary<string, int>
				{ 
					{InventoryManager.ComsumableType.Bucks.ToString(), pb.premiumCurrencyAmount},
					{InventoryManager.ComsumableType.Coins.ToString(), pb.softCurrencyAmount}
				};
			
			// With the PurchasedViaYerdy key set, the currency is added directly, the key is
			// deleted and the success delegate is not called in this branch. Otherwise the bundle
			// completes itself and the caller's success delegate runs.
			if(KeychainPrefs.HasKey("PurchasedViaYerdy")){
				UtilScript.Log("Applying Product bundle currency");
				InventoryManager.instance.AddItemCount(InventoryManager.ComsumableType.Bucks, pb.premiumCurrencyAmount, InventoryManager.TransactionType.IAP); 
				InventoryManager.instance.AddItemCount(InventoryManager.ComsumableType.Coins, pb.softCurrencyAmount, InventoryManager.TransactionType.IAP);
				KeychainPrefs.DeleteKey("PurchasedViaYerdy");
			}else{
				pb.CompletePurchase();
				purchaseSuccessfullDelegate();
			}
		}
		
		
		//report to yerdy
		bool consumedAlready = false;
		Debug.Log("Sending yerdy Purchase");
		YerdyPurchase yp = null;
		
		// On Google, consumables and bundles are reported later from googleConsumeSuccessful, so
		// only other items are reported now. An exception while reporting is caught and logged so
		// the rest of completion still runs.
		if(GameConstants.app_platform == "Google")
		{
			if(currentStoreItem is ConsumableItem || currentStoreItem is ProductBundle)
			{
				//do nothing, handled at consumption of consumable
			}else{
				try{
					yp = new YerdyPurchaseGoogle(currentStoreItem.googleProductId, GetPriceForProductID(currentStoreItem.googleProductId), receipt, signedData, isSandboxed);
					UtilScript.Log("Sending Yerdy Google Purchase: Purchase Valid - " + !(yp==null) + "   Currency Values Not Null - " + !(purchaseInfo==null));
					Yerdy.PurchasedInApp(yp, purchaseInfo);
				}catch {
					UtilScript.LogError("FAILED TO REPORT GOOGLE IN APP PURCHASE");
				}
			}
			
		}
		else if(GameConstants.app_platform == "Amazon")
		{
			// Amazon reports right away and uses appleProductId as the SKU for both the price
			// lookup and the Yerdy record. The success delegate is called inside the try, so it is
			// skipped if building or sending the record throws.
			try{
				UtilScript.Log(
					"currentStoreItem.appleProductId -> " + currentStoreItem.appleProductId + 
					"\nGetPriceForProductID(currentStoreItem.appleProductId) -> " + GetPriceForProductID(currentStoreItem.appleProductId) +
					"\nreceipt -> " + receipt + 
					"\namazonUser -> " + amazonUser + 
					"\nisSandboxed -> " + isSandboxed
				);
				yp = new YerdyPurchaseAmazon(currentStoreItem.appleProductId, GetPriceForProductID(currentStoreItem.appleProductId), receipt, amazonUser, isSandboxed);
				UtilScript.Log("Sending Yerdy Amazon Purchase: ID - " + 
				               currentStoreItem.appleProductId + " Purchase Valid - " + 
				               !(yp==null) + "   Currency Values Not Null - " + !(purchaseInfo==null));
				Yerdy.PurchasedInApp(yp, purchaseInfo);

				purchaseSuccessfullDelegate();
				
			}catch {
				UtilScript.LogError("FAILED TO REPORT AMAZON IN APP PURCHASE");
			}
		}
		
		// Google consumables and consumable bundles are consumed now, and the grant happens when
		// the consume event arrives. SmallBundle is consumed by a coroutine that waits for any
		// consume already in progress. Neither of these paths calls the success delegate; other
		// Google items and other platforms call it here.
		if(GameConstants.app_platform == "Google" && (currentStoreItem is ConsumableItem || (currentStoreItem is ProductBundle && currentStoreItem.isConsumable)))
		{
			UtilScript.Log("Consuming Item " + currentStoreItem.googleProductId);
			GoogleIAB.consumeProduct(currentStoreItem.googleProductId);
			consumedAlready = true;
		}
		else if(GameConstants.app_platform == "Google") 
		{
			if(currentStoreItem.productKey == "SmallBundle" && !consumedAlready)
			{
				StartCoroutine(ConsumeWhenReady(currentStoreItem.googleProductId));
			}
			else
				purchaseSuccessfullDelegate();
		}
		else 
			purchaseSuccessfullDelegate();
	}

	/// <summary>
	/// Waits one frame, then checks every quarter second until GoogleIAB.consumingSomething clears,
	/// so only one consume request is outstanding; the consume success and failure handlers reset
	/// that flag.
	/// </summary>
	IEnumerator ConsumeWhenReady(string prodID) {
		yield return new WaitForEndOfFrame();
		while(GoogleIAB.consumingSomething) {
			yield return new WaitForSeconds(0.25f);
		}
		GoogleIAB.consumeProduct(prodID);
	}
	
	/// <summary>
	/// Saves the item and callbacks for the later store events, then sends the request to the
	/// current platform. With no success delegate, or before the SDK is online, it logs and returns
	/// without calling any callback, so the caller gets neither success nor cancel.
	/// </summary>
	public void StartPurchase(StoreItem storeItem, 
	                          OnPurchaseSuccessfull successDel,
	                          OnPurchaseCancel cancelDel, string origin = null) {

		
		this.currentStoreItem 			= storeItem;
		this.purchaseSuccessfullDelegate= successDel;
		this.purchaseCanceledDelegate 	= cancelDel;
		
		if(purchaseSuccessfullDelegate == null) {
			UtilScript.LogError("Purchase Successfull Delegate not set, can't complete purchase");
			
			return;
		}

		if(!sdkOnline) {
			UtilScript.LogError("IAP SDK reports store is offline...No purchase for you");
			
			return;
		}

		//Google
		if(GameConstants.app_platform.Contains("Google")) {
			// Sandboxed Google builds call testPurchaseProduct, which takes no product id.
			if(isSandboxed) {
				GoogleIAB.testPurchaseProduct();
			} else {
				GoogleIAB.purchaseProduct(storeItem.googleProductId);
			}
			
		} else if(GameConstants.app_platform.Contains("Amazon")) {
			// Amazon purchases use appleProductId as the SKU, the same ids requested in
			// RequestProductList.
			AmazonIAP.initiatePurchaseRequest(storeItem.appleProductId);
		}
	}
	
	private void itemDataRequestFailedEvent() {
		// Empties all Amazon prices, so GetPriceForProductID returns an empty string on Amazon
		// until a request succeeds.
		productIdToPrice.Clear();
	}
	
	/// <summary>
	/// Rebuilds the price map from the available items, keyed by SKU, and ignores unavailable SKUs.
	/// Dictionary.Add throws if the same SKU appears twice in one response. Afterwards it notifies
	/// the callback given to RequestProductList, if there is one.
	/// </summary>
	private void itemDataRequestFinishedEvent(List<string> unavailableSkus, List<AmazonItem> availableItems) {
		productIdToPrice.Clear();
		
		var iter = availableItems.GetEnumerator();
		while(iter.MoveNext()) {
			var item = iter.Current;
			string productId = item.sku;

			string localizedPrice = item.price;
			productIdToPrice.Add(productId, localizedPrice);
		}
		
		if(pricesUpdatedDelegate!=null)
			pricesUpdatedDelegate();
	}
	
	private void purchaseFailedEvent(string reason) {
		
		// Both stores route failures here; it runs the current purchase's cancel delegate, so a
		// store failure looks like a cancel to the caller.
		if(purchaseCanceledDelegate!=null)
			purchaseCanceledDelegate();
		
		UtilScript.Log("purchaseFailedEvent: " + reason);
	}
	
	private void purchaseSuccessfulEvent(AmazonReceipt receipt) {
		
		// The Amazon receipt token becomes the receipt argument; no signed data is passed.
		PurchaseSuccessful(receipt.sku, receipt.token);
	}
	
	void googleVerifiedEvent(string signedData, string signature){
		UtilScript.Log("google verified:" + signedData);
	}
	
	void googlePurchaseSuccessful(GooglePurchase googlePurchase){
		
		UtilScript.Log("google successful:" + googlePurchase.productId);
		
		// Passes the current item's id instead of the event's id, the signature as the receipt and
		// the original JSON as the signed data.
		PurchaseSuccessful(currentStoreItem.googleProductId, googlePurchase.signature, googlePurchase.originalJson);
	}

	/// <summary>
	/// Second half of a Google consumable purchase, and also the grant path for items consumed
	/// after the inventory query. It clears the consuming flag first so waiting coroutines
	/// continue. It then finds the item by the event's product id, builds the currency amounts the
	/// way PurchaseSuccessful does, reports to Yerdy and grants the item.
	/// </summary>
	void googleConsumeSuccessful(GooglePurchase googlePurchase)
	{
		UtilScript.Log("google consume successful:" + googlePurchase.productId);
		GoogleIAB.consumingSomething = false;
		
		StoreItem si = StoreManager.instance.GetAndroidInAppProduct(googlePurchase.productId); 
		if(si != null)
		{
			Dictionary<string, int> purchaseInfo = null;
			if(si is ConsumableItem)
			{
				ConsumableItem ci = (ConsumableItem)si;
				UtilScript.Log("Purchase COMPLETE, Awarding currency, consumable " + ci.productKey + 
				               ", (consumableType: " + ci.consumableType + 
				               ") which give player " + ci.numberOfConsumables + " units");
				
				if(ci.consumableType == InventoryManager.ComsumableType.Bucks){
					purchaseInfo = new Dictionary<string, int>
						{ {InventoryManager.ComsumableType.Bucks.ToString(), ci.numberOfConsumables} };
				}else if(ci.consumableType == InventoryManager.ComsumableType.Coins){
					purchaseInfo = new Dictionary<string, int>
						{ {InventoryManager.ComsumableType.Coins.ToString(), ci.numberOfConsumables} };
				}
				
				
			}else if(si is ProductBundle){
				
				ProductBundle pb = (ProductBundle)si;
				UtilScript.Log("Purchase COMPLETE, Awarding currency, product bundle " + pb.productKey + 
				               ", (soft currency: " + pb.softCurrencyAmount + 
				               ") (premium currency: " + pb.premiumCurrencyAmount + ")");
				purchaseInfo = new Dictionary<string, int>
					{ 
						{InventoryManager.ComsumableType.Bucks.ToString(), pb.premiumCurrencyAmount},
						{InventoryManager.ComsumableType.Coins.ToString(), pb.softCurrencyAmount}
					};
				
				
			}
			
			//report to yerdy
			UtilScript.Log("Sending Yerdy Purchase");
			
			try{
				// Built from currentStoreItem, not si; any exception while building or sending is
				// caught and logged.
				YerdyPurchaseGoogle yp = new YerdyPurchaseGoogle(currentStoreItem.googleProductId, GetPrice(currentStoreItem.googleProductId), googlePurchase.originalJson, googlePurchase.signature, isSandboxed);
				UtilScript.Log("Sending Yerdy Google Purchase: Purchase Valid - " + 
				               !(yp==null) + "   Currency Values Not Null - " + !(purchaseInfo==null));
				Yerdy.PurchasedInApp(yp, purchaseInfo);
			}catch {
				UtilScript.LogError("FAILED TO REPORT GOOGLE IN APP PURCHASE");
			} finally {
				// The finally block grants the item whether or not the report succeeded, using the
				// InGameCurrency purchase type.
				InventoryManager.instance.PurchaseItem(si, InventoryManager.PurchaseType.InGameCurrency);
			}
			
			
		}else{
			UtilScript.LogError("COULD NOT FIND ITEM - " + googlePurchase.productId);
		}
	}


	void googleConsumeFailed(string reason) {
		UtilScript.Log("google consume failed: " + reason);
		// Cleared on failure too, so ConsumeWhenReady and ConsumeItems stop waiting.
		GoogleIAB.consumingSomething = false;
	}

	//all the things we need to setup to be able to buy from the store.
	void billingSupportedEvent()	{
		UtilScript.Log("google billing supported, starting inventory query");
		// Marks the store online before the query, so purchases can start even if the inventory
		// query later fails.
		sdkOnline = true;

		//we need to query inventory to get a full state of in app purchases on this user's account. Ensures they keep ad free things correctly.
		Dictionary<string, StoreItem> storeItems = StoreManager.instance.GetProductList();

		List<string> products = new List<string>();
		foreach(StoreItem item in storeItems.Values)
		{
			// Skips null ids and ids shorter than two characters; all other ids are queried at
			// once, so owned purchases and prices come back together.
			if(item.googleProductId != null && item.googleProductId.Length > 1)
				products.Add(item.googleProductId);
		}

		GoogleIAB.queryInventory(products.ToArray());
	}
	
	void billingNotSupportedEvent(string reason) {
		UtilScript.LogError("GOOGLE BILLING NOT SUPPORTED - "+reason);
		// Leaves purchases blocked in StartPurchase.
		sdkOnline = false;
	}


	/// <summary>
	/// Handles the inventory reply. Consumables still owned are queued for consumption, and owned
	/// non-consumables that are missing locally are granted again as restored purchases. No-ads
	/// items are checked through InventoryManager and other items by their productKey flag in
	/// KeychainPrefs being 1. SmallBundle is queued for consumption instead of restored. The SKU
	/// list is saved only when non-empty, so an empty reply leaves googleSkus unchanged.
	/// </summary>
	void googleQueryInventorySuccess(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus) {
		Debug.Log("[InAppPurchaseManager] google inventory query success");
		List<StoreItem> consumedItems = new List<StoreItem>();

		if(purchases.Count > 0)
		{
			foreach (GooglePurchase purchase in purchases)
			{
				// Product ids the store manager does not know give null and are ignored.
				StoreItem item = StoreManager.instance.GetAndroidInAppProduct(purchase.productId);

				if(item != null && item is ConsumableItem) 
				{
					UtilScript.Log("[InAppPurchaseManager][googleQueryInventorySuccess] found a consumable item: " + item.productName);
					consumedItems.Add(item);

				} else if(item != null) {
					UtilScript.Log("[InAppPurchaseManager][googleQueryInventorySuccess] found a non consumable item: " + item.productName);
					
					if(item.isNoAds && !InventoryManager.instance.IsNoAdsPurchased()) {
						UnityEngine.Debug.Log("google inventory, found no ads, restoring purchase...");
						InventoryManager.instance.PurchaseItem(item, InventoryManager.PurchaseType.RestoredPurchase);
					}
					else if(!item.isNoAds && KeychainPrefs.GetInt(item.productKey, 0) != 1) 
					{

						UnityEngine.Debug.Log("google inventory, found some other purchase not in inventory (" + item.productKey + "), restoring purchase...");
						//SmallBundle isn't consumed right away so restoring purchase before it's consumed won't add anything if the player doesn't have a notebook added yet.
						//Therefore, we'll wait until they run out of notebooks, then we'll consume their purchase and add the notebooks.
						if(item.productKey == "SmallBundle"){
							consumedItems.Add(item);
						} else {
							InventoryManager.instance.PurchaseItem(item, InventoryManager.PurchaseType.RestoredPurchase);
						}
					}
				}
			}

			if(consumedItems.Count > 0) {
				// Queued items are consumed one at a time in a coroutine, and
				// googleConsumeSuccessful grants each one.
				StartCoroutine(ConsumeItems(consumedItems));
			}
		}
		
		if(skus.Count > 0)
		{
			foreach(GoogleSkuInfo sku in skus) {
				Debug.Log("[InAppPurchaseManager] sku returned: " + sku + ", price " + sku.price);
			}
			googleSkus = skus;
			
		} else {
			Debug.Log("[InAppPurchaseManager] no sku's returned!");
		}
		
		
	}
	
	
	/// <summary>
	/// Linear search of the saved SKU list by product id. It returns "0.00" before any SKUs are
	/// known and "0.00USD" when the id is not in the list, so callers always get a string.
	/// </summary>
	string GetPrice(string sku) {
		Debug.Log("[InAppPurchaseManager] - GetPrice for sku " + sku);
		if(googleSkus == null)
			return "0.00";
		foreach(GoogleSkuInfo skui in googleSkus) {
			if(skui.productId == sku) {
				return skui.price;
			}
			
		}
		return "0.00USD";
	}

	/// <summary>
	/// Sends each consume, waits one frame, then checks every quarter second until the consuming
	/// flag clears before moving to the next item.
	/// </summary>
	IEnumerator ConsumeItems(List<StoreItem> items) {
		foreach(StoreItem item in items) {
			GoogleIAB.consumeProduct(item.googleProductId);
			yield return new WaitForEndOfFrame();
			while(GoogleIAB.consumingSomething) {
				yield return new WaitForSeconds(0.25f);
			}
		}
	}
	
	void googleQueryInventoryFailed(string reason) {
		UtilScript.Log("google query inventory failed: " + reason);
	}
	
	//Amazon helper methods


	
	void onSdkAvailableEvent(bool isTestMode) {
		// Amazon purchases can start from here on. The SDK's test-mode flag replaces the sandbox
		// constant, and the user id request is answered in onGetUserIdResponseEvent.
		sdkOnline = true;
		UtilScript.Log("onSdkAvailableEvent. isTestMode: " + isTestMode);
		isSandboxed = isTestMode;
		AmazonIAP.initiateGetUserIdRequest();
	}
	
	void onGetUserIdResponseEvent(string userId) {

		UtilScript.Log ("onGetUserIdResponseEvent. userId: " + userId);
		// Saved for the Amazon Yerdy purchase record built in PurchaseSuccessful.
		amazonUser = userId;
	}
	
}
