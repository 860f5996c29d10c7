/*
 * A concrete StoreManager. It loads its catalogue from the "Products" resource folder and reports
 * the Coins count as the premium balance. Ownership and purchases go through InventoryManager:
 * consumables and upgrades never count as owned, while other items are owned once their count is
 * above zero. Each purchase first deducts any game-currency price and then grants the item. Every
 * item list registered for currency updates has its affordability refreshed by
 * UpdateConsumableValues.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VersusStoreManager : StoreManager
{
    /// <summary>
    /// Lists refreshed by UpdateConsumableValues; RegisterBuyableItemList keeps each list in it
    /// only once.
    /// </summary>
    private List<AbstractItemsList> buyableItemLists = new List<AbstractItemsList>();

    public override string STORE_ROOT_PATH()
    {
        return "Products";
    }

    public override string DLC_CLOUD_BUCKET()
    {
        return "Streaker";
    }

    public override bool DLC_ENABLED()
    {
        return GameConstants.downloadContentEnabled;
    }

    public override string CURRENCY_NAME()
    {
        return "Rings";
    }

    void Start()
    {
        InitStoreManager();
    }

    /// <summary>
    /// Duplicate registrations are ignored, so each list is refreshed only once per update.
    /// </summary>
    public override void RegisterBuyableItemList(AbstractItemsList itemlist)
    {
        if (!buyableItemLists.Contains(itemlist))
        {
            buyableItemLists.Add(itemlist);
        }
    }

    protected override void InitializePreview()
    {
    }

    public override void UpdateConsumableValues()
    {
        foreach (AbstractItemsList itemList in buyableItemLists)
        {
            itemList.UpdateAffordability();
        }
    }

    public override int GetCurrentBalance()
    {
        return InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Coins);
    }

    /// <summary>
    /// ConsumableItem and UpgradeItem are never reported as owned; whether an upgrade is maxed is
    /// checked separately in purchaseAndEquipItem.
    /// </summary>
    public override bool isOwned(StoreItem storeItem)
    {
        if (storeItem is ConsumableItem || storeItem is UpgradeItem)
        {
            return false;
        }

        return InventoryManager.instance.GetItemCount(storeItem.productKey) > 0;
    }

    /// <summary>
    /// Items flagged isConsumable can always be bought; any other item can be bought only while not
    /// owned.
    /// </summary>
    public override bool canPurchase(StoreItem storeItem)
    {
        if (storeItem.isConsumable)
        {
            return true;
        }

        if (isOwned(storeItem))
        {
            return false;
        }

        return true;
    }

    public override bool isEquipped(StoreItem storeItem)
    {
        return InventoryManager.instance.IsEquipped(storeItem);
    }

    /// <summary>
    /// This does not check the balance. StoreManager.purchaseAndEquipItem calls CanAfford first, so
    /// a direct call can drive the currency count below the price.
    /// </summary>
    public override void purchaseItem(StoreItem storeItem, InventoryManager.PurchaseType purchaseType)
    {
        CheckStoreAchievements(storeItem, purchaseType);

        // The price is deducted as a negative count, logged as a Spent transaction, in whichever
        // currency the item uses. Real-money items are granted without a deduction.
        if (storeItem.usesInGameCurrency)
        {
            int price = storeItem.GetCurrentPrice(this);
            InventoryManager.ComsumableType currency = storeItem.GetCurrencyUsed();
            InventoryManager.instance.AddItemCount(currency, -price, InventoryManager.TransactionType.Spent);
        }

        InventoryManager.instance.PurchaseItem(storeItem, purchaseType);
    }

    public override void SaveEquippedItem(StoreItem storeItem)
    {
        if (storeItem is EquipableItem)
        {
            InventoryManager.instance.EquipItem(storeItem, false);
        }
    }

    private void CheckStoreAchievements(StoreItem storeItem, InventoryManager.PurchaseType purchaseType)
    {
    }
}
