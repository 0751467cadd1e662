// Stand-in for the OpenIAB billing plugin: there is no store, so every purchase fails and the inventory is empty.
using System;
using UnityEngine;

namespace OnePF
{
	public class OpenIAB
	{
		public const int BillingUnavailable = 3;

		public static void queryInventory()
		{
			OpenIABEventManager.RaiseQueryInventorySucceeded(new Inventory());
		}

		public static void purchaseProduct(string sku, string developerPayload = "")
		{
			Debug.Log("OpenIAB: purchase of " + sku + " refused, billing unavailable");
			OpenIABEventManager.RaisePurchaseFailed(BillingUnavailable, "Billing unavailable");
		}

		public static void consumeProduct(Purchase purchase)
		{
			Debug.Log("OpenIAB: nothing to consume for " + (purchase != null ? purchase.Sku : "null") + ", billing unavailable");
		}

		// For tests only: reports a purchase of sku as if the store had completed it. Nothing in the game calls this.
		public static Purchase SimulatePurchaseForTest(string sku)
		{
			Purchase purchase = new Purchase(sku, "test-" + Guid.NewGuid().ToString("N"), "Payload");
			OpenIABEventManager.RaisePurchaseSucceeded(purchase);
			return purchase;
		}
	}
}
