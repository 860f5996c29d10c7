using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Store manager parses a Store Catalog and builds
/// local inventory of available items and upgrades
/// 
/// Store manager currently assumes all items will
/// be registered into a single item catalog.
/// 
/// Midas backend allots for multiple catalogs,
/// but we currently do not take advantage, i.e.
/// in Live there is only one catalog, the "Default" catalog
/// </summary>
public abstract class StoreManager : MonoBehaviour
{
    /// <summary>
    /// Categories are used to display items
    /// based on sections of the Store
    /// </summary>
    public enum CategoryType {
        /// <summary>
        /// Values are set explicitly and are not in declaration order. Changing one changes what
        /// its number maps to.
        /// </summary>
        None = 2,
        InAppPremiumCurrency = 1,
        InAppCurrency = 0, // This can be used by the store default store popup
        InGameCurrency = 3, // Combined with another category this is an AND filter
        InAppSpins = 4, // Spin has special uses and handling, hence its own category
        SubCategories = 6
    }

    // StoreManager is implemented as a singleton so it can
    // be acessed anywhere
    protected static StoreManager _instance;

    /// <summary>
    /// Getter Singleton Instantiation
    /// </summary>
    public static StoreManager instance {
        get {
            // Found lazily on first access. This stays null when the scene has no active
            // StoreManager. The setter can replace it.
            if (_instance == null) {
                // search for existing instance
                _instance = (StoreManager)FindObjectOfType(typeof(StoreManager));
            }
            
            // return instance
            return _instance;
        }
        set {
            _instance = value;
        }
    }

    /// <summary>
    /// List of Items and Upgrades currently in the Store
    /// </summary>
    protected Dictionary<string, StoreItem> storeItems = new Dictionary<string, StoreItem>();

    /// <summary>
    /// Map of Category Enums to the string replacement used in
    /// Store Catalog Json
    /// </summary>
    protected Dictionary<StoreManager.CategoryType, string> categoryStringMap = new Dictionary<CategoryType, string>{
        { StoreManager.CategoryType.InAppCurrency, "InAppCurrency"},
        { StoreManager.CategoryType.InAppSpins, "InAppSpins"},
        { StoreManager.CategoryType.InGameCurrency, "InGameCurrency"}
    };

    // Location of Store Catalog Json
    public abstract string STORE_ROOT_PATH();
    
    // Bucket on DownloadableContent Server - null if not enabled
    public abstract string DLC_CLOUD_BUCKET();

    // Whether or not to enable Download content
    public abstract bool DLC_ENABLED();

    // Localized Name for Premium Currency
    public abstract string CURRENCY_NAME();
    
    /// <summary>
    /// Look up a store item by productKey in our map
    /// </summary>
    /// <param name="productKey"></param>
    /// <returns></returns>
    public StoreItem GetStoreItem(string productKey)
    {
        StoreItem storeItem = null;

        // Returns null for an unknown key. A null key throws ArgumentNullException.
        this.storeItems.TryGetValue(productKey, out storeItem);

        return storeItem;
    }

    /// <summary>
    /// Look up an itembase from item key
    /// </summary>
    /// <param name="itemKey"></param>
    /// <returns></returns>
    public ItemBase GetItem(string itemKey)
    {

        // Lookup order is consumables, then equipment, then inventory. The first hit wins, and the
        // result is null if none match.
        ItemBase item = InventoryManager.instance.GetConsumable(itemKey);
        if (item != null) {
            return item;
        }

        item = InventoryManager.instance.GetEquipment(itemKey);
        if (item != null) {
            return item;
        }

        item = InventoryManager.instance.GetInventoryItem(itemKey);
        if (item != null) {
            return item;
        }

        return item;
    }

    /// <summary>
    /// Register a ItemsList to receive updates to currency
    /// </summary>
    /// <param name="itemlist"></param>
    public abstract void RegisterBuyableItemList(AbstractItemsList itemlist);

    /// <summary>
    /// Refresh upgrade icons and coin counters.
    /// </summary>
    public abstract void UpdateConsumableValues();

    /// <summary>
    /// Get player's current premium currency balance
    /// </summary>
    /// <returns></returns>
    public abstract int GetCurrentBalance();

    /// <summary>
    /// Is the equipable item owned by the player?
    /// </summary>
    /// <param name="storeItem"></param>
    /// <returns></returns>
    public abstract bool isOwned(StoreItem storeItem);

    /// <summary>
    /// Could the item at this time be purchased?
    /// </summary>
    /// <param name="storeItem"></param>
    /// <returns></returns>
    public abstract bool canPurchase(StoreItem storeItem);

    /// <summary>
    /// Is the equipable item currently equipped?
    /// (Not checked for consumables and upgrades)
    /// </summary>
    /// <param name="storeItem"></param>
    /// <returns></returns>
    public abstract bool isEquipped(StoreItem storeItem);

    /// <summary>
    /// Perform the purchase for us
    /// </summary>
    /// <param name="storeItem"></param>
    /// <param name="purchaseType"></param>
    public abstract void purchaseItem(StoreItem storeItem, InventoryManager.PurchaseType purchaseType);

    /// <param name="storeItem"></param>
    public abstract void SaveEquippedItem(StoreItem storeItem);

    /// <summary>
    /// Builds a store based on platform
    /// </summary>
    protected void InitStoreManager()
    {
        InitializePreview();
    }

    protected abstract void InitializePreview();

    /// <summary>
    /// Equip slots: one item of each type is equipped at a time.
    /// </summary>
    public enum EquipType {
        Streaker,
        Censor,
        Fun,
        GameMode
    }

    /// <summary>
    /// Dialog for store messages; item buttons ignore taps while it shows.
    /// </summary>
    public GenericDialog dialog;

    // Real-money bundles live beside the products, in their own folder.
    private const string BUNDLES_PATH = "ProductBundles";

    /// <summary>
    /// The catalogue by productKey: every StoreItem prefab under STORE_ROOT_PATH() and the bundles,
    /// loaded on first use.
    /// </summary>
    public Dictionary<string, StoreItem> GetProductList()
    {
        if (storeItems.Count == 0)
        {
            LoadCatalogue(STORE_ROOT_PATH());
            LoadCatalogue(BUNDLES_PATH);
        }
        return storeItems;
    }

    private void LoadCatalogue(string path)
    {
        foreach (Object loaded in Resources.LoadAll(path, typeof(StoreItem)))
        {
            StoreItem item = (StoreItem)loaded;
            // A missing or repeated key would hide another item, so such an item is left out.
            if (string.IsNullOrEmpty(item.productKey) || storeItems.ContainsKey(item.productKey))
            {
                UtilScript.LogError("StoreManager: store item " + item.name + " has a missing or repeated productKey '" + item.productKey + "'");
                continue;
            }
            storeItems.Add(item.productKey, item);
        }
    }

    /// <summary>
    /// Null for an unknown key.
    /// </summary>
    public StoreItem GetProduct(string productKey)
    {
        GetProductList();
        return GetStoreItem(productKey);
    }

    /// <summary>
    /// Looks a product up by any of its codes: a store product id (Apple/Amazon or Google) or its productKey.
    /// </summary>
    public StoreItem GetProductForCode(string productIdentifier)
    {
        return FindProduct(item => item.appleProductId == productIdentifier || item.googleProductId == productIdentifier || item.productKey == productIdentifier, productIdentifier);
    }

    /// <summary>
    /// A real-money product by its store product id.
    /// </summary>
    public StoreItem GetInAppProduct(string productId)
    {
        return FindProduct(item => !item.usesInGameCurrency && (item.appleProductId == productId || item.googleProductId == productId), productId);
    }

    /// <summary>
    /// A product by its Google Play product id.
    /// </summary>
    public StoreItem GetAndroidInAppProduct(string productId)
    {
        return FindProduct(item => item.googleProductId == productId, productId);
    }

    private StoreItem FindProduct(System.Predicate<StoreItem> match, string code)
    {
        if (string.IsNullOrEmpty(code))
        {
            return null;
        }
        foreach (StoreItem item in GetProductList().Values)
        {
            if (match(item))
            {
                return item;
            }
        }
        return null;
    }

    /// <summary>
    /// The item the inventory has equipped in that slot (the saved choice, else the default), or null.
    /// </summary>
    public StoreItem GetEquippedItemOfType(StoreManager.EquipType equipType)
    {
        return InventoryManager.instance.GetCurrentlyEquipped(equipType);
    }

    /// <summary>
    /// Equips the item (SaveEquippedItem) and writes the prefs out at once.
    /// </summary>
    public void EquipAndSaveItem(StoreItem storeItem)
    {
        SaveEquippedItem(storeItem);
        KeychainPrefs.Save();
    }

    /// <summary>
    /// Logs the item the player is looking at.
    /// </summary>
    public void PreviewItem(StoreItem storeItem)
    {
        UtilScript.Log("StoreManager: previewing " + storeItem.productName);
    }

    /// <summary>
    /// Buys the item and equips it if it is equipable. An item priced in gems (Coins) or bucks is refused
    /// when the balance is short (the store then offers that currency), as are maxed upgrades; an owned
    /// equipable is only equipped again.
    /// </summary>
    public void purchaseAndEquipItem(StoreItem storeItem, InventoryManager.PurchaseType purchaseType)
    {
        UpgradeItem upgrade = storeItem as UpgradeItem;
        if (upgrade != null && upgrade.IsMaxed())
        {
            UtilScript.Log("StoreManager: " + storeItem.productName + " is already at its top level");
            return;
        }
        if (!canPurchase(storeItem))
        {
            if (storeItem is EquipableItem)
            {
                EquipAndSaveItem(storeItem);
            }
            return;
        }
        // purchaseItem charges items priced in game currency, so the balance is checked first.
        if (storeItem.usesInGameCurrency && !CanAfford(storeItem))
        {
            InventoryManager.ComsumableType currency = storeItem.GetCurrencyUsed();
            UtilScript.Log("StoreManager: not enough " + currency + " for " + storeItem.productName);
            if (GameHud.GetInstance != null && GameHud.GetInstance.storePopup != null)
            {
                GameHud.GetInstance.storePopup.TriggerBuyCurrencyDialog(currency);
            }
            return;
        }
        purchaseItem(storeItem, purchaseType);
        if (storeItem is EquipableItem)
        {
            EquipAndSaveItem(storeItem);
        }
        UpdateConsumableValues();
    }

    public bool CanAfford(StoreItem storeItem)
    {
        return InventoryManager.GetConsumableCount(storeItem.GetCurrencyUsed()) >= storeItem.GetCurrentPrice(this);
    }

    /// <summary>
    /// Applies the cloud price table (FetchPrices) to the item: regular price, sale price and sale text.
    /// Sales come only from the cloud, so an item without an entry is not on sale.
    /// </summary>
    public void UpdateCloudPrices(StoreItem storeItem)
    {
        Dictionary<string, FetchPrices.ProductPrice> prices = FetchPrices.GetProdNameToPrice;
        FetchPrices.ProductPrice cloudPrice;
        if (prices == null || storeItem.productKey == null || !prices.TryGetValue(storeItem.productKey, out cloudPrice))
        {
            storeItem.isOnSale = false;
            return;
        }
        if (cloudPrice.price >= 0)
        {
            storeItem.regularPrice = cloudPrice.price;
        }
        storeItem.salePrice = cloudPrice.salePrice;
        storeItem.isOnSale = cloudPrice.isOnSale;
        if (!string.IsNullOrEmpty(cloudPrice.saleDesc))
        {
            storeItem.saleDesc = cloudPrice.saleDesc;
        }
    }

    /// <summary>
    /// How many items the player could buy with game currency now: visible, not owned, not maxed, affordable.
    /// </summary>
    public int HowManyBuyable()
    {
        return GetBuyables(true, true).Count;
    }

    /// <summary>
    /// A random item the player can buy (optionally only affordable ones, only ones priced in game
    /// currency), or null when there is none.
    /// </summary>
    public StoreItem GetRandomBuyable(bool affordableOnly, bool inGameCurrencyOnly)
    {
        return PickRandom(GetBuyables(affordableOnly, inGameCurrencyOnly));
    }

    private List<StoreItem> GetBuyables(bool affordableOnly, bool inGameCurrencyOnly)
    {
        List<StoreItem> buyables = new List<StoreItem>();
        foreach (StoreItem item in GetProductList().Values)
        {
            UpdateCloudPrices(item);
            if (inGameCurrencyOnly && !item.usesInGameCurrency)
            {
                continue;
            }
            // IsBuyable rules out hidden, default, achievement-only, maxed and owned equipable items.
            if (item.IsBuyable() && !isOwned(item) && (!affordableOnly || !item.usesInGameCurrency || CanAfford(item)))
            {
                buyables.Add(item);
            }
        }
        return buyables;
    }

    /// <summary>
    /// A random visible equipable of that slot, owned or not (e.g. a random streaker for the menu).
    /// </summary>
    public StoreItem GetRandomProduct(StoreManager.EquipType equipType)
    {
        List<StoreItem> candidates = new List<StoreItem>();
        foreach (StoreItem item in GetProductList().Values)
        {
            EquipableItem equipable = item as EquipableItem;
            if (equipable != null && equipable.isVisible && equipable.equipType() == equipType)
            {
                candidates.Add(item);
            }
        }
        return PickRandom(candidates);
    }

    private StoreItem PickRandom(List<StoreItem> items)
    {
        if (items.Count == 0)
        {
            return null;
        }
        return items[Random.Range(0, items.Count)];
    }

    /// <summary>
    /// Grants every catalogue item that unlocks with this achievement; returns the last one granted, or null.
    /// </summary>
    public StoreItem CheckForAchievementRewards(Achievement achievement)
    {
        StoreItem rewarded = null;
        foreach (StoreItem item in GetProductList().Values)
        {
            if (item.unlockWithAchievement != null && item.unlockWithAchievement.code == achievement.code)
            {
                InventoryManager.instance.AchievementComplete(item);
                rewarded = item;
            }
        }
        return rewarded;
    }

}
