/*
 * Shows the player's count of one consumable and opens the in-app store on that consumable's tab
 * when its button is tapped. The count text is set in Start and again in OnEnable, and it is
 * handed to InventoryManager under the same consumable type.
 */
using UnityEngine;

public class BucksWidget : MonoBehaviour
{
   public UIButton moreBucksButton;
   public SpriteText bucksCountText;
   public StorePopupManager inAppStore;
   
   // string for  delayedIAPCloser  
   public string origin;
   public bool reopenStoreOnClose = true;
   
   /// <summary>
   /// Picks which count is shown and which store tab opens; any type other than Bucks opens the
   /// Gems tab.
   /// </summary>
   public InventoryManager.ComsumableType consumableType = InventoryManager.ComsumableType.Bucks;
   
   // Use this for initialization
   void Start ()
   {
      if (moreBucksButton != null)
      {
         moreBucksButton.AddInputDelegate(BucksClicked);
      }

      bucksCountText.Text = InventoryManager.GetConsumableCount(consumableType).ToString();
      
      InventoryManager.instance.RegisterConsumableText(consumableType, bucksCountText);

   }

   void OnEnable ()
   {
      // need to update all active bucks widgets if bucks are added while other bucks widget are inactive
      
      if (InventoryManager.instance != null)
      {
         // The null check covers OnEnable running before InventoryManager exists; Start sets the
         // text in that case.
         bucksCountText.Text = InventoryManager.GetConsumableCount(consumableType).ToString();
      }
   }
   
   void BucksClicked (ref POINTER_INFO pointer)
   {
      if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP)
      {
         // Taps do nothing while the store already shows this widget's tab; a coins widget maps to
         // the Gems tab.
         if(inAppStore.ShowingCategory("Bucks") && consumableType ==  InventoryManager.ComsumableType.Bucks)
         {
            Debug.LogError("Already showing bucks");
            return;
         }
         
         if(inAppStore.ShowingCategory("Gems") && consumableType == InventoryManager.ComsumableType.Coins)
         {
            Debug.LogError("Already showing coins");
            return;
         }
         
         GameHud.GetInstance.PlayButtonSound();
         
         if(consumableType ==  InventoryManager.ComsumableType.Bucks)
         {
            // The store opens with this type's tab first, followed by the same three shared tabs;
            // origin and reopenStoreOnClose are passed through unchanged.
            inAppStore.ActivateWithSubCategory(origin, new string[] { "Bucks",  "No Ads" , "Special Offers" , "Starter Bundles"}, -1.5f, reopenStoreOnClose);
         }
         else 
         {
            inAppStore.ActivateWithSubCategory(origin, new string[] { "Gems",  "No Ads" , "Special Offers" , "Starter Bundles"}, -1.5f, reopenStoreOnClose);
         }
         
         // close out if in-game popup   
         
         if(GameHud.GetInstance.storePopup.popupIsActive)
         {
            GameHud.GetInstance.storePopup.Deactivate();
         }
   
      }
   }
}
