// Stand-in for the OpenIAB billing plugin (namespace OnePF). There is no store on this machine, so
// nothing is ever paid for: a purchase fails, and an inventory query succeeds with nothing bought.
// The answers arrive through OpenIABEventManager's events, as the plugin's do. Only a test's own call
// raises a successful purchase (OpenIABEventManager.purchaseSucceeded).
using System;
using System.Collections.Generic;

namespace OnePF
{
	public enum OptionsVerifyMode { VERIFY_EVERYTHING = 0, VERIFY_SKIP = 1, VERIFY_ONLY_KNOWN = 2 }

	public class Options
	{
		public int checkInventoryTimeoutMs;
		public int discoveryTimeoutMs;
		public bool checkInventory;
		public OptionsVerifyMode verifyMode;
		public string[] prefferedStoreNames = new string[0];
		public Dictionary<string, string> storeKeys = new Dictionary<string, string>();
	}

	public static class OpenIAB_Android
	{
		public const string STORE_GOOGLE = "com.google.play";
		public const string STORE_AMAZON = "com.amazon.apps";
		public const string STORE_YANDEX = "com.yandex.store";
	}

	public static class OpenIAB_iOS { public const string STORE = "appstore"; }

	public static class OpenIAB_WP8 { public const string STORE = "wp8"; }

	public class Purchase
	{
		public string Sku { get; private set; }

		internal Purchase(string sku) { Sku = sku; }
	}

	public class Inventory
	{
		private readonly List<Purchase> purchases;

		public Inventory(List<Purchase> purchases) { this.purchases = purchases; }

		public bool HasPurchase(string sku) { return purchases.Exists(p => p.Sku == sku); }
	}

	public static class OpenIAB
	{
		private static Options options;

		public static void init(Options opt)
		{
			options = opt;
			Console.WriteLine("[OpenIAB] init: preferred stores " + string.Join(", ", opt.prefferedStoreNames) + "; none is installed here");
		}

		/// <summary>A mapping only matters to a store, and there is none here.</summary>
		public static void mapSku(string sku, string storeName, string storeSku) { }

		public static void purchaseProduct(string sku, string developerPayload)
		{
			string why = options == null ? "billing is not initialised" : "billing unavailable, no store on this device";
			Console.WriteLine("[OpenIAB] purchase " + sku + ": " + why);
			OpenIABEventManager.purchaseFailed(3, why);
		}

		public static void queryInventory(string[] skus)
		{
			Console.WriteLine("[OpenIAB] inventory of " + string.Join(", ", skus) + ": nothing bought");
			OpenIABEventManager.queryInventorySucceeded(new Inventory(new List<Purchase>()));
		}
	}
}
