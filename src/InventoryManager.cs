/*
 * InventoryManager.cs
 * Manages inner-game currency, passive upgrades, and app-level state, in application memory.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds consumable counts, upgrade levels and equipped items in KeychainPrefs, keyed by enum
/// member names or product keys. It pushes every change to registered SpriteText displays, to the
/// consumable-change delegates and to a single equip-change delegate. The first instance is kept
/// across scene loads through the static instance field, and later copies are destroyed.
/// </summary>
public class InventoryManager : MonoBehaviour
{
    /// <summary>
    /// Consumables are used up as part of gameplay (SoftCurrency).
    /// </summary>
    public enum ComsumableType {
        /// <summary>
        /// Each member's ToString() name is the KeychainPrefs key that holds its count, so renaming
        /// a member stops reading any count already saved under the old name.
        /// </summary>
        Coins,
        Spins,
        Resurrects,
		Bucks
    };
	
	  /// <summary>
    /// Non Store Inventory Items are used up as part of gameplay but not purchasable (e.g. Quarter)
    /// </summary>
	public enum NonStoreInventoryItems {
		Quarter
	};
		
	/// <summary>
	/// A typed-enum pattern: the constructor is private, so only the two static instances exist.
	/// Each converts implicitly to an int and to a ComsumableType; for example, CurrencyType.Coins
	/// yields 1 where an int is expected and ComsumableType.Coins where the enum is expected.
	/// </summary>
	public sealed class CurrencyType
    {
        readonly int Value;
		readonly ComsumableType EnumValue;

        CurrencyType(int val, ComsumableType enumVal)
        {
            Value = val;
			EnumValue = enumVal;
        }

        /// <summary>
        /// These ints differ from the ComsumableType ordinals (Coins is 0 and Bucks is 3 there), so
        /// the int conversion and the enum's own numeric values can't be used in place of each
        /// other.
        /// </summary>
        public readonly static CurrencyType Bucks = new CurrencyType(0, ComsumableType.Bucks);
        public readonly static CurrencyType Coins = new CurrencyType(1, ComsumableType.Coins);
		
		public static implicit operator int(CurrencyType value)
        {
            return value.Value;
        }
		
		public static implicit operator ComsumableType(CurrencyType value)
        {
            return value.EnumValue;
        }
    };
    
    /// <summary>
    /// UpgradeableType are upgrades purchased with hard or soft currency and persist between game runs.
    /// </summary>
    public enum UpgradeableType {
        /// <summary>
        /// Each name is the key for the upgrade's level count, and the same name followed by
        /// "Value" is the key for the boost saved at that level.
        /// </summary>
        CoinBursts,
        CoinVacuum,
        ShadowMode,
        Invulnerability,
        TripleValueCoins,
        MowerUpgrade,
        PogoUpgrade,
        SkateboardUpgrade,
		TricycleUpgrade
    };
    
    /// <summary>
    /// In AddItemCount, only Earned reaches Yerdy.EarnedCurrency, and IAP only logs. Spent has no
    /// branch, so it updates the count and the displays without reporting anything.
    /// </summary>
    public enum TransactionType {
        Earned,
        Spent,
		IAP
	}
    
    public enum PurchaseType {
        RealCash,
        RestoredPurchase,
        InGameCurrency,
        Achievement,
        Level,
        SpinnerReward
    }
	
    /// <summary>
    /// Set by the first Awake. Static helpers such as GetConsumableCount dereference it, so calling
    /// them before any Awake throws a NullReferenceException.
    /// </summary>
    public static InventoryManager instance;
    public delegate void OnConsumableChanged();
    public delegate void OnEquipChanged(StoreItem item);
    /// <summary>
    /// Holds one delegate only: SetEquipChangeDelegate replaces it. It is called with the newly
    /// equipped item, or with null after an upgrade level changes.
    /// </summary>
    private OnEquipChanged equipChangeDelegate;
    /// <summary>
    /// Called with no arguments after any consumable write, so listeners must read the counts they
    /// need themselves.
    /// </summary>
    private List<OnConsumableChanged> consumableChangeDelegates = new List<OnConsumableChanged>();
    /// <summary>
    /// For each consumable, these texts are set to the new count on every AddItemCount for that
    /// consumable.
    /// </summary>
    private Dictionary<ComsumableType, List<SpriteText>> consumableDisplays = new Dictionary<ComsumableType, List<SpriteText>>();
	
    /// <summary>
    /// Need to be able to access items from here and from in-game. Keep track of app state to know what restores you can buy
    /// </summary>
    public List<StoreItem> products;
    
    private static string NO_ADS_KEY = "NoAdsPurcashed";
    /// <summary>
    /// Holds at most one item per EquipType. Every EquipItem also mirrors the choice to
    /// KeychainPrefs under EquippedKey, so InitializeEquipped can rebuild this map on a later run.
    /// </summary>
    private Dictionary<StoreManager.EquipType, StoreItem> equipTypeToEquipped = new Dictionary<StoreManager.EquipType, StoreItem>(); // equip type to item
    /// <summary>
    /// Filled by InitializeEquipped from products flagged isDefault; EquipDefault falls back to it
    /// when lastEquipped has no entry for the type.
    /// </summary>
    public Dictionary<StoreManager.EquipType, EquipableItem> defaultEquipment = new Dictionary<StoreManager.EquipType, EquipableItem>();
    /// <summary>
    /// Records only non-trial equips, so EquipDefault can go back to the item held before a trial.
    /// </summary>
    public Dictionary<StoreManager.EquipType, EquipableItem> lastEquipped = new Dictionary<StoreManager.EquipType, EquipableItem>();
    /// <summary>
    /// Set only once a StoreManager instance exists, so a call made before the store is ready can
    /// still initialize later.
    /// </summary>
    private bool initialized = false;

	public static int GetConsumableCount(ComsumableType key) {
		return instance.GetItemCount(key.ToString());
	}
    
    /// <summary>
    /// A duplicate instance is destroyed before it seeds anything. Start amounts are added only
    /// when no key exists yet, so saved balances are kept; Resurrects gets no starting amount, so
    /// it reads 0 until something adds to it.
    /// </summary>
    protected void Awake() {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(this);
  
        /* INIT PLAYER DATA */
        
        if(!KeychainPrefs.HasKey(ComsumableType.Coins.ToString())) {
            // Goes through the ComsumableType overload, so a nonzero starting amount is also
            // reported to Yerdy.EarnedCurrency as earned currency.
            AddItemCount(ComsumableType.Coins, GameConstants.START_COINS_AMOUNT, TransactionType.Earned);
        }
        if(!KeychainPrefs.HasKey(ComsumableType.Spins.ToString())) {
            AddItemCount(ComsumableType.Spins, GameConstants.START_SPINS_AMOUNT, TransactionType.Earned);
        }
        if(!KeychainPrefs.HasKey(ComsumableType.Bucks.ToString())) {
            AddItemCount(ComsumableType.Bucks, GameConstants.START_BUCKS_AMOUNT, TransactionType.Earned);
        }
    }
	
    /// <summary>
    /// Runs after every Awake, so StoreManager.instance has had the chance to be assigned before
    /// the equipped items are built.
    /// </summary>
    protected void Start() {
        InitializeEquipped();
        // Adding 0 rewrites the same count and refreshes any registered texts; because the count
        // is 0, nothing is reported.
        AddItemCount(ComsumableType.Coins, 0, TransactionType.Earned);	//to propigate the starting coin count because it's hard to init SpriteText objects that are on screen to start with
    }
    
    /// <summary>
    /// Walks every StoreManager product once. For each equipable item it records the item if it is
    /// a default, and equips it if its productKey matches the key saved for its type. A type with
    /// no saved key gets its default item unless another item already fills that slot. Without a
    /// StoreManager it only logs, and a later call can retry.
    /// </summary>
    public  void InitializeEquipped()
    {
        if ( StoreManager.instance )
        {
            if (initialized)
                return;
            else
                initialized = true;

            foreach (KeyValuePair<string, StoreItem> pair in StoreManager.instance.GetProductList())
            {
                StoreItem item = pair.Value;
                if (item is EquipableItem)
                {
                    EquipableItem equipableItem = (EquipableItem)item;
                    if (equipableItem.isDefault)
                        defaultEquipment[equipableItem.equipType()] = equipableItem;
                    if ( KeychainPrefs.HasKey( EquippedKey( equipableItem.equipType() ) ) )
                    {
                        string currentEquip = KeychainPrefs.GetString( EquippedKey( equipableItem.equipType() ) );
                        if ( currentEquip == equipableItem.productKey)
                        {
                            // Dictionary.Add throws on an existing key, so any earlier entry is
                            // removed first; EquipItem uses the same remove-then-add step.
                            if (equipTypeToEquipped.ContainsKey(equipableItem.equipType()))
                                equipTypeToEquipped.Remove( equipableItem.equipType() );
                            equipTypeToEquipped.Add( equipableItem.equipType(), item );
                        }
                    }
                    // there is no current equip for this item, did we mark the item as default?
                    else if ( equipableItem.isDefault && !equipTypeToEquipped.ContainsKey(equipableItem.equipType()) )// make sure a default isn't already there, if so then they deliberately removed default
                    {
                        equipTypeToEquipped.Add( equipableItem.equipType(), item );
                    }
                }
            }
        }
        else
        {
            UtilScript.LogError("Couldn't initialize equipped items as i couldn't find a StoreManager instance");
        }
    }
    
    /// <summary>
    /// The Contains check keeps a delegate from being added, and then called, twice for each
    /// change.
    /// </summary>
    public void AddConsumableChangeDelegate(OnConsumableChanged del)
    {
        if(!consumableChangeDelegates.Contains(del)) {
            consumableChangeDelegates.Add(del);
        }
    }
    
    public  void RemoveConsumableChangeDelegate(OnConsumableChanged del) {
        if (consumableChangeDelegates.Contains(del)) {
            consumableChangeDelegates.Remove(del);
        }
    }
    
    public void SetEquipChangeDelegate(OnEquipChanged del)
    {
        equipChangeDelegate = del;
    }
    
    /// <summary>
    /// A missing type triggers InitializeEquipped, which only does work if the store wasn't ready
    /// on earlier calls. If the type is still missing, the call logs and returns null, so callers
    /// must handle null.
    /// </summary>
    public StoreItem GetCurrentlyEquipped(StoreManager.EquipType equipType) 
    {
        if (!equipTypeToEquipped.ContainsKey(equipType))
            InitializeEquipped();
        
        if ( equipTypeToEquipped.ContainsKey(equipType))
        {
            return equipTypeToEquipped[equipType];
        }
        UtilScript.Log("No equipped item of type " + equipType + " found!");
        return null;
    }
    
    /// <summary>
    /// Prefers the last non-trial item over the default. If neither dictionary has the type, the
    /// defaultEquipment indexer throws KeyNotFoundException.
    /// </summary>
    public void EquipDefault(StoreManager.EquipType equipType)
    {
        if ( equipTypeToEquipped.Count == 0 )
            InitializeEquipped();
        
        if ( lastEquipped.ContainsKey(equipType))
        {
            EquipItem(lastEquipped[equipType]);
        }
        else
        {
            EquipItem(defaultEquipment[equipType]);
        }
    }
    
    /// <summary>
    /// ContainsValue scans every equipped entry, so the result is true if the item fills any
    /// EquipType slot.
    /// </summary>
    public bool IsEquipped(StoreItem storeItem)
    {
        if ( equipTypeToEquipped.Count == 0 )
            InitializeEquipped();
        
        if ( equipTypeToEquipped.ContainsValue(storeItem))
        {
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Items that aren't EquipableItem are ignored. A trial equip replaces the current item, is
    /// saved and raises the delegate, but leaves lastEquipped alone, so EquipDefault can undo the
    /// trial.
    /// </summary>
    public void EquipItem(StoreItem storeItem, bool isTrial = false) 
    {
        if (storeItem is EquipableItem) 
        {
            EquipableItem equippable = (EquipableItem)storeItem;
            if (equipTypeToEquipped.ContainsKey(equippable.equipType())) 
            {
                equipTypeToEquipped.Remove(equippable.equipType());
            }
            equipTypeToEquipped.Add(equippable.equipType(), storeItem);		

            if (!isTrial) 
            {
                //then mark it as last equipped in case the trial doesn't work out.
                if ( lastEquipped.ContainsKey(equippable.equipType()) )
                    lastEquipped.Remove(equippable.equipType());
                lastEquipped.Add(equippable.equipType(), equippable);
            }

            // just write this out to keychain
            KeychainPrefs.SetString(EquippedKey(equippable.equipType()), storeItem.productKey);
            // The delegate runs after the new key has been written, so a listener that reads
            // KeychainPrefs sees the new item.
            if (equipChangeDelegate != null)
                equipChangeDelegate(storeItem);
        }
    }
    
    /// <summary>
    /// Builds keys such as "EQUIPPED." followed by the EquipType member name, one saved product key
    /// per equip type.
    /// </summary>
    private string EquippedKey( StoreManager.EquipType equipType )
    {
        return "EQUIPPED." + equipType.ToString();
    }
		
    public int GetItemCount(ComsumableType key) {
        return GetItemCount(key.ToString());
    }

    public int GetItemCount(UpgradeableType key) {
        return GetItemCount(key.ToString());
    }
    

    /// <summary>
    /// A key that was never written reads as 0, so unknown or never-bought products count as zero.
    /// </summary>
    public int GetItemCount(string prodKey) {
        if(KeychainPrefs.HasKey(prodKey)) {
            return KeychainPrefs.GetInt(prodKey);
        }
        return 0;
    }
    
    /// <summary>
    /// An item counts as owned when its stored count is above 0; equipables are stored as 1 when
    /// bought.
    /// </summary>
    public bool OwnsItem(string prodKey) {
        if(KeychainPrefs.HasKey(prodKey)) {
            return KeychainPrefs.GetInt(prodKey) > 0;
        }
        return false;
    }

    // Store items by key, for StoreManager.GetItem: a consumable (consumables and mounts), an equipable, or any item held.
    public ItemBase GetConsumable(string itemKey) {
        StoreItem item = StoreManager.instance.GetProduct(itemKey);
        // Mount items are returned here along with consumables; every other product type gives
        // null.
        return (item is ConsumableItem || item is MountItem) ? item : null;
    }

    public ItemBase GetEquipment(string itemKey) {
        StoreItem item = StoreManager.instance.GetProduct(itemKey);
        return (item is EquipableItem) ? item : null;
    }

    public ItemBase GetInventoryItem(string itemKey) {
        // Ownership is checked first, so an item that isn't owned returns null without a store
        // lookup.
        return OwnsItem(itemKey) ? StoreManager.instance.GetProduct(itemKey) : null;
    }
    
    /// <summary>
    /// Each text is registered only once per consumable and is filled with the current count
    /// straight away, so it is correct before the next change.
    /// </summary>
    public void RegisterConsumableText(ComsumableType cType, SpriteText spriteText) {
        if (!consumableDisplays.ContainsKey(cType)) {
            consumableDisplays.Add(cType, new List<SpriteText>());
        }
        if (!consumableDisplays[cType].Contains(spriteText)) {
            consumableDisplays[cType].Add(spriteText);
            spriteText.Text = GetConsumableCount(cType).ToString();
        }
    }

    /// <summary>
    /// Add items to inventory (e.g. HardCurrency, SoftCurrency). Returns new inventory state.
    /// </summary>
    public int AddItemCount(ComsumableType key, int count, TransactionType transactionType) {
        // Passing true makes the consumable-change delegates run before the registered texts below
        // are updated.
        int newCount = AddItemCount(key.ToString(), count, true);
        if(consumableDisplays.ContainsKey(key)) {
            foreach(SpriteText text in consumableDisplays[key]) {
                text.Text = newCount.ToString();
            }
        }
		
		// Only Bucks and Coins build usedItems, so Spins and Resurrects changes are stored and
		// displayed but never reported.
		Dictionary<string, int> usedItems = null;
		switch (key)
		{
			case ComsumableType.Bucks:
				 usedItems = new Dictionary<string, int>() {
                { ComsumableType.Bucks.ToString(), count }
                
				};
			break;
			
			case ComsumableType.Coins:
				usedItems = new Dictionary<string, int>() {
                { ComsumableType.Coins.ToString(), count }
                
				};
			break;
		}
		
		// Example: AddItemCount(Coins, 50, Earned) stores the old count plus 50, updates the
		// texts, logs, and calls Yerdy.EarnedCurrency with {"Coins": 50}. A count of 0 skips
		// reporting entirely.
		if (count != 0 && usedItems != null)
		{
        switch (transactionType)
        {
        case TransactionType.Earned:
            UtilScript.Log("Earned yerdy currency: " + key.ToString() + " - " + count);
            Yerdy.EarnedCurrency(usedItems);
            break;
        
        //purchases of currency are called from the InventoryManager:PurchaseItem - shouldn't need to call here.
        case TransactionType.IAP:
            UtilScript.Log("Purchased yerdy currency: " + key.ToString() + " - " + count);
            break;
        }
		}
        return newCount;
    }

    
    /// <summary>
    /// Add items to inventory (e.g. Upgrade). Returns new inventory state.
    /// </summary>
    public int AddItemCount(UpgradeableType key, int count) {
        // Upgrade counts are levels. Passing false keeps the consumable delegates silent, but the
        // equip delegate is called with null so listeners can refresh.
        int newCount = AddItemCount(key.ToString(), count, false);
        if (equipChangeDelegate != null)
            equipChangeDelegate(null);
        return newCount;
    }
    
    /// <summary>
    /// Add items to inventory (e.g. tree, vacuum upgrade 1). Returns new inventory state.
    /// </summary>
    public int AddItemCount(string inventoryItemType, int count, bool isConsumable) {
        // No bounds check: a negative count lowers the stored value and can push it below zero.
        int initialAmount = GetItemCount(inventoryItemType);
        KeychainPrefs.SetInt(inventoryItemType, initialAmount + count);
        
        if(isConsumable && consumableChangeDelegates != null) {
            foreach(OnConsumableChanged del in consumableChangeDelegates) {
                del();
            }
        }
        return initialAmount + count;
    }
    
    // for upgrades
    private void SaveNewUpgradeValue(UpgradeableType key, float val)
    {
        // The boost is stored beside the level, under the upgrade name followed by "Value".
        KeychainPrefs.SetFloat(key.ToString() + "Value", val);
    }
    public float GetUpgradeValue(UpgradeableType key) {
        // The boost is read only after a level count exists for the upgrade; otherwise the result
        // is 0.
        if(KeychainPrefs.HasKey(key.ToString())) {
            return KeychainPrefs.GetFloat(key.ToString() + "Value");
        }
        return 0;
    }

    /// <summary>
    /// For purchases with any type of currency.
    /// Upgrades are purchased one level at a time. Passing in an Upgrade 
    /// increases it to the following level. Passing in another kind of
    /// upgrade item effectively unlocks the item. 
    /// </summary>
    public void PurchaseItem(StoreItem item, PurchaseType purchaseType) {
        // Sets the no-ads flag if needed, logs the purchase, grants the item through the first
        // matching type branch, reports non-cash spending, commits stats, and saves KeychainPrefs
        // last, after all of this purchase's writes.
        UtilScript.Log("InventoryManager: Purchasing Item " + item);
        if ( item.isNoAds )
        {
            KeychainPrefs.SetInt(NO_ADS_KEY, 1);
        }

        // analytics
        StatsTracking.logEvent("Purchased Something",
               new string[] { "product", "origin", "purchased with" },
               new string[] { item.productName, StorePopupManager.origin != null ? StorePopupManager.origin : InAppPurchaseManager.directOrigin, purchaseType.ToString() });

        // Determine what to do base on item type. Three types of items:
        // equipable, consumable, and upgrade
        if(item is EquipableItem) {
            StatsTracking.logEvent("Purchased " + item.GetType(),
                                   new string[] { "product", "origin", "purchased with" },
                                   new string[] { item.productName, StorePopupManager.origin != null ? StorePopupManager.origin : InAppPurchaseManager.directOrigin, purchaseType.ToString() });
            // Rebuying an equipable item sets the same value of 1 again; it never adds to it.
            KeychainPrefs.SetInt(item.productKey, 1);
        } else if (item is MountItem) {
            StatsTracking.logEvent("Purchased Consumable",
               new string[] { "product", "origin", "purchased with" },
               new string[] { item.productName, StorePopupManager.origin != null ? StorePopupManager.origin : InAppPurchaseManager.directOrigin, purchaseType.ToString() });
            MountItem mountItem = (MountItem)item;
            // Each mount purchase adds 1 to the mount's count without calling the consumable
            // delegates.
            AddItemCount(mountItem.productKey, 1, false);
        } else if(item is ConsumableItem) {
            YerdyHandler.Instance.LogFeature("Purchased Consumable");
            StatsTracking.logEvent("Purchased Consumable",
                                   new string[] { "product", "origin", "purchased with" },
                                   new string[] { item.productName, StorePopupManager.origin != null ? StorePopupManager.origin : InAppPurchaseManager.directOrigin, purchaseType.ToString() });
            
            ConsumableItem consumableItem = (ConsumableItem)item;
            TransactionType transactionType = TransactionType.IAP;
            if (purchaseType == PurchaseType.RealCash || purchaseType == PurchaseType.RestoredPurchase) {
                transactionType = TransactionType.IAP;
            }
            // Adds the pack's numberOfConsumables; with the IAP transaction type it only logs and
            // does not report to Yerdy.EarnedCurrency.
            AddItemCount (consumableItem.consumableType, consumableItem.numberOfConsumables, transactionType); //It's an amo pack, it is added to user inventory
        } else if (item is UpgradeItem) {
            UpgradeItem upgradeItem = (UpgradeItem)item;
            // Example: the first purchase makes level 1 and saves levelBoosts[0]; the third saves
            // levelBoosts[2]. Buying past the array's length throws IndexOutOfRangeException.
            int newLevel = AddItemCount(upgradeItem.upgradableType, 1);
            StatsTracking.logEvent("Purchased Upgrade",
                                   new string[] { "product", "level", "origin", "purchased with" },
                                   new string[] { item.productName, newLevel.ToString(), StorePopupManager.origin != null ? StorePopupManager.origin : InAppPurchaseManager.directOrigin, purchaseType.ToString() });
            SaveNewUpgradeValue(upgradeItem.upgradableType, upgradeItem.levelBoosts[newLevel-1]);
        } else if (item is ProductBundle) {
			bool doIT = false;
			
			// Bundle currency is granted here only when the PurchasedViaYerdy flag is set (a purchase
			// grants it in ProductBundle.CompletePurchase); the flag is deleted after use, so one flag
			// grants one bundle.

			if (doIT || KeychainPrefs.HasKey("PurchasedViaYerdy")) {
                TransactionType transactionType = TransactionType.IAP;
                ProductBundle bundle = (ProductBundle)item;
                UtilScript.Log("Actually Adding bundle currency");
                // Both bundle amounts go through the ComsumableType overload, so their displays
                // and the consumable delegates update as for any other grant.
                AddItemCount(ComsumableType.Bucks, bundle.premiumCurrencyAmount, transactionType);
                AddItemCount(ComsumableType.Coins, bundle.softCurrencyAmount, transactionType);
                KeychainPrefs.DeleteKey("PurchasedViaYerdy");
            }
        } 
        
        // Purchases paid with in-game currency, or granted by achievements, levels and spinner
        // rewards, report the item's current price in its currency. Real-cash and restored
        // purchases skip this report.
        if (purchaseType != PurchaseType.RealCash &&
			purchaseType != PurchaseType.RestoredPurchase) {
            var usedItems = new Dictionary<string, int>() {
                { item.GetCurrencyUsed().ToString(), item.GetCurrentPrice(StoreManager.instance) }
            };
            Yerdy.PurchasedItem(item.name, usedItems, false);
        }
        
        StatsTracking.CommitLogTransaction();

        KeychainPrefs.Save();
        
    }
    
    /// <summary>
    /// Only a stored value of exactly 1 counts as purchased, and a missing key reads as false.
    /// </summary>
    public bool IsNoAdsPurchased(  )
    {
        if ( KeychainPrefs.HasKey( NO_ADS_KEY ) )
        {
            return KeychainPrefs.GetInt( NO_ADS_KEY ) == 1;
        }
        return false;
    }

    /// <summary>
    /// Consumables are granted every time an achievement completes. Other items are granted only if
    /// not already owned, so an item that is already owned is not granted again.
    /// </summary>
    public void AchievementComplete(StoreItem item) {
        if(item.isConsumable || !OwnsItem(item.productKey)) {
            PurchaseItem(item, PurchaseType.Achievement);
        }
        if("Amazon" == GameConstants.app_platform)
            System.GC.Collect();
    }
}
