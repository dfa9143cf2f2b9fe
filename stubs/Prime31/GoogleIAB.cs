// Stand-in for Prime31 Google In-App Billing: no billing here, every request answers failed; tests raise the success callbacks.
using System.Collections.Generic;
using Prime31;

public class GooglePurchase
{
	public string productId;
	public string purchaseToken;
}

public class GoogleSkuInfo
{
	public string productId;
	public string price;
}

public static class GoogleIAB
{
	public const string NoBilling = "stand-in: no billing";

	/// <summary>
	/// This stub fails inside the call, where the real plugin answers later through a native
	/// callback. Handlers hooked after the call miss it.
	/// </summary>
	public static void init(string publicKey)
	{
		GoogleIABManager.billingNotSupported(NoBilling);
	}

	public static void queryInventory(string[] skus)
	{
		GoogleIABManager.queryInventoryFailed(NoBilling);
	}

	public static void purchaseProduct(string sku)
	{
		GoogleIABManager.purchaseFailed(NoBilling);
	}

	public static void consumeProduct(string sku)
	{
		GoogleIABManager.consumePurchaseFailed(NoBilling);
	}
}

public class GoogleIABManager : AbstractManager
{
	public static event System.Action billingSupportedEvent;
	public static event System.Action<string> billingNotSupportedEvent;
	public static event System.Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event System.Action<string> queryInventoryFailedEvent;
	public static event System.Action<GooglePurchase> purchaseSucceededEvent;
	public static event System.Action<string> purchaseFailedEvent;
	public static event System.Action<GooglePurchase> consumePurchaseSucceededEvent;
	public static event System.Action<string> consumePurchaseFailedEvent;

	// The native side's callbacks, raising the events.
	public static void billingSupported() { if (billingSupportedEvent != null) billingSupportedEvent(); }
	public static void billingNotSupported(string error) { if (billingNotSupportedEvent != null) billingNotSupportedEvent(error); }
	public static void queryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus) { if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(purchases, skus); }
	public static void queryInventoryFailed(string error) { if (queryInventoryFailedEvent != null) queryInventoryFailedEvent(error); }
	public static void purchaseSucceeded(GooglePurchase purchase) { if (purchaseSucceededEvent != null) purchaseSucceededEvent(purchase); }
	public static void purchaseFailed(string error) { if (purchaseFailedEvent != null) purchaseFailedEvent(error); }
	public static void consumePurchaseSucceeded(GooglePurchase purchase) { if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(purchase); }
	public static void consumePurchaseFailed(string error) { if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(error); }
}
