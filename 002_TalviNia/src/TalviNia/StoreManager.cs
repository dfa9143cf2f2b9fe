/*
 * Singleton front end over one StoreCallbacks backend. Initialize must run before any other call
 * that uses the backend: it stores and initializes the backend, then requests product info when
 * payments are allowed and otherwise reports no products. The result fills the product cache and
 * fires the products-initialized callback with the count. Purchase, restore and
 * SetPurchaseCallback keep a single game callback and give the backend PurchaseProductCB, which
 * forwards to it. Consume, revalidation and the transaction hooks pass straight through to the
 * backend.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNia
{
	public class StoreManager : Singleton<StoreManager>
	{
		public delegate void ProductsInitializedCallback(int numProductsFound);
		public delegate void PurchaseProductCallback(string uniqueid, PurchaseState response);
		public delegate void SetupStoreCallback(ProductsInitializedCallback callback);
	
		public enum PurchaseState
		{
			Successful,
			Failed,
			Cancelled,
			AlreadyOwned
		};
		
		public class StoreProduct
		{
			public string identifier;
			public string currencyCode;
			public string price;
			public float cost;			
		}


		private StoreCallbacks m_storeCallbacks = null;
		private List<StoreProduct> m_availableProducts = null;
		private PurchaseProductCallback m_purchaseProductCallback = null;
		private ProductsInitializedCallback m_productsInitializedCallback = null;



		public void Setup(SetupStoreCallback callback, ProductsInitializedCallback productsCB)
		{
			// Hands the products callback to a caller-supplied setup routine and does nothing
			// else.
			callback(productsCB);
		}


		public void Initialize(StoreCallbacks storeCallbacks, string[] productIdentifiers, ProductsInitializedCallback callback)
		{
			m_storeCallbacks = storeCallbacks;
			m_productsInitializedCallback = callback;

			// The backend is initialized before CanMakePayments queries it.
			m_storeCallbacks.Initialize();

			if (CanMakePayments())
			{
				m_storeCallbacks.RequestProductInfo(productIdentifiers, RequestProductInfoCB);
			}
			else
			{
				// Without payments, the cache becomes an empty list rather than null, and the
				// callback receives 0.
				RequestProductInfoCB(null);
			}
		}

		public void InitializeTransactionDataCallbacks(StoreCallbacks.StoreTransactionDataCallback storeCallback, StoreCallbacks.UpdateTransactionDataCallback updateCallback, StoreCallbacks.SaveTransactionDataCallback saveCallback, StoreCallbacks.SetupForRevalidationCallback revalidationCallback)
		{
			m_storeCallbacks.InitializeTransactionDataCallbacks(storeCallback, updateCallback, saveCallback, revalidationCallback);
		}
		public void SetPurchaseCallback(PurchaseProductCallback callback)
		{
			m_purchaseProductCallback = callback;
			m_storeCallbacks.SetPurchaseCallback(PurchaseProductCB);
		}
		public void RevalidateTransaction(StoredTransaction trans, StoreCallbacks.RevalidationCompleteCallback revalidationCompleteCallback)
		{
			m_storeCallbacks.RevalidateTransaction(trans, revalidationCompleteCallback);
		}

		public void CleanUp()
		{
			m_storeCallbacks.Destroy();
		}



		public bool CanMakePayments()
		{
			return m_storeCallbacks.CanMakePayments();
		}


		public StoreProduct GetProductInfo(string productID)
		{
			foreach (StoreProduct item in m_availableProducts)
			{
				// Compares against the lowercased ID, so "Gold_Pack" finds a product only if its
				// stored identifier is "gold_pack"; no match logs an error and returns null.
				if (item.identifier.Equals(productID.ToLower()))
				{
					return item;
				}
			}

			Debug.LogError("There is no store data for item : " + productID);
			return null;
		}
		
		
		
		
		
		
		public void PurchaseProduct(string uniqueid, PurchaseProductCallback callback)
		{
			// Only one purchase callback is held, so a later purchase, restore or
			// SetPurchaseCallback replaces it, and results for an earlier request then reach the
			// newest callback.
			m_purchaseProductCallback = callback;
			m_storeCallbacks.PurchaseProduct(uniqueid, PurchaseProductCB);
		}


		public void ConsumeProduct(string uniqueid, StoreCallbacks.ConsumeProductCallback callback)
		{
			m_storeCallbacks.ConsumeProduct(uniqueid, callback);
		}


		public void RestoreAllProductPurchases(string[] productIdentifiers, PurchaseProductCallback callback, StoreCallbacks.AllProductsRestoredCallback allProductsCB)
		{
			m_purchaseProductCallback = callback;
			// Per-product results go through the forwarder, while allProductsCB goes to the
			// backend unchanged.
			m_storeCallbacks.RestoreAllPurchases(productIdentifiers, PurchaseProductCB, allProductsCB);
		}


		public string GetPaymentProvider()
		{
			return m_storeCallbacks.GetPaymentProvider();
		}

		public bool HasProductInventory( string productId ) 
		{
			return m_storeCallbacks.HasProductInventory( productId );
		}



		//Callbacks

		private void RequestProductInfoCB(List<StoreProduct> products)
		{
			if (products != null)
			{
				m_availableProducts = products;
				m_productsInitializedCallback(products.Count);
			}
			else
			{
				m_availableProducts = new List<StoreProduct>();
				m_productsInitializedCallback(0);
			}
		}

		private void PurchaseProductCB(string uniqueid, PurchaseState response)
		{
			m_purchaseProductCallback(uniqueid, response);
		}

		
	}
}
