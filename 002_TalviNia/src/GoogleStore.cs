using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using TalviNia;
/// <summary>
/// Bridge-pattern for the Google Store.  Handles the Callbacks from Google, and just implements visitor pattern to
/// convert generated responses to the GoogleStoreCallback interface's types
/// </summary>
public class GoogleStore : TalviNia.StoreCallbacks
{	
	private bool bVerbose = true;

	RequestProductInfoCallback m_productInfoCallback;
	PurchaseProductCallback m_purchaseProductCallback;
	ConsumeProductCallback m_consumeProductCallback;
	AllProductsRestoredCallback m_allProductsRestoredCallback;
	// The last purchase which was being attempted, required for purchase response from google server
	private GooglePurchase mPurchaseCache;
	private bool m_bBillingIsSupported = false;
	private string m_publicKey;
	private List<GooglePurchase> m_purchases;
	private List<GoogleSkuInfo> m_skuInfos;
	private List<StoreManager.StoreProduct> m_products;
	
	/// <summary>
	/// Register all required callbacks
	/// </summary>
	private void RegisterCallbacks()
	{		
		if (bVerbose) {
			Debug.Log("Enabling Google Store Callbacks");
		}
		
		GoogleIABManager.billingSupportedEvent += billingSupportedCallback;
		GoogleIABManager.billingNotSupportedEvent += billingNotSupportedCallback;
		GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededCallback;
		GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedCallback;
		GoogleIABManager.purchaseSucceededEvent += purchaseSucceededAccordingToClient;
		GoogleIABManager.purchaseFailedEvent += purchaseFailed;
		GoogleIABManager.consumePurchaseSucceededEvent += consumeSucceeded;
		GoogleIABManager.consumePurchaseFailedEvent += consumeFailed;
	}
	
	private void RemoveCallbacks()
	{
		GoogleIABManager.billingSupportedEvent -= billingSupportedCallback;
		GoogleIABManager.billingNotSupportedEvent -= billingNotSupportedCallback;
		GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededCallback;
		GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedCallback;
		GoogleIABManager.purchaseSucceededEvent -= purchaseSucceededAccordingToClient;
		GoogleIABManager.purchaseFailedEvent -= purchaseFailed;
		GoogleIABManager.consumePurchaseSucceededEvent -= consumeSucceeded;
		GoogleIABManager.consumePurchaseFailedEvent -= consumeFailed;
	}
	
	/// <summary>
	/// Cause the GoogleIAB manager to exist, and set up callbacks
	/// </summary>
	public override void Initialize()
	{
		if (UnityEngine.Object.FindObjectOfType(typeof(GoogleIABManager)) == null) 
		{
			if (bVerbose) {
				Debug.Log ("Creating GoogleIABManager");
			}
			
			Prime31.AbstractManager.initialize(typeof(GoogleIABManager));	
			if (m_publicKey != null) {
				RegisterCallbacks();
				GoogleIAB.init( m_publicKey );
			}
			else if (bVerbose) {
				Debug.LogWarning("Public Key has not been set, GoogleStore is not initialized");
			}
		}
	}
	
	/// <summary>
	/// Clean up callbacks
	/// </summary>
	public override void Destroy()
	{
		RemoveCallbacks();
	}
	
	/// <summary>
	/// Returns true if the current platform supports IAP and the user has not disabled payments.
	/// On iOS this returns if the canMakePayments property is true:
	/// https://developer.apple.com/library/ios/#documentation/StoreKit/Reference/SKPaymentQueue_Ref/Reference/Reference.html#//apple_ref/occ/instm/SKPaymentQueue/canMakePayments
	/// </summary>
	public override bool CanMakePayments()
	{
		return m_bBillingIsSupported;
	}

	/// <summary>
	/// provide product inforation to the client app
	/// </summary>
	/// <param name='productIdentifiers'>
	/// Product identifiers.
	/// </param>
	/// <param name='callback'>
	/// Callback to be called when the product info is available
	/// </param>
	public override void RequestProductInfo( string[] productIdentifiers, RequestProductInfoCallback callback )
	{
		m_productInfoCallback = callback;
		if (!queryInventory(productIdentifiers)) {
			m_productInfoCallback(skuInfoToProductInfo(m_skuInfos));
		}
	}

	/// <summary>
	/// will be called by the client app to purchase the specified product
	/// </summary>
	/// <param name='uniqueid'>
	/// Uniqueid, query around the properties of the Skuinfo returned by 'RequestProductInfo', for string to find unique Id's
	/// </param>
	public override void PurchaseProduct( string uniqueid, PurchaseProductCallback callback )
	{
		m_purchaseProductCallback = callback;
		// Product ids are lowercased here and in every query, so stored ids compare in lower case.
		GoogleIAB.purchaseProduct(uniqueid.ToLower());
	}
	
	/// <summary>
	/// will be called by the client app to consume the specified product
	/// this is part of google product restore system.
	/// </summary>
	/// <param name="uniqueid">
	/// A <see cref="System.String"/>
	/// </param>
	/// <param name="callback">
	/// A <see cref="ConsumptionCallback"/>
	/// </param>
	public override void ConsumeProduct( string uniqueid, ConsumeProductCallback callback )
	{
		m_consumeProductCallback = callback;
		GoogleIAB.consumeProduct(uniqueid.ToLower());
	}
	
	/// <summary>
	/// This method will handle the process of restoring production
	/// 
	/// </summary>
	/// <param name="productIdentifiers">
	/// A <see cref="System.String[]"/>
	/// </param>
	/// <param name="callback">
	/// A <see cref="PurchaseProductCallback"/>
	/// </param>
	/// <param name="allProductsRestoredCB">
	/// A <see cref="AllProductsRestored"/>
	/// </param>
	public override void RestoreAllPurchases( string[] productIdentifiers, PurchaseProductCallback callback, AllProductsRestoredCallback allProductsRestoredCB)
	{
		m_purchaseProductCallback = callback;
		m_allProductsRestoredCallback = allProductsRestoredCB;
		if (!queryInventory(productIdentifiers))
			m_allProductsRestoredCallback(StoreManager.PurchaseState.Successful);
	}
	
	/// <summary>
	/// return a string specifying the payment provider so we can specify different url's to send the transaction data to
	/// </summary>
	public override string GetPaymentProvider()
	{
		return "GoogleStore";
	}
	
	/// <summary>
	/// Needs a completed inventory query first, since m_purchases is null until then.
	/// </summary>
	public override bool HasProductInventory(string productId)
	{		
		productId = productId.ToLower();

		int i = m_purchases.Count - 1;
		while(i > -1) 
		{	
			if(m_purchases[i].productId == productId)
			{
				return true;
			}
			--i;
		}
		return false;
	}
	
	/// <summary>
	/// Sets the google publicKey
	/// </summary>
	public void SetPublicKey(string publicKey)
	{
		// m_bBillingIsSupported is only set by Google's callback, so the key can change until
		// billing has been confirmed.
		if (! m_bBillingIsSupported)
		{
			m_publicKey = publicKey;
			if (bVerbose) {
				Debug.Log("GoogleStore Public Key: " + publicKey);
			}
		}
		else if (bVerbose) {
			Debug.LogWarning("Attempting to set Public Key but GoogleStore already initialized with another key");
		}
	}
	
	//the private member functions will be intended for the functions here:
	//member functions
	private bool queryInventory(string[] productIdentifiers) { 
		if ((m_purchases != null) && (m_skuInfos != null)) {
			return false;
		}
			
		int i = productIdentifiers.Length - 1; 
		while(i > -1)
		{
			productIdentifiers[i] = productIdentifiers[i].ToLower();
			--i;
		}
		
		GoogleIAB.queryInventory(productIdentifiers);		
		return true;
	}
	
	//private helper functions
	/// <summary>
	/// Handles the google callbacks and process them into the correct response specified in the
	/// the Callback interface
	/// </summary>
	private void billingSupportedCallback() {
		m_bBillingIsSupported = true;
	}
	
	private void billingNotSupportedCallback(string reason) {
		if (bVerbose) {
			Debug.LogWarning("Google Store Billing is not Supported:" + reason);
		}
	}
	
	private void queryInventorySucceededCallback(List<GooglePurchase> purchases, List<GoogleSkuInfo> skuInfos){
		if (bVerbose) {
			Debug.Log("queryInventory Succeeded Event. total products received: " + skuInfos.Count);
		}
		m_purchases = purchases;
		if (bVerbose) {
			int i = m_purchases.Count - 1;
			while(i > -1)
			{
				Debug.Log("GoogleStore Inventory:" + m_purchases[i].productId);
				--i;
			}
		}
		m_skuInfos = skuInfos;
		
		m_products = skuInfoToProductInfo(m_skuInfos);
		m_productInfoCallback(m_products);
	}
	
	private void queryInventoryFailedCallback(string reason) {
		if (bVerbose) {
			Debug.LogWarning("Query Inventory Failed: " + reason);
		}
		m_productInfoCallback(null);
	}
	
	/// <summary>
	/// The client's success is not final; the result comes from the server confirmation handler.
	/// </summary>
	private void purchaseSucceededAccordingToClient(GooglePurchase purchase) 
	{
		if (bVerbose) {
			Debug.Log("Purchase Succeeded According to Client:" + purchase);
		}
		mPurchaseCache = purchase;
		Singleton<OnlineManager>.Instance.ConfirmGooglePurchase(mPurchaseCache, handleServerPurchaseConfirmation);
	}
	
	private void handleServerPurchaseConfirmation(object response, int error)
	{
		if (bVerbose) {
			Debug.Log("handleServerPurchaseConfirmation");
		}
		// A null response makes no callback at all, so the purchase callback never fires.
		Dictionary<string, object> dict = (Dictionary<string, object>)response;
		if(dict != null) {
			if(dict.ContainsKey("CurrencyCode") && dict.ContainsKey("CurrencyValue")) {
				if (bVerbose) {
					Debug.Log ("GoogleStore - Returned " + dict["CurrencyCode"] + " Price:" + dict["CurrencyValue"].ToString());
				}
				
				// The server's currency and price replace the Google values whether or not the
				// server accepted the purchase.
				int i = m_products.Count - 1;
				//set the currency value, regardless of the success of purchasing with client
				while(i > -1) 
				{
					if (m_products[i].identifier == mPurchaseCache.productId) 
					{
						m_products[i].currencyCode = (string)dict["CurrencyCode"];
						m_products[i].cost = Convert.ToSingle(dict["CurrencyValue"]);
					}
					--i;
				}
			} else {
				if (bVerbose) {
					Debug.Log("GoogleStore - No Currency Code Price");
				}
			}
			
			// Only result 1 counts as success; a missing key or any other value is a failure.
			if(dict.ContainsKey("result") && Convert.ToInt32(dict["result"]) == 1) {
				m_purchaseProductCallback(mPurchaseCache.productId, StoreManager.PurchaseState.Successful);
			} else {
				m_purchaseProductCallback(mPurchaseCache.productId, StoreManager.PurchaseState.Failed);
			}
		}
	}
	
	private void purchaseFailed( string reason )
	{
		// Matched on Google's reason text. Failure callbacks send an empty product id.
		if (reason.Contains("Item Already Owned")) {
			if (bVerbose) {
				Debug.Log("Purchase Already Owned:" + reason);
			}
			m_purchaseProductCallback(string.Empty, StoreManager.PurchaseState.AlreadyOwned);
		} else {
			if (bVerbose) {
				Debug.LogWarning("Purchase Failed: " + reason);	
			}
			m_purchaseProductCallback(string.Empty, StoreManager.PurchaseState.Failed);
		}
	}
	
	private void consumeSucceeded( GooglePurchase purchase )
	{
		if (bVerbose) {
			Debug.Log ("Purchase Successfully Consumed:" + purchase.productId);
		}
		m_consumeProductCallback(purchase.productId, true);
		int i = m_purchases.Count - 1;
		while(i > -1) 
		{
			if (m_purchases[i].productId == purchase.productId) 
			{
				// Only the last matching record is removed.
				m_purchases.RemoveAt(i);
				if (bVerbose) {
					Debug.Log ("Removed " + purchase.productId);
				}
				break;
			}
			--i;
		}
	}
	private void consumeFailed( string reason )
	{
		if (bVerbose) {
			Debug.LogWarning( "Consume Failed:" + reason );
		}
		m_consumeProductCallback(string.Empty, false);
	}
	
	//private helper functions
	private List<StoreManager.StoreProduct> skuInfoToProductInfo(List<GoogleSkuInfo> skuInfos) {
		List<StoreManager.StoreProduct> products = new List<StoreManager.StoreProduct>();
		foreach (GoogleSkuInfo skuInfo in skuInfos) 
		{
			Debug.Log(skuInfo.ToString() + "\n");
			StoreManager.StoreProduct product = new StoreManager.StoreProduct();
			product.identifier = skuInfo.productId;
			product.price = skuInfo.price;
			product.cost = parsePriceToFloat(skuInfo.price);
			// The currency is always reported as USD, whatever the SKU price string shows.
			product.currencyCode = "USD";
			products.Add (product);
		}
		
		return products;
	}
	
	/// <summary>
	/// parse the string into a float
	/// </summary>
	/// <param name="price">
	/// A <see cref="System.String"/>
	/// </param>
	/// <returns>
	/// A <see cref="System.Single"/>
	/// </returns>
	
	private float parsePriceToFloat(string price) {

		// Keeps only digits, '.' and ','. Example: "$7,50" becomes "7,50" and then "7.50" below,
		// giving 7.5. "$1,299" keeps its comma, and how float.Parse reads it depends on the
		// current culture.
		Regex r = new Regex( "[^\\d\\.\\,]" );
		string strippedPrice = r.Replace( price, string.Empty );		
       
		// google price string could be $7,50, $7.50, or possible something international.  Make sure to convert the ',' to '.' if it's last in the string
		int lastCommaIndex = strippedPrice.LastIndexOf(',');
		
		// we'll do a simple check to make sure that there's 2 characters after the ','
		if ((lastCommaIndex != -1) && (strippedPrice.Length - 1 - lastCommaIndex == 2)) {
			char[] strippedChars = strippedPrice.ToCharArray();
			strippedChars[lastCommaIndex] = '.';
			strippedPrice = new string(strippedChars);
		}
		
		// Throws if nothing usable is left, for example an empty string.
		return float.Parse(strippedPrice);
	}
}
