/*
 * Simulates a store in the editor. Product info is built from every Wargear with a nonzero cash
 * price and handed back after a 2.5 second coroutine wait. Purchases report success one frame
 * later, while consume and restore report success at once. PurchaseProduct also records an
 * in-progress StoredTransaction in the saved data and saves it. Revalidation spans two calls:
 * RevalidateTransaction stores the item id and completion callback, and SetPurchaseCallback later
 * replays the purchase for that id and fires the completion callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rules;
using UnityEngine;
using TalviNia;

public class EditorStore : StoreCallbacks 
{		
	/// <summary>
	/// Deadline shared by all running FakeWait coroutines, so a second request made before it
	/// passes delays the first request's callback too.
	/// </summary>
	private float m_WaitTime;
	private float m_purchaseTime;

	private SetupForRevalidationCallback setupForRevalidationCallback;
	private RevalidationCompleteCallback revalidationCompleteCallback;
	private string validatingItemId;
		
	public override void Initialize() {
	}
	
	public override void Destroy() {	
	}
	
	public override bool CanMakePayments() {
		return true;
	}
	
	public override bool HasProductInventory(string productID) {
		return false;
	}
	
	public override void RequestProductInfo(string[] productIdentifiers, RequestProductInfoCallback callback) {
		List<Wargear> gearlist = RulesManager.Instance().GetAllOfType<Wargear>();
		List<StoreManager.StoreProduct> products = new List<StoreManager.StoreProduct>();
		
		foreach (Wargear gear in gearlist) {
			// Unpriced gear is skipped; a cashprice of 4.99 gives identifier name.ToLower(), cost
			// 4.99 and price "4.99元".
			if (gear.cashprice != 0.0f) {
				StoreManager.StoreProduct product = new StoreManager.StoreProduct();
				product.identifier = gear.name.ToLower();
				product.cost = gear.cashprice;
				product.price = string.Empty + gear.cashprice.ToString() + "元";
				product.currencyCode = "SIM";
				
				products.Add(product);
			}
		}
		
		m_WaitTime = Time.time+2.5f;
		StartCoroutine(FakeWait (callback, products));			
	}
	
	public System.Collections.IEnumerator FakeWait(RequestProductInfoCallback callback, List<StoreManager.StoreProduct> products) {
		// Checked once per frame, so the callback fires on the first end of frame at or after the
		// deadline.
		while (Time.time < m_WaitTime) {
			yield return new WaitForEndOfFrame();			
		}
		callback(products);
		yield return null;
	}
	
	public override void PurchaseProduct(string uniqueid, PurchaseProductCallback callback) {
		Debug.Log ("here to store");
		m_purchaseTime = Time.time+2.5f;
		StartCoroutine(FakePurchase (uniqueid, callback));
		// FakePurchase yields before calling back, so this transaction is added and saved before
		// the purchase callback runs.
		StoredTransaction trans = new StoredTransaction(uniqueid, string.Empty, uniqueid, string.Empty, StoredTransactionState.InProgress);
		Singleton<GameManager>.Instance.SavedData.StoredTransactionData.AddTransaction(trans);
		Singleton<GameManager>.Instance.SavedData.StoredTransactionData.AttemptSave();		
	}
	
	public System.Collections.IEnumerator FakePurchase(string uniqueid, PurchaseProductCallback callback) {		
		yield return null;
		callback(uniqueid, StoreManager.PurchaseState.Successful);
		Singleton<GameManager>.Instance.SavedData.StoredTransactionData.AttemptSave();
		yield return null;
	}
	
	public override void ConsumeProduct(string uniqueid, ConsumeProductCallback callback) {
		callback(uniqueid, true);
	}
	
	public override void RestoreAllPurchases(string[] productIdentifiers, PurchaseProductCallback callback, AllProductsRestoredCallback callback2) {
		//there is nothing to do in the simulator to restore purchases - just set them up with what's in the GameManager's savedata
		callback(string.Empty, StoreManager.PurchaseState.Successful);		
	}
	
	public override string GetPaymentProvider() {
		return "UnityEditor";
	}
	
	public override void InitializeTransactionDataCallbacks(StoreTransactionDataCallback storeCallback, UpdateTransactionDataCallback updateCallback, SaveTransactionDataCallback saveCallback, SetupForRevalidationCallback revalidationCallback) {
		// Only the revalidation hook is kept; the other three callbacks are ignored here.
		setupForRevalidationCallback = revalidationCallback;
	}
	
	public override void RevalidateTransaction(StoredTransaction trans, RevalidationCompleteCallback callback) {
		Debug.Log ("Found an unfinished transaction! Revalidating...");
		
		validatingItemId = trans.itemId;
		
		setupForRevalidationCallback(trans.itemId);
		
		revalidationCompleteCallback = callback;		
	}
	
	public override void SetPurchaseCallback(PurchaseProductCallback callback) {
		// Depends on RevalidateTransaction having set validatingItemId and
		// revalidationCompleteCallback; completion fires now, a frame before the purchase
		// callback.
		PurchaseProduct (validatingItemId, callback);
		revalidationCompleteCallback();
	}
}
