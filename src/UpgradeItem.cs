using UnityEngine;

/// <summary>
/// An upgrade bought one level at a time. Its level is the inventory count of upgradableType; the next
/// level costs levelCosts[level], and buying it stores levelBoosts[level] as the upgrade's value
/// (InventoryManager.PurchaseItem). defaultBoost is the value used while no level is bought.
/// </summary>
public class UpgradeItem : StoreItem {

	public InventoryManager.UpgradeableType upgradableType;
	public int[] levelCosts;
	public float[] levelBoosts;
	public float defaultBoost;

	/// <summary>
	/// The store item this upgrade improves: the mount whose mountUpgrade it is, else null.
	/// </summary>
	public StoreItem relatedStoreItem {
		get {
			foreach (StoreItem item in StoreManager.instance.GetProductList().Values)
			{
				MountItem mount = item as MountItem;
				if (mount != null && mount.mountUpgrade == this)
					return mount;
			}
			return null;
		}
	}

	private int CurrentLevel()
	{
		return InventoryManager.instance.GetItemCount(upgradableType);
	}

	public bool IsMaxed()
	{
		return CurrentLevel() >= levelBoosts.Length;
	}

	/// <summary>
	/// The cost of the next level (of the top level once maxed); a cloud sale price wins.
	/// </summary>
	public override int GetCurrentPrice(StoreManager storeManager)
	{
		int price = base.GetCurrentPrice(storeManager);
		if (isOnSale || levelCosts == null || levelCosts.Length == 0)
			return price;

		return levelCosts[Mathf.Min(CurrentLevel(), levelCosts.Length - 1)];
	}
}
