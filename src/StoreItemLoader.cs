using UnityEngine;

/// <summary>
/// Hands out the whole store catalogue as one flat list: every StoreItem prefab under Resources/Products
/// and Resources/ProductBundles, loaded once.
/// </summary>
public class StoreItemLoader : MonoBehaviour {

	private static StoreItemLoader _instance;
	private FastList<StoreItem> storeItems;

	/// <summary>
	/// The scene's loader, or one made on first use.
	/// </summary>
	public static StoreItemLoader instance {
		get {
			if (_instance == null)
				_instance = (StoreItemLoader)FindObjectOfType(typeof(StoreItemLoader));
			if (_instance == null)
				_instance = new GameObject("StoreItemLoader").AddComponent<StoreItemLoader>();
			return _instance;
		}
	}

	public FastList<StoreItem> GetStoreItems()
	{
		if (storeItems == null)
		{
			storeItems = new FastList<StoreItem>();
			AddFolder("Products");
			AddFolder("ProductBundles");
		}
		return storeItems;
	}

	private void AddFolder(string path)
	{
		foreach (Object item in Resources.LoadAll(path, typeof(StoreItem)))
			storeItems.Add((StoreItem)item);
	}
}
