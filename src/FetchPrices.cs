using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

/// <summary>
/// The store's cloud economy: per-product prices, sales and visibility, the in-game cost of a resurrect
/// and the distance a run must reach before a resurrect is offered. Parsed from the bundled prices.txt,
/// then from the content server's copy.
/// </summary>
public class FetchPrices : FetchService {

	/// <summary>
	/// One product's cloud entry, keyed by productKey. A price of -1 keeps the catalogue's regular price.
	/// </summary>
	public class ProductPrice
	{
		public int price = -1;
		public int salePrice;
		public bool isOnSale;
		public bool isVisible = true;
		public string saleDesc;
	}

	// we ONLY want one of these things existing
	private static FetchPrices myInstance;
	private static Dictionary<string, ProductPrice> prodNameToPrice;

	public int resurrectInGameCost;
	public float resurrectInitDist;

	/// <summary>
	/// Null until the first instance has run Awake.
	/// </summary>
	public static FetchPrices GetInstance {
		get { return myInstance; }
	}

	/// <summary>
	/// Null until prices have been parsed.
	/// </summary>
	public static Dictionary<string, ProductPrice> GetProdNameToPrice {
		get { return prodNameToPrice; }
	}

	public static bool AnySales {
		get {
			if (prodNameToPrice == null)
				return false;
			foreach (ProductPrice price in prodNameToPrice.Values) {
				if (price.isOnSale)
					return true;
			}
			return false;
		}
	}

	/// <summary>
	/// A store section (the items' subCategory) has a sale when one of its items is on sale in the cloud.
	/// </summary>
	public static bool SectionHasSale(string saleSectionName)
	{
		if (prodNameToPrice == null || StoreManager.instance == null)
			return false;
		foreach (StoreItem item in StoreManager.instance.GetProductList().Values) {
			ProductPrice price;
			if (item.subCategory == saleSectionName && prodNameToPrice.TryGetValue(item.productKey, out price) && price.isOnSale)
				return true;
		}
		return false;
	}

	protected override string BaseKeyString() {
		return "FetchPrices";
	}

	protected override string RemoteFile() {
		return "prices.txt";
	}

	protected override string ResourcesPath() {
		return "prices";
	}

	protected override string LocalCacheFile() {
		return "prices.txt";
	}

	protected override void Awake() {
		if (myInstance != null) {
			Destroy(gameObject);
			return;
		}
		myInstance = this;
		DontDestroyOnLoad(this.gameObject);

		base.Awake();
	}

	/// <summary>
	/// { "resurrectInGameCost": n, "resurrectInitDist": n, "products": { key: { "price", "salePrice",
	/// "isOnSale", "isVisible", "saleDesc" } } }; a missing field keeps its default. Content that is not
	/// a JSON object is ignored and the prices parsed before stay.
	/// </summary>
	protected override void Parse(string contents)
	{
		Dictionary<string, object> json = Json.Deserialize(contents) as Dictionary<string, object>;
		if (json == null) {
			UtilScript.LogError("FetchPrices: prices are not a JSON object, keeping the ones I have");
			return;
		}

		object value;
		if (json.TryGetValue("resurrectInGameCost", out value))
			resurrectInGameCost = System.Convert.ToInt32(value);
		if (json.TryGetValue("resurrectInitDist", out value))
			resurrectInitDist = System.Convert.ToSingle(value);

		Dictionary<string, ProductPrice> prices = new Dictionary<string, ProductPrice>();
		Dictionary<string, object> products = json.TryGetValue("products", out value) ? value as Dictionary<string, object> : null;
		if (products != null) {
			foreach (KeyValuePair<string, object> entry in products) {
				Dictionary<string, object> fields = entry.Value as Dictionary<string, object>;
				if (fields == null)
					continue;
				ProductPrice price = new ProductPrice();
				if (fields.TryGetValue("price", out value))
					price.price = System.Convert.ToInt32(value);
				if (fields.TryGetValue("salePrice", out value))
					price.salePrice = System.Convert.ToInt32(value);
				if (fields.TryGetValue("isOnSale", out value))
					price.isOnSale = System.Convert.ToBoolean(value);
				if (fields.TryGetValue("isVisible", out value))
					price.isVisible = System.Convert.ToBoolean(value);
				if (fields.TryGetValue("saleDesc", out value))
					price.saleDesc = value as string;
				prices[entry.Key] = price;
			}
		}
		prodNameToPrice = prices;
	}
}
