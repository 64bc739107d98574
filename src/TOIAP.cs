/*
 * Wraps the OpenIAB in-app purchase plugin for a single "premium" product as a lazily created
 * singleton. The private constructor maps the product id for each store, initialises OpenIAB with
 * store preferences and the Google Play key, and subscribes to the plugin's purchase and inventory
 * events. A successful purchase and a restore that finds the product both show a native dialog and
 * raise premiumModeEnabled, which callers can set.
 */
using System;
using UnityEngine;

public class TOIAP
{
    /// <summary>
    /// The same string serves as the store id on every store mapSkus registers.
    /// </summary>
    const string sku = "premium";
    /// <summary>
    /// A plain delegate field: assigning replaces any earlier handler, and it is null-checked
    /// before each call.
    /// </summary>
    public Action premiumModeEnabled;

    private TOIAP()
    {
        mapSkus();
        string base64EncodedPublicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";

        // checkInventory is false, so init does not query owned items; restoring happens only
        // through restoreItem.
        OnePF.Options opt = new OnePF.Options()
        {
            checkInventoryTimeoutMs = 20000,
            discoveryTimeoutMs = 10000,
            checkInventory = false,
            verifyMode = OnePF.OptionsVerifyMode.VERIFY_ONLY_KNOWN,
            prefferedStoreNames = new string[] {
				OnePF.OpenIAB_Android.STORE_GOOGLE,
				OnePF.OpenIAB_Android.STORE_AMAZON,
				OnePF.OpenIAB_Android.STORE_YANDEX
			},
            storeKeys = new System.Collections.Generic.Dictionary<string, string>
			{
				{ OnePF.OpenIAB_Android.STORE_GOOGLE, base64EncodedPublicKey }
			}
        };
        OnePF.OpenIAB.init(opt);
        // TOIAP is a plain class, not a MonoBehaviour, so Unity never calls OnEnable itself; the
        // constructor calls it by hand.
        OnEnable();
    }


    static TOIAP _shared;
    /// <summary>
    /// Created on first access and then reused, so init and the event subscriptions run once.
    /// </summary>
    public static TOIAP Shared
    {
        get
        {
            if (_shared == null)
            {
                _shared = new TOIAP();
            }
            return _shared;
        }
    }

    void mapSkus()
    {
        OnePF.OpenIAB.mapSku(sku, OnePF.OpenIAB_Android.STORE_GOOGLE, sku);
        OnePF.OpenIAB.mapSku(sku, OnePF.OpenIAB_Android.STORE_AMAZON, sku);
        OnePF.OpenIAB.mapSku(sku, OnePF.OpenIAB_iOS.STORE, sku);
        OnePF.OpenIAB.mapSku(sku, OnePF.OpenIAB_WP8.STORE, sku);
    }

    internal void purchaseItem(string id)
    {
        // Passes an empty developer payload.
        OnePF.OpenIAB.purchaseProduct(id, string.Empty);
    }

    internal void restoreItem(string id)
    {
        // The result arrives through queryInventorySucceededEvent or queryInventoryFailedEvent.
        OnePF.OpenIAB.queryInventory(new string[] { id });
    }

    void OnEnable()
    {
        OpenIABEventManager.purchaseSucceededEvent += purchaseSucceededEvent;
        OpenIABEventManager.purchaseFailedEvent += purchaseFailedEvent;
        OpenIABEventManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
        OpenIABEventManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
    }

    void queryInventoryFailedEvent(string obj)
    {
        Debug.Log("queryInventoryFailedEvent: " + obj);
        EvlalioPlugin.showNativeDialog("Error", "Could not restore purchases!");
    }

    void queryInventorySucceededEvent(OnePF.Inventory obj)
    {
        Debug.Log("queryInventorySucceededEvent: " + obj.HasPurchase(sku));
        // Checks the fixed premium sku, whatever id was passed to restoreItem.
        if (obj.HasPurchase(sku))
        {
            EvlalioPlugin.showNativeDialog("Success", "You have a premium account now.");
            if (premiumModeEnabled != null)
            {
                premiumModeEnabled();
            }
        }
        else
        {
            EvlalioPlugin.showNativeDialog(string.Empty, "You haven't purchased this item before.");
        }
    }

    void purchaseSucceededEvent(OnePF.Purchase obj)
    {
        Debug.Log("purchaseSucceededEvent: " + obj.Sku);
        EvlalioPlugin.showNativeDialog("Success", "You have a premium account now.");
        if (premiumModeEnabled != null)
        {
            premiumModeEnabled();
        }
    }

    /// <summary>
    /// Failures are only logged; no dialog is shown and premiumModeEnabled is not raised.
    /// </summary>
    void purchaseFailedEvent(int arg1, string arg2)
    {
        Debug.Log("purchaseFailedEvent: " + arg2);
    }

    void OnDisable()
    {
        OpenIABEventManager.purchaseSucceededEvent -= purchaseSucceededEvent;
        OpenIABEventManager.purchaseFailedEvent -= purchaseFailedEvent;
        OpenIABEventManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
        OpenIABEventManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
    }
}
