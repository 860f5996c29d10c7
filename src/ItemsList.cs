/*
 * Builds the store's scrolling list of item buttons from the StoreItem assets under the store root
 * path in Resources, plus any in a downloaded asset bundle, and pages through it with previous and
 * next arrows. Start may begin a content check, and the check's callbacks hide the loading dialog,
 * clear the downloading flag and, when there is new content, reload the list. LoadListItems clears
 * the list and runs LoadButtons, which gathers the items and hands them to AddButtonsToList to
 * sort, spawn buttons and select one. The row count found there drives both arrow visibility and
 * page scrolling.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using P31.ContentDownload;
using P31.UtilScripts;

public class ItemsList : AbstractItemsList {
	
	private UIScrollList itemScrollList;
	private int selectedItemScrollListRowsPerPage = 5;
	
	/// <summary>
	/// The item count halved and rounded up, set in EnableDisableScrollArrows and read by the arrow
	/// checks and PageButtonScroll.
	/// </summary>
	private int selectedItemScrollListNumOfRows;
	
	public ItemButton itemButtonPrefab;
	
	public UIButton prevPageButton;
	public UIButton nextPageButton;
	
	public float verticalSpacingBetweenButtons = 0.03f;

	private List<StoreItem> storeItems;
	
	private StoreManager storeManager;
	
	private ContentDownloader contentDownloader;
	/// <summary>
	/// True while a content check runs; LoadButtons reads the bundle on disk only while this is
	/// false.
	/// </summary>
	private bool downloadingContent = false;
	private float lastDownloadTime;
	


	private void Awake() {
	}
	
	private void Start()
	{
		storeManager = StoreManager.instance;
		
	    itemScrollList = GetComponent<UIScrollList>();
		
		prevPageButton.AddInputDelegate(PrevPageButtonDelegate);
		nextPageButton.AddInputDelegate(NextPageButtonDelegate);

		// A downloader is made only when DLC is enabled and a network is reachable; otherwise the
		// flag stays false and any bundle already on disk is read at once.
		if (storeManager.DLC_ENABLED() && Application.internetReachability != NetworkReachability.NotReachable) {
			contentDownloader = new ContentDownloader(gameObject, storeManager.DLC_CLOUD_BUCKET());
			contentDownloader.Downloading += OnDownloadProgress;
			contentDownloader.NewContent += OnNewContent;
			contentDownloader.NoNewContent += OnNoNewContent;
			contentDownloader.Failed += OnContentFailed;
			downloadingContent = true;
			contentDownloader.CheckForNewContent();
		}
		
		// The list is built at once; while a check is in progress this pass skips the bundle, and
		// OnNewContent later reloads it.
		LoadListItems(null);
	}

	public override void UnloadListItems()
	{
		itemScrollList.ClearList(true);
	}
	
	private void Update()
	{
		DisableScrollButtonsIfNecessary();
	}
	
	public override void LoadListItemsByCategory(params StoreManager.CategoryType[] categories)
    {
    }

    public override void LoadListItems(List<int> predefinedList = null)
    {
        // Clearing first means a reload replaces the buttons rather than adding a second copy.
        itemScrollList.ClearList(true);
		itemScrollList.PositionItems();
		StartCoroutine(LoadButtons());
    }
	
	public void DestroyButtons()
	{
        itemScrollList.ClearList(true);
	}
	
	private IEnumerator LoadButtons()
	{
		storeItems = new List<StoreItem>();
		// Both lists are made new on each load, so items from an earlier pass are dropped.
		storeItemButtons = new List<ItemButton>();
		
		Object[] builtInItems = Resources.LoadAll(storeManager.STORE_ROOT_PATH(), typeof(StoreItem));
		foreach (Object loadedStoreItemObj in builtInItems) {
			StoreItem itemIn = (StoreItem) loadedStoreItemObj;
			storeItems.Add(itemIn);
		}
		
		UtilScript.Log("DLC content available");
		// The loading dialog goes up before the bundle read and is hidden on every path.
		storeManager.dialog.ShowNoButtons ("Loading", "Loading...");
		
		string path = ContentDownloader.GetContentPath() + "/" + storeManager.STORE_ROOT_PATH() + ".assetbundle";
		if (File.Exists(path) && downloadingContent == false) {
			AssetBundle bundle = null;
			// Bundles are cached by file path in GameConstants.bundles, so a reload reuses the
			// bundle already made instead of reading the file again.
			if (!GameConstants.bundles.ContainsKey(path)) {
				UtilScript.Log("Loading " + path);
				FileStream fs = new FileStream(path, FileMode.Open);
				// The whole file is read into memory, because the bundle is created from bytes.
				byte[] data = new byte[fs.Length];
				fs.Read(data, 0, data.Length);
				fs.Close();
				AssetBundleCreateRequest request = AssetBundle.CreateFromMemory(data);
				// Yields one frame at a time until the bundle request is done.
				while (!request.isDone) {
					yield return 0;
				}
				
				bundle = request.assetBundle;
				GameConstants.bundles.Add(path, bundle);
			} else {
				bundle = GameConstants.bundles[path];
			}
			
			// A null bundle means the file's bytes did not form an asset bundle; only the built-in
			// items are used then.
			if (bundle == null) {
				UtilScript.LogError("File '" + Path.GetFileName(path) + "' is not an asset bundle");
			} else {
				Object[] objects = bundle.LoadAll(typeof(StoreItem));
				foreach (StoreItem downloadedItem in objects) {
					if (downloadedItem != null) {
						UtilScript.Log("Adding downloaded button: " + downloadedItem.name);
						storeItems.Add(downloadedItem);
					}
				}
			}
		} else {
			UtilScript.Log("Already loading (loading=" + downloadingContent + ") or path invalid: " + path);
			
			storeManager.dialog.Hide();
		}
		
		lastDownloadTime = Time.time;
		
		storeManager.dialog.Hide();
		AddButtonsToList();
		yield break;
	}
	
	private void AddButtonsToList() 
	{
		if (storeItems == null) 
			return;
		
		// Sorts by StoreItem.CompareTo, so buttons follow ascending displayOrder.
		storeItems.Sort();
		
		int itemsFeatured = 0;
		
		ItemButton defaultButton = null; 
		ItemButton equippedButton = null;
		
		// Spawn item buttons
		foreach (StoreItem item in storeItems) {
			ItemButton btn = Object.Instantiate(itemButtonPrefab) as ItemButton;
			btn.name = item.name;
		    btn.InitWith(item, this, null);
			
			storeItemButtons.Add(btn);
			
			// If several items are default or equipped, the last one in sorted order is kept.
			if (item.isDefault == true) {
				defaultButton = btn;
			} 
			
			if (storeManager.isEquipped(item)) {
				equippedButton = btn;
			} 

			UIListItemContainer container = PositionButtonsIntoContainer(btn);
          	itemScrollList.AddItem(container);
			
		    		
			itemsFeatured++;
		}
		
		// An equipped item's button wins; the default button is selected only when nothing of its
		// equip type is equipped yet.
		if (equippedButton) {
			equippedButton.SetSelected(false);
		} else if (defaultButton && defaultButton.storeItem is EquipableItem) {
			EquipableItem equipItem = (EquipableItem) defaultButton.storeItem;
			if (storeManager.GetEquippedItemOfType(equipItem.equipType()) == null)
				defaultButton.SetSelected(true);
		}
		
		EnableDisableScrollArrows(storeItems);
	}

	private void EnableDisableScrollArrows(List<StoreItem> storeItems)  
	{
	    // Rows are the items halved and rounded up: 9 items give 4 plus 1, so 5 rows.
	    selectedItemScrollListNumOfRows = storeItems.Count / 2;
	    if (storeItems.Count % 2 == 1)
	        selectedItemScrollListNumOfRows++;
		
		// For some reason selectedItemScrollListNumOfRows is sometimes 1 short of selectedItemScrollListRowsPerPage
		// even though it should be exactly equal
		if (selectedItemScrollListNumOfRows <= selectedItemScrollListRowsPerPage) {
			prevPageButton.gameObject.SetActiveRecursively(false);
			nextPageButton.gameObject.SetActiveRecursively(false);
			
			// When the rows fill exactly one page, the list jumps straight to item 1 with no
			// scroll time.
			if (selectedItemScrollListNumOfRows == selectedItemScrollListRowsPerPage)
				itemScrollList.ScrollToItem(1, 0.0F);
		} else {
			prevPageButton.gameObject.SetActiveRecursively(true);
			nextPageButton.gameObject.SetActiveRecursively(true);
		}
	}
	
	
	private UIListItemContainer PositionButtonsIntoContainer(ItemButton buttonOne)
	 {
		// Each button gets its own new container, which the scroll list takes over through
		// AddItem.
		UIListItemContainer container = new GameObject("ButtonContainer").AddComponent<UIListItemContainer>();
	 
		container.transform.position = Vector3.zero;
		container.transform.localPosition = Vector3.zero;
	
		if (buttonOne)
			container.MakeChild(buttonOne.gameObject);
		
       if(buttonOne)
			buttonOne.transform.localPosition = new Vector3(0, buttonOne.GetButtonHeight() / 2.0f + verticalSpacingBetweenButtons, 0);

	    return (container);
	}
	
	private void DisableScrollButtonsIfNecessary()
	{		
		// Runs every frame from Update: the previous arrow works only past 5% scroll, the next
		// arrow only before 95%, and both only when the rows exceed one page.
		prevPageButton.enabled = itemScrollList.ScrollPosition > 0.05 && selectedItemScrollListNumOfRows > selectedItemScrollListRowsPerPage;
		nextPageButton.enabled = itemScrollList.ScrollPosition < 0.95 && selectedItemScrollListNumOfRows > selectedItemScrollListRowsPerPage;
	}
	
	private void PrevPageButtonDelegate(ref POINTER_INFO ptr)
	{
		// Presses are ignored while the store dialog is visible.
		if (storeManager.dialog.gameObject.active == true)
			return;
		
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
			StartCoroutine(PageButtonScroll(-1));
	}
	
	private void NextPageButtonDelegate(ref POINTER_INFO ptr)
	{
		if (storeManager.dialog.gameObject.active == true)
			return;
		
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
			StartCoroutine(PageButtonScroll(1));
	}
	
	private IEnumerator PageButtonScroll(int pages)
	{		
        // With 12 rows and 5 per page, numOfPages is 2.4; at scroll position 0.5 the current page
        // is (int)1.2 = 1, so the next page is 2 and the target item is 2 * 3 + 1 = 7.
        float numOfPages = (float)selectedItemScrollListNumOfRows / (float)selectedItemScrollListRowsPerPage;		
		float pageWidth = 1.0F / Mathf.Ceil(numOfPages);
		float currentPos = itemScrollList.ScrollPosition;
		
		int currentPage = (int)(currentPos * numOfPages);
        int nextPage = currentPage + pages;
		
		int item = nextPage * 3 + 1;
		
		// The target is clamped to the list's first and last item, so paging past either end stops
		// there.
		if (item >= itemScrollList.Count)
            item = itemScrollList.Count - 1;
		
		if (item < 0)
			item = 0;
		
		itemScrollList.ScrollToItem(item, 0.5F);
		
		yield return new WaitForSeconds(0.05f);
	}

	private void OnDownloadProgress(float progress) {
		// Progress is a fraction shown as a whole percent: 0.456 shows 45%.
		string loadText = "Downloading new content... " + (int)(progress * 100.0f) + "%";
		downloadingContent = true;
		storeManager.dialog.ShowNoButtons("Loading", loadText);
	}
	
	/// <summary>
	/// With the flag cleared and the downloader disposed, the reload now takes the bundle branch of
	/// LoadButtons.
	/// </summary>
	private void OnNewContent() {
		storeManager.dialog.Hide();
		downloadingContent = false;
		
		if (contentDownloader != null) {
			contentDownloader.Dispose();
			contentDownloader = null;
		}
		
		LoadListItems();
	}
	
	/// <summary>
	/// Only cleans up; the list built in Start stays as it is.
	/// </summary>
	private void OnNoNewContent() {
		storeManager.dialog.Hide();
		downloadingContent = false;
		
		if (contentDownloader != null) {
			contentDownloader.Dispose();
			contentDownloader = null;
		}
	}
	
	/// <summary>
	/// Cleans up the same way as when there is no new content; the list built in Start stays,
	/// without the downloaded items.
	/// </summary>
	private void OnContentFailed(string error) {
		UtilScript.Log("DLC content failed, hide loading dialog");
		storeManager.dialog.Hide();
		downloadingContent = false;
		
		UtilScript.Log("DLC content failed, add local buttons to list");
		
		UtilScript.Log("DLC content failed, dispose contentDownloder if exists");
		if (contentDownloader != null) {
			UtilScript.Log("DLC content failed, dispose contentDownloder");
			contentDownloader.Dispose();
			contentDownloader = null;
		}
	}
	
}
