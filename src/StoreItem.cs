/*
 * Holds the data for one store product: display text, category, a regular price with an optional
 * sale, price colours, unlock rules and platform product ids. GetCurrentPrice refreshes prices
 * through the StoreManager before it chooses the sale or regular price, and CompareTo orders items
 * by displayOrder when the store list sorts them. IsBuyable runs a chain of checks on fetched
 * price visibility, mount upgrades, the money offered, default and hidden items, achievement
 * unlocks, upgrade levels and ownership.
 */
using UnityEngine;
using e2.P31.APITailorUnity;

public class StoreItem : ItemBase, System.IComparable {

	public enum ActionType {
		None,
		Offers,
		FacebookConnect
	}
	
	public string           productKey;
	public string           productName;
	public string           productDesc;
	public string           lockedDesc;
	public bool             isVisible = true;
	public StoreManager.CategoryType myCategory;
    public string subCategory;
    public float            displayOrder;

	public int regularPrice;
	[HideInInspector] public int salePrice;
	[HideInInspector] public bool isOnSale;
	public string           saleDesc;
	public string			priceString;
	
	public bool             allowPriceColoring = true;

	public Color            uncolouredPriceColor = Color.yellow;
	public Color            affordablePriceColor = Color.green;
	public Color            unaffordablePriceColor = Color.red;
	public Color            featuredPriceColor = Color.blue;
	
	public bool             isInventoried;
	public bool             isDefault;
	public bool             isFeatured;
	public bool				isNoAds = false;
	public ActionType		actionType;

	public InventoryManager.ComsumableType currencyUsed;

	public bool				usesInGameCurrency = true;

    public string		    appleProductId;
    public string		    googleProductId;

    public Texture2D		buttonIcon;
    public Texture2D        buttonIconLocked;
	
	public bool				isConsumable;
	
	public float			unlockedAtLevel;
	public Achievement		unlockWithAchievement;
	
	[HideInInspector] public ItemButton myButton;
	
	private void Start()
	{
	}
	
	public virtual string GetDescription()
	{
		return productDesc;
	}
		
	public virtual string GetLockedDescription()
	{
		return lockedDesc;
	}

	public virtual int GetCurrentPrice(StoreManager storeManager)
	{	
		// Prices are refreshed through the store manager on every call, before the sale flag is
		// read.
		storeManager.UpdateCloudPrices(this);
		if (isOnSale)
			return salePrice;
		
		return regularPrice;
	}
		

	public virtual InventoryManager.ComsumableType GetCurrencyUsed()
	{
		return currencyUsed;
	}
	
	public int CompareTo(object otherObj)
	{
		// A non-StoreItem argument makes the cast throw; equal displayOrder returns 0, so
		// List.Sort leaves the order of ties unset.
		StoreItem otherItem = (StoreItem)otherObj;
		
		if (this.displayOrder > otherItem.displayOrder)
			return 1;
		else if (this.displayOrder < otherItem.displayOrder)
			return -1;
		
		return 0;
	}
	
	/// <summary>
	/// A currency of -1, the default, skips every check on the money offered.
	/// </summary>
	public bool IsBuyable(int currency = -1)
	{
		if(FetchPrices.GetProdNameToPrice != null)
		{
			if (FetchPrices.GetProdNameToPrice.ContainsKey(productKey) && FetchPrices.GetProdNameToPrice[productKey].isVisible == false){
				return false;
			}
		}
		
		MountItem mount = this as MountItem;
		if (mount != null && mount.mountUpgrade != null && mount.mountUpgrade.IsMaxed())
			return false;
				
		// With 100 offered, a regular price of 120 and no sale, the item is rejected; a sale price
		// of 80 lets it pass. A price equal to the money offered also rejects it.
		if (currency > -1) {
			if (!isOnSale || salePrice >= currency) {
				if (regularPrice >= currency)
					return false;
			}
		}
		
		if (isDefault || isVisible == false) {
			return false;
		}
		
		if (unlockWithAchievement != null) {
			return false;
		}
		
		// An upgrade stays buyable while its owned count is below its number of level boosts; with
		// 3 boosts, counts 0 to 2 pass. When money is offered, the price must also be strictly
		// lower.
		if (this is UpgradeItem) {
			UpgradeItem upgradeItem = (UpgradeItem) this;
			int currCount = InventoryManager.instance.GetItemCount(upgradeItem.upgradableType);
			if (currency > -1)
				return (currCount < upgradeItem.levelBoosts.Length) && upgradeItem.GetCurrentPrice(StoreManager.instance) < currency;
			
			return (currCount < upgradeItem.levelBoosts.Length);
		} else if (this is EquipableItem) {
			// An equipable item is buyable only while it is not owned.
			return (StoreManager.instance.isOwned(this) == false && isDefault == false);
		}
		
		return true;		
	}

	public bool isEquippable()
	{
		// True only for an EquipableItem that is the default or is already owned.
		return ((isDefault == true || StoreManager.instance.isOwned(this) == true) && this is EquipableItem);
	}
	
	public bool isEquipped()
	{
		return (StoreManager.instance.isEquipped(this));
	}		
}
