/*
 * A store button where a tap only toggles selection and shows the sale-price state; buying is a
 * separate call that sends the item to the in-app purchase manager for real money.
 */
using UnityEngine;

public class ItemButtonSelectThenBuy : ItemButton {
	
	#region implemented abstract members of ItemButton
	
	protected override void  StoreItemClicked (ref POINTER_INFO ptr)
	{
		// Taps are ignored while the store dialog is visible.
		if (storeManager.dialog.gameObject.active == true)
			return;
		
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) {
			if (IsCurrentlySelected ()) 
				SetUnselected (false);
			else {
				SetSelected (false);
				SetState (2);			// on sale price
				UtilScript.Log ("HandleBuy skipped on this type of button");
			}
		}
		
	}
	
	public override void HandleBuyClick ()
	{
		if(InAppPurchaseManager.instance)
		{
			// The purchase type is recorded before the purchase starts.
			currentPurchaseType=InventoryManager.PurchaseType.RealCash;
			InAppPurchaseManager.instance.StartPurchase (storeItem,PurchaseComplete, PurchaseCanceled);
		}
		else
		{
			UtilScript.LogError ("InAppPurchaseManager needs to be added to scene!");
		}
	}
	#endregion

	
	
}
