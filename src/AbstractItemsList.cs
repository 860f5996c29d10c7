/*
 * Base for scrollable lists of item rows. Each subclass fills and empties its list through the
 * abstract load and unload methods and records any buttons it creates in storeItemButtons.
 * UpdateAffordability then refreshes every recorded button in one pass.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class AbstractItemsList : MonoBehaviour
{
	/* SIGNALS */
	public delegate void OnFinishedLoading();
	public OnFinishedLoading onFinishedLoading;
	/* ========================================== */
	public bool isLoading;
	public List<ItemButton> storeItemButtons;
	
	public Dictionary<StoreManager.EquipType, ItemButton> typeToEquipped = new Dictionary<StoreManager.EquipType, ItemButton>();
	
	/* Abstract methods */
	public abstract void LoadListItems(List<int> predefinedList = null);
	public abstract void LoadListItemsByCategory(params StoreManager.CategoryType[] categories);
	public abstract void UnloadListItems();
	/* ==================== */
	/* Empty virtual methods */
	public virtual void LoadListItemsBySubCategory(string[] subCategory){}
	public virtual void ListItemResized(){}
	public virtual void CancelLoad(){}
	public virtual void ResetIsLoading(){}
	/* ========================================== */
	
	public void UpdateAffordability()
	{
		// The null check lets a refresh run before any load has assigned the list.
		if(storeItemButtons!=null)
		{
			foreach(ItemButton itemButton in storeItemButtons)
			{
				itemButton.UpdateAffordability();
			}
		}
	}
	
}
