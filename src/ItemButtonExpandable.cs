/*
 * Store list entry that switches between a collapsed and an expanded layout, with the buy and
 * equip buttons inside the part shown only when expanded. Start hooks tap handlers to the buttons
 * and records each shifted object's original local y. ExpandClicked moves those objects up and
 * enlarges the toggles; SetUnselected puts them back at the recorded heights, so Start must run
 * before any collapse. After each size change the owning list is told through ListItemResized.
 */
using UnityEngine;

/// <summary>
/// An item button class for items that contain extra buttons and have the capability of being larger when selected.
/// </summary>
public class ItemButtonExpandable : ItemButton
{
	public GameObject hideUntilExpandOBj;
	public GameObject expandIcon;
	public GameObject equippedCheck;
	bool isExpanded = false;
	/// <summary>
	/// Expanding shifts each listed object up by full minus closed minus yAdjustmentFactor: .27 -
	/// .17 - .055 = .045.
	/// </summary>
	private float fullButtonHeight = .27f;
	private float closedButtonHeight = .17f;
	private float yAdjustmentFactor = .055f;
	/// <summary>
	/// Added to the name overlay's restored y on collapse when the item is not an UpgradeItem, e.g.
	/// 0.1 becomes 0.07.
	/// </summary>
	private float nameYAdjustNoProgress = -.03f;
	public UIButton buyButton;
	public UIButton equipButton;
	public GameObject[] objectsToShiftOnExpand;
	/// <summary>
	/// Matches objectsToShiftOnExpand by index; SetUnselected reads it to restore positions.
	/// </summary>
	private float[] objectsToShiftOrigHeight;
	public UIStateToggleBtn expandToggleButton;//the new button
	public UIButton expandRegButton; //in case we dont use button states
	public UIStateToggleBtn expandToggleIcon; //offsetting by an icon
	
	void Awake()
	{
		base.Awake();
	}

	void Start()
	{
		
		storeManager = StoreManager.instance;
		
		if(expandToggleButton)
		{
			expandToggleButton.AddInputDelegate(this.ExpandClicked);
		}
		if(expandRegButton)
		{
			expandRegButton.AddInputDelegate(this.ExpandClicked);
		}
		
		buyButton.AddInputDelegate(this.BuyClicked);
		equipButton.AddInputDelegate(this.EquipClicked);
		if(backgroundSprite)
		{
			backgroundSprite.autoResize = true;
		}
		// Collapse restores these absolute heights rather than undoing the shift, and expand runs
		// only while collapsed, so repeated toggles cannot drift.
		objectsToShiftOrigHeight = new float[objectsToShiftOnExpand.Length];
		int i = 0;
		foreach(GameObject obj in objectsToShiftOnExpand)
		{
			objectsToShiftOrigHeight[i++] = obj.transform.localPosition.y;
		}
	}
	
	public override void UpdateButtonState (StoreItem item, bool onPurchase = false)
	{
		base.UpdateButtonState(item, onPurchase);
		// The equipped check and mark are set before the collapse below.
		if(storeManager.isEquipped(storeItem))
		{
			MarkAsEquipped();
		}
		else
		{
			MarkAsUnequipped();
		}
		// A just-bought consumable or upgrade keeps its current layout; every other refresh
		// collapses the item.
		if(onPurchase && (storeItem is ConsumableItem || storeItem is UpgradeItem))
		{
			
		}
		else
		{
			SetUnselected(false);
		}
		// Items unlocked by achievement never show the buy button.
		if(storeItem.unlockWithAchievement != null)
		{
			buyButton.gameObject.SetActiveRecursively(false);
		}
		CheckMountBuyable();
	}

	/// <summary>
	/// Hides the buy button for a mount whose upgrade is already maxed.
	/// </summary>
	private void CheckMountBuyable()
	{
		if(storeItem is MountItem)
		{
			MountItem mount = (MountItem)storeItem;
			if(mount.mountUpgrade != null)
			{
				if(mount.mountUpgrade.IsMaxed() == true)
				{
					buyButton.gameObject.SetActiveRecursively(false);
				}
			}
		}
	}
	
	/// <summary>
	/// Used by base class when it is clicked; base does the error handling and tab opens.
	/// </summary>
	protected override void StoreItemClicked(ref POINTER_INFO pointer)
	{
		// Taps are ignored while the store dialog is showing.
		if (storeManager.dialog.gameObject.active) return;
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			SetSelected(true, false);
			HandleBuyClick();
		}
	}
	
	/// <summary>
	/// The expand button was clicked, so expand or collapse this item.
	/// </summary>
	private void ExpandClicked(ref POINTER_INFO pointer)
	{
		if (storeManager.dialog.gameObject.active) return;
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			// A tap while expanded collapses through SetUnselected.
			if(!isExpanded)
			{
				SetSelected(false, false);
				
					hideUntilExpandOBj.SetActiveRecursively(true);
					CheckMountBuyable();
				// Start also allows only expandRegButton to be assigned.
				if(expandToggleButton != null) expandToggleButton.SetSize(expandToggleButton.width, fullButtonHeight);
				if(expandToggleIcon != null)
				{
					expandToggleIcon.SetSize(expandToggleIcon.width, fullButtonHeight); 
				}
				foreach(GameObject obj in objectsToShiftOnExpand)
				{
					float newHeight = obj.transform.localPosition.y + fullButtonHeight - closedButtonHeight - yAdjustmentFactor;
					obj.transform.localPosition = new Vector3(obj.transform.localPosition.x, newHeight, obj.transform.localPosition.z);
				}
				expandIcon.SetActiveRecursively(false);
				// Buy is hidden when the item is not buyable or is unlocked by achievement.
				if(!storeItem.IsBuyable(-1) || storeItem.unlockWithAchievement != null) //if its not buyable
				{
					buyButton.gameObject.SetActiveRecursively(false);
				}
							
				// Equip is hidden when the item cannot be equipped or already is.
				if(!storeItem.isEquippable() || storeItem.isEquipped())
				{
					equipButton.gameObject.SetActiveRecursively(false);
				}
			
				isExpanded = true;
			}
			else
			{
				SetUnselected(false);
			}
			// Runs after both expand and collapse so the list can lay out again.
			itemsList.ListItemResized();
		}
	}
	
	public override void SetUnselected (bool unequipping)
	{
		if(unequipping)
		{
			MarkAsUnequipped();
		}
		hideUntilExpandOBj.SetActiveRecursively(false);
		if(expandToggleButton != null) expandToggleButton.SetSize(expandToggleButton.width, closedButtonHeight);
		if(expandToggleIcon)
		{
			expandToggleIcon.SetSize(expandToggleIcon.width, closedButtonHeight);
		}
		int i = 0; 
		foreach(GameObject obj in objectsToShiftOnExpand)
		{
			float newHeight = objectsToShiftOrigHeight[i++];
			// Only the name overlay gets the extra offset, and only for non-upgrade items.
			if(obj == nameTextOverlay.gameObject && !(storeItem is UpgradeItem))
			{
				newHeight += nameYAdjustNoProgress;
			}
			obj.transform.localPosition = new Vector3(obj.transform.localPosition.x, newHeight, obj.transform.localPosition.z);
		}
		// The expand icon is shown again only if this object is active.
		if(gameObject.active)
		    expandIcon.SetActiveRecursively(true);
		isExpanded = false;
		// The list may be unassigned here, so it is checked before the resize call.
		if(itemsList != null)
		{
			itemsList.ListItemResized();
		}
	}
	
	/// <summary>
	/// The buy button was tapped; hand the purchase to the base class.
	/// </summary>
	private void BuyClicked(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{			
			HandleBuyClick();
		}
	}
	
	
	private void EquipClicked(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			UtilScript.Log("Equip clicked");
			// The item collapses after equipping; the check mark is shown only if the store
			// confirms the item is equipped.
			EquipItem(true);
			
			SetUnselected(false);
			if(storeManager.isEquipped(storeItem))
			{
				MarkAsEquipped();
			}
		}
	}
	
	private void MarkAsEquipped()
	{
		// Toggle state 0 marks the item as equipped and state 1 as not equipped.
		if(expandToggleButton != null) expandToggleButton.SetToggleState(0);
		if(expandToggleIcon != null) expandToggleIcon.SetToggleState(0);
		equippedCheck.active = true;
		equipButton.gameObject.SetActiveRecursively(false);
	}
	
	private void MarkAsUnequipped()
	{
		if(expandToggleButton != null) expandToggleButton.SetToggleState(1);
		if(expandToggleIcon != null) expandToggleIcon.SetToggleState(1);
		equippedCheck.active = false;
	}
}
