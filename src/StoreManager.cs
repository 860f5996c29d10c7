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

}
