/*
 * Grants a purchased bundle's contents. Coins and bucks are added as an IAP transaction, then each
 * award adds its paired count or marks itself owned, and the prefs are saved at the end.
 */
using UnityEngine;

public class ProductBundle : StoreItem {
    public int softCurrencyAmount;
    public int premiumCurrencyAmount;
    public StoreItem[] productAwards;
    public int[] productCounts;

    public ProductBundle() {
    }

    public void CompletePurchase() {
        Debug.Log("Completing purchase of bundle " + productName);
        InventoryManager.instance.AddItemCount(InventoryManager.ComsumableType.Coins, softCurrencyAmount, InventoryManager.TransactionType.IAP);
        InventoryManager.instance.AddItemCount(InventoryManager.ComsumableType.Bucks, premiumCurrencyAmount, InventoryManager.TransactionType.IAP);

        // productCounts is read by award position, so it needs at least as many entries as
        // productAwards; index grows for every award, including unmatched types.
        int index = 0;
        foreach(StoreItem item in productAwards) {
            if(item is MountItem) {
                MountItem mountItem = (MountItem) item;
                InventoryManager.instance.AddItemCount(mountItem.productKey, productCounts[index], false);
            }
            else if(item is EquipableItem) {
                // Equipable awards ignore their count and just set the ownership flag to 1.
                KeychainPrefs.SetInt(item.productKey, 1);
            }
            index++;
        }
		
		Debug.Log("Completed purchase of bundle " + productName);
		//save the prefs
        KeychainPrefs.Save();
    }
}
