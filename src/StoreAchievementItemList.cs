using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The store popup's scroll list: one ItemButton row per catalogue item of the asked categories or
/// subcategories, built one row a frame. Hidden items (by the item or by the cloud prices) are left out,
/// and starter bundles only show while their offer lasts.
/// </summary>
public class StoreAchievementItemList : AchievementItemList {

	private const string STARTER_BUNDLES = "Starter Bundles";

	private int rowLayer;
	// The rows this list made: the popup may take them off the list (ClearList(false)) before they are destroyed.
	private List<UIListItemContainer> rows = new List<UIListItemContainer>();

	// Unlike the achievements list, the store list does not take AchievementItemList.instance.
	void Awake()
	{
		rowLayer = clippingCamera != null ? clippingCamera.layer : gameObject.layer;
	}

	/// <summary>
	/// InGameCurrency with other categories is an AND filter (items of those categories priced in game
	/// currency); alone it lists every item priced in game currency.
	/// </summary>
	public override void LoadListItemsByCategory(params StoreManager.CategoryType[] categories)
	{
		List<StoreManager.CategoryType> wanted = new List<StoreManager.CategoryType>(categories);
		bool inGameCurrencyOnly = wanted.Remove(StoreManager.CategoryType.InGameCurrency);
		StartLoad(item => (!inGameCurrencyOnly || item.usesInGameCurrency) && (wanted.Count == 0 || wanted.Contains(item.myCategory)), null);
	}

	/// <summary>
	/// Rows come in the order of the subcategories given, then by display order.
	/// </summary>
	public override void LoadListItemsBySubCategory(string[] subCategory)
	{
		StartLoad(item => System.Array.IndexOf(subCategory, item.subCategory) >= 0, subCategory);
	}

	public override void CancelLoad()
	{
		StopAllCoroutines();
		isLoading = false;
	}

	public override void ResetIsLoading()
	{
		isLoading = false;
	}

	public override void UnloadListItems()
	{
		CancelLoad();
		base.UnloadListItems();
		RemoveRows();
	}

	private void RemoveRows()
	{
		list.ClearList(false);
		foreach (UIListItemContainer row in rows)
		{
			if (row != null)
				Destroy(row.gameObject);
		}
		rows.Clear();
	}

	private void StartLoad(System.Predicate<StoreItem> filter, string[] subCategoryOrder)
	{
		CancelLoad();
		isLoading = true;
		StartCoroutine(LoadStoreItems(filter, subCategoryOrder));
	}

	private IEnumerator LoadStoreItems(System.Predicate<StoreItem> filter, string[] subCategoryOrder)
	{
		// The popup empties its list right after asking for a load (SetStoreActive), so rows are built from the next frame.
		yield return null;
		RemoveRows();
		storeItemButtons = new List<ItemButton>();
		typeToEquipped.Clear();

		StoreManager storeManager = StoreManager.instance;
		List<StoreItem> items = new List<StoreItem>();
		foreach (StoreItem item in storeManager.GetProductList().Values)
		{
			if (IsShown(item) && filter(item))
				items.Add(item);
		}
		items.Sort(delegate(StoreItem a, StoreItem b) {
			if (subCategoryOrder != null)
			{
				int bySection = System.Array.IndexOf(subCategoryOrder, a.subCategory).CompareTo(System.Array.IndexOf(subCategoryOrder, b.subCategory));
				if (bySection != 0)
					return bySection;
			}
			return a.CompareTo(b);
		});

		foreach (StoreItem item in items)
		{
			ItemButton button = (ItemButton)Object.Instantiate(itemButtonPrefab, new Vector3(0, -100, 0), Quaternion.identity);
			NameRow(button, item);

			UIListItemContainer container = new GameObject(item.productKey + "Row").AddComponent<UIListItemContainer>();
			container.MakeChild(button.gameObject);
			button.transform.localPosition = new Vector3(0, button.GetButtonHeight() / 2.0f + verticalSpacingBetweenButtons, 0);

			button.InitWith(item, this, null);
			storeItemButtons.Add(button);
			EquipableItem equipable = item as EquipableItem;
			if (equipable != null && storeManager.isEquipped(item))
				typeToEquipped[equipable.equipType()] = button;

			UtilScript.SetLayerRecursively(container.gameObject, rowLayer);
			list.AddItem(container);
			rows.Add(container);

			yield return null;
		}

		isLoading = false;
		if (onFinishedLoading != null)
			onFinishedLoading();
	}

	/// <summary>
	/// The row is tapped by its product key, and its texts read as "key.part" (e.g. "OktoberStreaker.price").
	/// </summary>
	private void NameRow(ItemButton button, StoreItem item)
	{
		button.gameObject.name = item.productKey;
		foreach (SpriteText text in button.GetComponentsInChildren<SpriteText>(true))
		{
			if (text.gameObject != button.gameObject)
				text.gameObject.name = item.productKey + "." + text.gameObject.name;
		}
	}

	public override void ListItemResized()
	{
		list.RepositionItems();
	}

	private bool IsShown(StoreItem item)
	{
		if (!item.isVisible)
			return false;
		FetchPrices.ProductPrice cloudPrice;
		if (FetchPrices.GetProdNameToPrice != null && FetchPrices.GetProdNameToPrice.TryGetValue(item.productKey, out cloudPrice) && !cloudPrice.isVisible)
			return false;
		return item.subCategory != STARTER_BUNDLES || StarterBundleTimeTracker.ShouldDisplay();
	}
}
