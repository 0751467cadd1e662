// Stand-in for the OpenIAB billing plugin: the events the store raises.
using System;

namespace OnePF
{
	/// <summary>
	/// This is a plain class here, while OpenIAB's is a MonoBehaviour that raises these events from
	/// native store messages.
	/// </summary>
	public class OpenIABEventManager
	{
		public static event Action<Inventory> queryInventorySucceededEvent;
		public static event Action<string> queryInventoryFailedEvent;
		public static event Action<Purchase> purchaseSucceededEvent;
		public static event Action<int, string> purchaseFailedEvent;

		internal static void RaiseQueryInventorySucceeded(Inventory inventory)
		{
			if (queryInventorySucceededEvent != null)
				queryInventorySucceededEvent(inventory);
		}

		internal static void RaisePurchaseSucceeded(Purchase purchase)
		{
			if (purchaseSucceededEvent != null)
				purchaseSucceededEvent(purchase);
		}

		internal static void RaisePurchaseFailed(int code, string message)
		{
			if (purchaseFailedEvent != null)
				purchaseFailedEvent(code, message);
		}
	}
}
