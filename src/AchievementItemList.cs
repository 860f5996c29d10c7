/*
 * Builds the achievements scroll list inside a coroutine. Each load gathers every achievement from
 * AchievementsManager, sorts them, and adds one row per achievement, or only rows whose
 * displayOrder appears in the given list. Achievements with a reward also get an ItemButton placed
 * under their row and recorded in storeItemButtons, so the base class can refresh affordability.
 * Every created object is moved to the clipping camera's layer. Awake must run before any load,
 * because it sets the static instance and captures that layer.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

public class AchievementItemList : AbstractItemsList{
	
	public UIListItemContainer listItemObj;
	public UIScrollList list;
	public static AchievementItemList instance;
	public float verticalSpacingBetweenButtons = 0.03f;
	public ItemButton itemButtonPrefab;
	public GameObject clippingCamera;
	
	/// <summary>
	/// Taken from clippingCamera once in Awake and applied to every row and reward button.
	/// </summary>
	private int clippingLayer;
		
	// Use this for initialization
	void Awake () {
		UtilScript.Log("deactivate game center button");
		instance = this;
		this.clippingLayer = this.clippingCamera.layer;
	}
	
	// Use this for initialization
	void Start () {
	}
	
	public override void UnloadListItems()
	{
		// A load still running would go on adding rows to the emptied list.
		StopAllCoroutines();
		list.ScrollListTo(0);
		list.ClearList(true);
	}
	
	public override void LoadListItemsByCategory(params StoreManager.CategoryType[] categories)
	{
	}
	
	public override void LoadListItems(List<int> predefinedList = null)
	{
		// A load still running is stopped, so its rows are not added beside the new load's.
		StopAllCoroutines();
		StartCoroutine( LoadListItemsAsync( predefinedList ) );
	}
	
	private System.Collections.IEnumerator LoadListItemsAsync(List<int> predefinedList)
	{
		// The prefab is checked before anything is cleared, so a wrong prefab leaves the current
		// rows in place.
		if( listItemObj.GetComponent<AchievementListItem>() == null )
		{
			UtilScript.LogError( "I don't recognize the Llist Item Obj prefab specified on AchievementItemList on a scroll list" );
			
			yield break;
		}
		// A new list replaces the old one, so buttons from an earlier load are no longer refreshed
		// by UpdateAffordability.
		this.storeItemButtons = new List<ItemButton>();
		list.ClearList(true);
		
		
		List<Achievement> achievementList= new List<Achievement>();
		
		foreach (KeyValuePair<string, Achievement> entry in AchievementsManager.instance.GetCodeToAchievementsDict())
		{
			Achievement currAchievement = entry.Value;
			achievementList.Add(currAchievement);
		}
		// Sort with no comparer uses Achievement's default ordering, and the rows appear in that
		// order.
		achievementList.Sort();
		
		if(predefinedList!=null)
		{
			foreach(Achievement currAchievement in achievementList)
			{
				// The filter matches displayOrder values, not positions, and keeps the sorted
				// order. With a list of {4, 1}, the achievements whose displayOrder is 1 or 4 are
				// shown in sorted order, not in the order the list gives.
				if(predefinedList.Contains(currAchievement.displayOrder))
				{
					// Short waits spread creation across frames instead of building every row in
					// one frame; they come before a row is made, so a list closed meanwhile leaves
					// no row outside it.
					yield return new WaitForSeconds(.02f);
					// Rows with a reward wait 0.045 s in all instead of 0.02 s.
					if(currAchievement.rewardItem!=null)
						yield return new WaitForSeconds(.025f);
					
					UIListItemContainer temp = (UIListItemContainer)UnityEngine.Object.Instantiate(listItemObj);
					
					AchievementListItem listItem = temp.GetComponent<AchievementListItem>();
					listItem.gameObject.name  = currAchievement.achievementName;
					listItem.SetAchievement(currAchievement);
					if(currAchievement.rewardItem!=null)
					{
						
						ItemButton itemButton = UnityEngine.Object.Instantiate(this.itemButtonPrefab) as ItemButton;
						
						itemButton.gameObject.name = currAchievement.rewardItem.productName.ToString();
						itemButton.InitWith(currAchievement.rewardItem, this, null);
						itemButton.transform.parent = listItem.transform;
						// A fixed offset inside the row; the slightly positive z places the button
						// behind the row's own surface on that axis.
						itemButton.transform.localPosition = new Vector3(-37, -14, .05f);
						
						storeItemButtons.Add(itemButton);
					}
					
					UtilScript.SetLayerRecursively(temp.gameObject, clippingLayer);
					UtilScript.SetLayerRecursively(listItem.gameObject, clippingLayer);
					
					list.AddItem(temp);
					// The slider is set up again after each row. The check uses the size of
					// predefinedList, not the number of matched rows. Ten requested numbers with
					// only three matches still show the slider, while six requested numbers hide
					// and disable it.
					if (this.list.slider){
					if (predefinedList.Count < 7){
						this.list.slider.GetKnob().controlIsEnabled = false;
						this.list.slider.GetKnob().SetSize(0,0);
						this.list.slider.SetSize(0,0);
					}
						else{
					    this.list.slider.GetKnob().controlIsEnabled = true;
						this.list.slider.SetSize(1.35f, .02f);
						this.list.slider.GetKnob().SetSize(.2f, .02f);
						}
					}
				}
			}
		}
		else{
		foreach(Achievement currAchievement in achievementList)
		{
			{
				yield return new WaitForSeconds(.02f);
				if(currAchievement.rewardItem!=null)
					yield return new WaitForSeconds( 0.05f );
				// The unfiltered branch spawns objects at y = -100 and waits 0.07 s for reward
				// rows. It leaves the slider unchanged.
				UIListItemContainer temp = (UIListItemContainer)UnityEngine.Object.Instantiate(listItemObj, new Vector3(0,-100,0), Quaternion.identity);
				
				AchievementListItem listItem = temp.GetComponent<AchievementListItem>();
				listItem.gameObject.name  = currAchievement.achievementName;
				listItem.SetAchievement(currAchievement);			
				
				if(currAchievement.rewardItem!=null)
				{
					ItemButton itemButton = UnityEngine.Object.Instantiate(this.itemButtonPrefab, new Vector3(0,-100,0), Quaternion.identity) as ItemButton;
					
					itemButton.gameObject.name = currAchievement.rewardItem.productName.ToString();
					itemButton.InitWith(currAchievement.rewardItem, this, null);
					itemButton.transform.parent = listItem.transform;
					itemButton.transform.localPosition = new Vector3(-37, -14, .05f);
			
					storeItemButtons.Add(itemButton);
				}
				UtilScript.SetLayerRecursively(temp.gameObject, clippingLayer);
				UtilScript.SetLayerRecursively(listItem.gameObject, clippingLayer);
				list.AddItem(temp);
			}
		}
		}
		// The badge count resets only when every row is built; a load stopped by UnloadListItems
		// or a new load never reaches this line.
		BadgeUtility.ResetNewAchievementCount(BadgeUtility.BadgeableItem.Achievement);
	}
}
