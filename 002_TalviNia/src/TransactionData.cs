/*
 * A persisted list of store transactions, each with its state stored as an integer. Adding or
 * updating an entry marks the list dirty, and AttemptSave writes through PersistenceManager only
 * when it is dirty. Loading appends entries rebuilt from a dictionary whose storedTransactions key
 * holds an array of per-transaction dictionaries. CheckForUnfinishedTransactions hands the first
 * Succeeded entry to StoreManager for revalidation.
 */
using System.Collections.Generic;
using TalviNia;
using UnityEngine;

public class StoredTransaction
{
	public string itemId;
	public string productId;
	public string transactionId;
	public string transactionReceipt;
	/// <summary>
	/// Stored as an int so it maps to a plain serialized number; the constructor casts the
	/// StoredTransactionState into it.
	/// </summary>
	public int transactionState;
	
	public StoredTransaction(string _itemId, string _productId, string _transactionId, string _transactionReceipt, StoredTransactionState _transactionState)
	{
		itemId = _itemId;
		productId = _productId;
		transactionId = _transactionId;
		transactionReceipt = _transactionReceipt;
		transactionState = (int)_transactionState;
	}
}


public class TransactionData : PersistenceManager.IPersistentDataObject
{
	public List<StoredTransaction> storedTransactions;
	bool dirty = false;
	/// <summary>
	/// Gates the debug logging; nothing here sets it to true.
	/// </summary>
	bool verbose = false;

	public TransactionData()
	{
		storedTransactions = new List<StoredTransaction>();
	}
	
	
	public void AddTransaction(StoredTransaction newTransaction)
	{
		storedTransactions.Add( newTransaction );
		dirty = true;
		if (verbose) Debug.Log("StoredTransationData: Added item " + newTransaction.itemId);
	}

	/// <summary>
	/// Changes only the first entry with a matching transactionId and returns true. A false result
	/// means no entry had that ID and nothing was marked dirty.
	/// </summary>
	public bool UpdateTransaction( string transactionId, StoredTransactionState newState )
	{
		int len = storedTransactions.Count;
		for (int i = 0; i < len; ++i)
		{
			StoredTransaction trans = storedTransactions[i];
			if (trans.transactionId == transactionId)
			{
				if (verbose) Debug.Log("Updating transaction from " + (StoredTransactionState)trans.transactionState + " to " + newState);
				trans.transactionState = (int)newState;
				dirty = true;
				return true;
			}
		}
		if (verbose) Debug.Log("UpdateTransaction: Failed to find requested transaction");
		return false;
	}

	/// <summary>
	/// Starts revalidation for just the first Succeeded entry and returns true; the caller has to
	/// call again, for instance from the completion callback, to reach later ones.
	/// </summary>
	public bool CheckForUnfinishedTransactions( StoreCallbacks.RevalidationCompleteCallback revalidationCompleteCallback )
	{
		int len = storedTransactions.Count;
		for (int i = 0; i < len; ++i)
		{
			StoredTransaction trans = storedTransactions[i];
			if (trans.transactionState == (int)StoredTransactionState.Succeeded)
			{
				StoreManager.Instance.RevalidateTransaction( trans, revalidationCompleteCallback );
				return true;
			}
		}
		return false;
	}
	
	
	public void OnLoadPersistentData(object data, int version)
	{
		// A null or non-dictionary payload leaves the list unchanged; the version argument is not
		// read.
		Dictionary<string, object> rootData = data as Dictionary<string, object>;

		if (verbose) Debug.Log("Loading transaction data");
		if (rootData != null)
		{

			// Loaded entries are appended to what the list already holds, and loading does not set
			// dirty, so an AttemptSave straight after a load writes nothing.
			object[] subStack = rootData["storedTransactions"] as object[];


			int stackLength = subStack.Length;
			if (verbose) Debug.Log("Found transaction dictionary with " + stackLength + " entries");
			for (int i = 0; i < stackLength; ++i)
			{
				object subData = subStack[i];
				Dictionary<string, object> subDict = subData as Dictionary<string,object>;


				string itemId = System.Convert.ToString(subDict["itemId"]);
				string productId = System.Convert.ToString(subDict["productId"]);
				string transactionId = System.Convert.ToString(subDict["transactionId"]);
				string receipt = System.Convert.ToString(subDict["transactionReceipt"]);
				// Convert.ToInt32 accepts whatever numeric type the deserializer produced, such as
				// a long or a double, before the value is cast back to StoredTransactionState.
				int transactionState = System.Convert.ToInt32(subDict["transactionState"]);
				
				if (verbose) Debug.Log("Found stored transaction " + i + ": " + (StoredTransactionState)transactionState);
				StoredTransaction trans = new StoredTransaction(itemId, productId, transactionId, receipt, (StoredTransactionState)transactionState);
				storedTransactions.Add(trans);
			}
		}
	}
	
	public void AttemptSave()
	{
		if( dirty )
		{
			if (verbose) Debug.Log("Saving TransactionData. Number of transactions: " + storedTransactions.Count);
			// The object written is GameManager.Instance.SavedData.StoredTransactionData, saved as
			// Transactions.dat under the persistence path; dirty is cleared afterwards.
			PersistenceManager.Instance.SaveObject(PersistenceManager.Instance.GetPath() +  "Transactions" + ".dat", GameManager.Instance.SavedData.StoredTransactionData);
			dirty = false;
		}
	}
}
