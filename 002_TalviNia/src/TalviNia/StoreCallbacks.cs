/*
 * Abstract contract for a platform store backend that StoreManager drives. A backend initializes
 * and tears down, reports whether payments are possible, fetches product info, purchases, consumes
 * and restores products, and reports inventory and its payment provider. Results come back through
 * the delegate types declared here rather than through return values. Transaction persistence
 * hooks, revalidation and a standing purchase callback are optional and default to doing nothing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNia
{
	public abstract class StoreCallbacks : MonoBehaviour
	{
		public delegate void RequestProductInfoCallback(List<StoreManager.StoreProduct> products);
		public delegate void PurchaseProductCallback(string uniqueID, StoreManager.PurchaseState response);
		public delegate void ConsumeProductCallback(string uniqueID, bool consumed);
		public delegate void AllProductsRestoredCallback(StoreManager.PurchaseState state);
		public delegate void StoreTransactionDataCallback(StoredTransaction trans);
		public delegate void UpdateTransactionDataCallback(string transactionId, StoredTransactionState newState);
		public delegate void SetupForRevalidationCallback(string itemId);
		public delegate void SaveTransactionDataCallback();
		public delegate void RevalidationCompleteCallback();
		
		public abstract void Initialize();
		public abstract void Destroy();
		
		public abstract bool CanMakePayments();
		public abstract void RequestProductInfo(string[] productIdentifiers, RequestProductInfoCallback callback);
		public abstract void PurchaseProduct(string uniqueid, PurchaseProductCallback callback);
		public abstract void ConsumeProduct(string uniqueid, ConsumeProductCallback callback);
		public abstract void RestoreAllPurchases(string[] productIdentifiers, PurchaseProductCallback callback, AllProductsRestoredCallback allProductsRestoredCB);
		public abstract string GetPaymentProvider();

		public abstract bool HasProductInventory( string productId );

		/// <summary>
		/// The default discards the four callbacks, so a backend that does not override this never
		/// calls them.
		/// </summary>
		public virtual void InitializeTransactionDataCallbacks(StoreTransactionDataCallback storeCallback, UpdateTransactionDataCallback updateCallback, SaveTransactionDataCallback saveCallback, SetupForRevalidationCallback revalidateCallback)
		{}
		public virtual void RevalidateTransaction( StoredTransaction trans, RevalidationCompleteCallback callback )
		{}
		/// <summary>
		/// With this default, StoreManager.SetPurchaseCallback still stores the game callback, but
		/// the backend never uses the forwarder it is given.
		/// </summary>
		public virtual void SetPurchaseCallback( PurchaseProductCallback callback )
		{
			//No-op
		}
	
		
		

		
	}
}
