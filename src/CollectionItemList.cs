/*
 * Fills a horizontal scroll list with one entry for every collectable CollectionManager loaded. It
 * builds entries over several frames: each is made from the listItemObj prefab, moved to the
 * clipping camera's layer and kept invisible until all are placed. It then shows them and sets
 * enableScrollButtons on the manager, which unlocks the arrows and back button. The arrow methods
 * step one item by turning the scroll position into an index.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CollectionItemList : AbstractItemsList 
{
	public UIListItemContainer listItemObj;
	public UIScrollList list;
	
	private CollectionManager collectionManager;
	
	public static CollectionItemList instance;
	
	public ItemButton itemButtonPrefab;
	
	public float verticalSpacingBetweenButtons = 0.03f;
	
	public GameObject clippingCamera;
	
	private int clippingLayer;
	
	void Awake()
	{
		if (instance != null)
		{
			Destroy(gameObject);
			return;
		}
		
		instance = this;
		// The layer is read once here and later given to every list entry so the clipping camera
		// draws them.
		clippingLayer = clippingCamera.layer;
	}
		
	// Use this for initialization
	void Start () 
	{
	
	}
	
	public override void UnloadListItems()
	{
		// Only scrolls back to the start; entries stay until the next load clears the list.
		list.ScrollListTo(0);
	}
	
	public void ScrollLeft()
	{
		float scrollPos = list.ScrollPosition;
		
		// The position runs from 0 to 1 across the list, so with 5 items and position 0.5 the
		// index is round(0.5 × 4) = 2, and ScrollLeft moves to item 1.
		int curIdx = Mathf.RoundToInt(scrollPos * (list.Count-1));
		
		if (curIdx > 0)
		{
			list.ScrollToItem(list.GetItem(curIdx-1), 0.25f, EZAnimation.EASING_TYPE.Linear);
		}
	}
	
	public void ScrollRight()
	{
		float scrollPos = list.ScrollPosition;
		
		int curIdx = Mathf.RoundToInt(scrollPos * (list.Count-1));
		
		UtilScript.Log("scrollPos :" + scrollPos + " currentIdx :" + curIdx);
		
		if (curIdx < list.Count-1)
		{
			list.ScrollToItem(list.GetItem(curIdx+1), 0.25f, EZAnimation.EASING_TYPE.Linear);
		}
	}
	
	public override void LoadListItemsByCategory(params StoreManager.CategoryType[] categories)
	{
		
	}
	
	public override void LoadListItems(List<int> predefinedList = null)
	{
		StartCoroutine(LoadListItemsAsync(predefinedList));
	}
	
	private IEnumerator LoadListItemsAsync(List<int> predefinedList)
	{
		// A prefab without CollectionListItem ends the load, and the scroll buttons then stay
		// locked.
		if (listItemObj.GetComponent<CollectionListItem>() == null)
		{
			UtilScript.LogError("I don't recognize the Item Obj prefab specified on CollectionItemList, must be a CollectionListItem ");
			yield break;
		}
		
		storeItemButtons = new List<ItemButton>();
		
		// Clearing first keeps a reload from adding the entries a second time.
		list.ClearList(true);

		List<MeshRenderer> renderers = new List<MeshRenderer>();

		foreach (Collectable collectable in CollectionManager.instance.allCollectables)
		{
			//The list is the thing that's being clipped, we pass in a listitem that contains our gameobject
			UIListItemContainer temp = (UIListItemContainer)Instantiate(listItemObj);
			CollectionListItem collectionItem = temp.GetComponent<CollectionListItem>();
			
			collectionItem.UpdateWithCollectable(collectable);
			
			temp.MakeChild(collectionItem.gameObject);
			
			MeshRenderer[] r = collectionItem.GetComponentsInChildren<MeshRenderer>();

			foreach(MeshRenderer mr in r) {
				// Renderers stay hidden until every entry is in place, so items are not seen at
				// their positions before repositioning.
				mr.enabled = false;
			}
			renderers.AddRange(r);

			UtilScript.SetLayerRecursively(temp.gameObject, clippingLayer);
			UtilScript.SetLayerRecursively(collectionItem.gameObject, clippingLayer);
			
			// Yields one frame per collectable, spreading the load over the frames.
			yield return null;
			
			list.AddItem(temp);
			list.RepositionItems();
		}
		
		//Hack to fix repositioning bug
		list.RepositionItems();

		foreach(MeshRenderer mr in renderers) {
			mr.enabled = true;
		}
			

		
		collectionManager = CollectionManager.GetInstance;
		
		// The manager only accepts arrow and back input after this flag is set, so input waits for
		// the full list.
		if(collectionManager) { 
			collectionManager.enableScrollButtons = true;
		}
			
		yield return null;
	}
}
