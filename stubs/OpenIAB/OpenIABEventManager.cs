// Stand-in for OpenIAB's OpenIABEventManager: the static events the billing answers come through.
// They are cleared when the stand-in world is reset.
using System;
using OnePF;
using UnityEngine;

public class OpenIABEventManager : MonoBehaviour
{
	public static event Action<Purchase> purchaseSucceededEvent;
	public static event Action<int, string> purchaseFailedEvent;
	public static event Action<Inventory> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;

	static OpenIABEventManager()
	{
		Player.ResetHooks += () => {
			purchaseSucceededEvent = null;
			purchaseFailedEvent = null;
			queryInventorySucceededEvent = null;
			queryInventoryFailedEvent = null;
		};
	}

	// stand-in: for tests only; the billing itself never calls it.
	internal static void purchaseSucceeded(string sku)
	{
		if (purchaseSucceededEvent != null) purchaseSucceededEvent(new Purchase(sku));
	}

	internal static void purchaseFailed(int code, string message)
	{
		if (purchaseFailedEvent != null) purchaseFailedEvent(code, message);
	}

	internal static void queryInventorySucceeded(Inventory inventory)
	{
		if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(inventory);
	}
}
