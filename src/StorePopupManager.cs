/*
 * Drives the sliding store popup. Each Activate variant records which part of the catalogue to
 * show: the categoriesToInclude list, one category, or a set of subcategory names. It also sets
 * the title, balance panels, back action and static origin, logs a store-opened event, and opens
 * the panel through SetStoreActive. PostActivateHook turns that recorded state into a load on
 * scrollListObject, and OnListFinishedLoading refreshes counters and affordability when the list
 * reports back. The buy-currency paths close GameHud's main store popup and open the separate
 * inAppStore instance on currency subcategories. CleanupOnClose clears the loading flag,
 * subcategory and origin, and unloads the items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class StorePopupManager : SlideUpPanelScript
{

    /// <summary>
    /// The list that shows the items; its isLoading flag blocks a new activation and most button
    /// handlers while a load runs. SetStoreActive casts it to StoreAchievementItemList, so it must
    /// be of that type.
    /// </summary>
    public AbstractItemsList scrollListObject;

    /// <summary>
    /// A second popup instance that the buy-currency buttons open after closing GameHud's main
    /// store popup. This lets the currency offers slide in as their own panel.
    /// </summary>
    public StorePopupManager inAppStore;

    public UIButton buyBucksButton;

    public UIButton buyGemsButton;

    public UIButton buySpinsButton;

    public UIButton earnBucksButton;
	
	public UIButton buySelectedItemButton;

    /// <summary>
    /// Selected by SetStoreActive on every activation, whatever category was requested.
    /// </summary>
    public UIStateToggleBtn allCategoryButton;

    public UIStateToggleBtn streakerCategoryButton;

    public UIStateToggleBtn mountCategoryButton;
	
	public UIStateToggleBtn pwrUpCategoryButton;
	
	public UIStateToggleBtn gameModeCategoryButton;
	
	public UIStateToggleBtn funModeCategoryButton;

    /// <summary>
    /// Hidden by OnListFinishedLoading or by RemoveLoadingEarly after 1.5 seconds, whichever comes
    /// first.
    /// </summary>
    public GameObject loadingPanel;

    /// <summary>
    /// Shown only when bucks are on offer: the InAppPremiumCurrency category, or a first
    /// subcategory containing "Bucks". Every activation hides it first.
    /// </summary>
    public GameObject bucksBalance;

    /// <summary>
    /// Shown only when gems are on offer: the InAppCurrency category, or a first subcategory
    /// containing "Gems". Every activation hides it first.
    /// </summary>
    public GameObject gemBalance;

    // Can launch the store cat specific
    public StoreManager.CategoryType[] categoriesToInclude;

    /// <summary>
    /// None makes PostActivateHook load categoriesToInclude; any other value loads either
    /// subCategoryToLoad or this single category.
    /// </summary>
    private StoreManager.CategoryType categoryToLoad = StoreManager.CategoryType.None;

    // Title of the store popup
    public SpriteText titleText;
    /// <summary>
    /// Cached in Awake, before any activation replaces the title, so that later activations can
    /// restore it.
    /// </summary>
    private string dfltTitle;

    // Can launch the store sub cat specific
    string[] subCategoryToLoad;

    // Gem Count
    public SpriteText gemsCountText;
    /// <summary>
    /// Gem and buck title renderers; exactly one of them is turned on by the activations that
    /// choose a currency.
    /// </summary>
    public Renderer gemTitle;
    public Renderer buckTitle;

    /// <summary>
    /// Every category toggle shares CategoryButtonDelegate, which tells the buttons apart by
    /// pointer.targetObj. Each button is optional and only wired when assigned.
    /// </summary>
    private void Awake()
    {
        // The root stays active until Start has waited a frame, because Unity runs no Awake or
        // Start on objects under an inactive parent.
        panelParentRoot.SetActive(true);
        clippingCamera.SetActive(false);

        if (titleText)
        {
            dfltTitle = titleText.text;
        }

        if (buyBucksButton)
        {
            buyBucksButton.AddInputDelegate(BuyBucksButtonDelegate);
        }

        if (buyGemsButton)
        {
            buyGemsButton.AddInputDelegate(BuyGemsButtonDelegate);
        }

        if (buySpinsButton)
        {
            buySpinsButton.AddInputDelegate(BuySpinsButtonDelegate);
        }

        if (earnBucksButton)
        {
            earnBucksButton.AddInputDelegate(EarnBucksButtonDelegate);
        }

        if (streakerCategoryButton)
        {
            streakerCategoryButton.AddInputDelegate(CategoryButtonDelegate);
        }

        if (mountCategoryButton)
        {
            mountCategoryButton.AddInputDelegate(CategoryButtonDelegate);
        }

        if (allCategoryButton)
        {
            allCategoryButton.AddInputDelegate(CategoryButtonDelegate);
        }
		
		if (pwrUpCategoryButton)
        {
            pwrUpCategoryButton.AddInputDelegate(CategoryButtonDelegate);
        }
		
		if (gameModeCategoryButton)
        {
            gameModeCategoryButton.AddInputDelegate(CategoryButtonDelegate);
        }
		
		if (funModeCategoryButton)
        {
            funModeCategoryButton.AddInputDelegate(CategoryButtonDelegate);
        }
		
		if (buySelectedItemButton)
        {
            buySelectedItemButton.AddInputDelegate(BuySelectedDelegate);
        }
    }

    /// <summary>
    /// Registers for currency changes and binds gemsCountText to the Coins consumable, which the
    /// popup labels as gems. It then hides the panel after one frame and calls DoStart.
    /// </summary>
    IEnumerator Start()
    {
        InventoryManager.instance.AddConsumableChangeDelegate(CurrencyChanged);

        if (gemsCountText)
        {
            InventoryManager.instance.RegisterConsumableText(InventoryManager.ComsumableType.Coins, gemsCountText);
        }

        // Skipping one frame lets the children under panelParentRoot finish their own start-up
        // while the root is still active.
        yield return null;

        panelParentRoot.SetActive(false);

        DoStart();
    }

    /// <summary>
    /// Clears the list's loading flag, which Activate and the buy buttons check before doing
    /// anything.
    /// </summary>
    public void KillLoad()
    {
        scrollListObject.ResetIsLoading();
    }

    protected override void CheckButtonsForAvailability()
    {
    }

    /// <summary>
    /// Reruns PostActivateHook to reload the list with the category state from the last activation.
    /// </summary>
    public void RefreshAfterFBConnect()
    {
        PostActivateHook();
    }

    private void CurrencyChanged()
    {
    }

    /// <summary>
    /// Joins the category names with a trailing space for the stats event. For example,
    /// {InAppCurrency, InGameCurrency} gives "InAppCurrency InGameCurrency ", and an empty array
    /// gives an empty string.
    /// </summary>
    private string GetCategoriesString()
    {
        string result = string.Empty;
        foreach (StoreManager.CategoryType c in categoriesToInclude)
        {
            result += c.ToString() + " ";
        }
        return result;
    }

    /// <summary>
    /// Shared by every StorePopupManager, including inAppStore, so the latest activation of either
    /// one sets it; CleanupOnClose sets it to null. The activation parameters named origin hide it,
    /// hence the qualified assignments.
    /// </summary>
    public static string origin = null;

    /// <summary>
    /// Opens the full store: it resets the category to None and the subcategories to null, so
    /// PostActivateHook loads categoriesToInclude. It is the only activation that refuses to run
    /// while the list is loading.
    /// </summary>
    public void Activate(string origin = "undefined", bool fromMainMenu = false)
    {
        if (scrollListObject.isLoading)
        {
            Debug.LogError(name + " - cant activate, something already loading");
            return;
        }

        if (gemBalance != null)
        {
            gemBalance.SetActive(false);
        }

        if (bucksBalance != null)
        {
            bucksBalance.SetActive(false);
        }
        // The Android back button is routed to this panel's BackButtonClicked for as long as the
        // store is open.
        AndroidBackButtonSupport.BackButtonPressed = BackButtonClicked;
        StorePopupManager.origin = origin;
        YerdyHandler.Instance.LogFeature("Store");

        // This variant logs both balances, gems bucketed by thousands and bucks by tens; the other
        // activations log gems only.
        StatsTracking.logEvent("Store Opened", new[] { "Origin", "Categories", "SubCategories", "Gems", "Bucks" }, new[] { origin, GetCategoriesString(), "not specified", StatsTracking.ToRange(InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Coins), StatsTracking.rangesInThousands), StatsTracking.ToRange(InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Bucks), StatsTracking.rangesInTens) });
	    StatsTracking.CommitLogTransaction();

        // backClickedDel decides where back leads: the main menu here, the store via ReopenStore
        // for the fromStore variants, or nowhere extra when null.
        if (fromMainMenu)
        {
            backClickedDel = ReopenMainMenu;
        }
        else
        {
            backClickedDel = null;
        }

        // Clears anything left by a previous subcategory or category activation.
        subCategoryToLoad = null;
        categoryToLoad = StoreManager.CategoryType.None;
        if (titleText)
        {
            titleText.Text = dfltTitle;
        }

        SetStoreActive();
    }
    

    /// <summary>
    /// Bucks map to the InAppPremiumCurrency category, and every other currency, Coins included,
    /// maps to InAppCurrency. Activate then sets the same title renderers and back action again.
    /// </summary>
    public void ActivateForCurrency(string origin, InventoryManager.ComsumableType currency, bool fromStore)
    {
        if (fromStore)
        {
            backClickedDel = ReopenStore;
        }
        else
        {
            backClickedDel = null;
        }
        Debug.Log("Activate for currencty " + currency.ToString());
        if (currency == InventoryManager.ComsumableType.Bucks)
        {
            if (gemTitle != null)
            {
                gemTitle.gameObject.SetActive(false);
            }
            if (buckTitle != null)
            {
                buckTitle.gameObject.SetActive(true);
            }
            Activate(origin, StoreManager.CategoryType.InAppPremiumCurrency, null, fromStore, null);
        }
        else
        {
            if (gemTitle != null)
            {
                gemTitle.gameObject.SetActive(true);
            }
            if (buckTitle != null)
            {
                buckTitle.gameObject.SetActive(false);
            }
            Activate(origin, StoreManager.CategoryType.InAppCurrency, null, fromStore, null);
        }
    }

    /// <summary>
    /// Opens the store on a set of subcategory names. subCat must hold at least one entry, because
    /// subCat[0] is read and string.Join needs the array. Only the first entry picks the balance
    /// panel and title. For example, {"Gems","No Ads",...} shows gemBalance and gemTitle. If the
    /// first entry contains neither "Gems" nor "Bucks", both balances stay hidden and the titles
    /// stay as they were.
    /// </summary>
    public void ActivateWithSubCategory(string origin, string[] subCat, float offscreenX = 2.2f, bool fromStore = false)
    {
        if (fromStore)
        {
            backClickedDel = ReopenStore;
        }
        else
        {
            backClickedDel = null;
        }
        StorePopupManager.origin = origin;
        YerdyHandler.Instance.LogFeature("Store");

        // The subcategories are logged joined by commas, for example "Gems,No Ads,Special
        // Offers,Starter Bundles".
        StatsTracking.logEvent("Store Opened", new[] { "Origin", "Categories", "SubCategories", "Gems" }, new[] { origin, GetCategoriesString(), string.Join(",", subCat), StatsTracking.ToRange(InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Coins), StatsTracking.rangesInThousands) });
	    StatsTracking.CommitLogTransaction();

        // Any value other than None lets PostActivateHook reach its subcategory branch, which
        // loads subCategoryToLoad.
        categoryToLoad = StoreManager.CategoryType.SubCategories;
        if (gemBalance != null)
        {
            gemBalance.SetActive(false);
        }
        if (bucksBalance != null)
        {
            bucksBalance.SetActive(false);
        }
        // Contains is a substring test on this one element, unlike the exact match in
        // ShowingCategory.
        if (subCat[0].Contains("Gems"))
        {
            if (gemBalance != null)
            {
                gemBalance.SetActive(true);
            }
            if (gemTitle != null)
            {
                gemTitle.gameObject.SetActive(true);
            }
            if (buckTitle != null)
            {
                buckTitle.gameObject.SetActive(false);
            }
        }
        if (subCat[0].Contains("Bucks"))
        {
            if (bucksBalance != null)
            {
                bucksBalance.SetActive(true);
            }
            if (gemTitle != null)
            {
                gemTitle.gameObject.SetActive(false);
            }
            if (buckTitle != null)
            {
                Debug.Log("activate buckTitle");
                buckTitle.gameObject.SetActive(true);
            }
        }
        // Set after the balance checks; ShowingCategory reads this to keep the buy buttons from
        // reopening the same offers.
        subCategoryToLoad = subCat;
        
        if (titleText)
        {
            titleText.Text = dfltTitle;
        }

        // offscreenX is handed on to SetPanelActive; the buy-currency paths pass 1.5, and the
        // other activations use the 2.2 default.
        SetStoreActive(offscreenX);
    }

    /// <summary>
    /// Opens the store on one category, with an optional title that replaces the default and
    /// optional subcategories. If subCat is non-null it wins over the category in PostActivateHook.
    /// </summary>
    public void Activate(string origin, StoreManager.CategoryType categoryType, string title = null, bool fromStore = false, string[] subCat = null)
    {
        if (fromStore)
        {
            backClickedDel = ReopenStore;
        }
        else
        {
            backClickedDel = null;
        }
        if (gemBalance != null)
        {
            gemBalance.SetActive(false);
        }
        if (bucksBalance != null)
        {
            bucksBalance.SetActive(false);
        }
        StorePopupManager.origin = origin;
        // InAppCurrency shows the gem balance and InAppPremiumCurrency the bucks balance. Any
        // other category shows neither and is logged under the general store feature name.
        if (categoryType == StoreManager.CategoryType.InAppCurrency)
        {
            if (gemBalance != null)
            {
                gemBalance.SetActive(true);
            }
            YerdyHandler.Instance.LogFeature("Gems Store");
        }
        else if(categoryType == StoreManager.CategoryType.InAppPremiumCurrency)
        {
            if (bucksBalance != null)
            {
                bucksBalance.SetActive(true);
            }
            YerdyHandler.Instance.LogFeature("Bucks Store");
        }
        else
        {
            YerdyHandler.Instance.LogFeature("Store");
        }
        StatsTracking.logEvent("Store Opened", new[] { "Origin", "Categories", "SubCategories", "Gems" }, new[] { origin, categoryType.ToString(), "not specified" , StatsTracking.ToRange(InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Coins),StatsTracking.rangesInThousands)});
	    StatsTracking.CommitLogTransaction();
	
        if (titleText)
        {
            if (title != null)
            {
                titleText.Text = title;
            }
            else
            {
                titleText.Text = dfltTitle;
            }
        }
        // Only InAppCurrency turns on the gem title; every other category, InAppSpins included,
        // turns on the buck title.
        if (categoryType == StoreManager.CategoryType.InAppCurrency)
        {
            if (gemTitle != null)
            {
                gemTitle.gameObject.SetActive(true);
            }
            if (buckTitle != null)
            {
                buckTitle.gameObject.SetActive(false);
            }
        }
        else
        {
            if (gemTitle != null)
            {
                gemTitle.gameObject.SetActive(false);
            }
            if (buckTitle != null)
            {
                Debug.Log("activate buckTitle");
                buckTitle.gameObject.SetActive(true);
            }
        }
        // Both fields are set just before the panel opens, so that PostActivateHook reads this
        // activation's values.
        subCategoryToLoad = subCat;
        categoryToLoad = categoryType;
        SetStoreActive();
    }

    /// <summary>
    /// Hides the loading panel after a fixed 1.5 seconds, even if the list is still loading.
    /// </summary>
    IEnumerator RemoveLoadingEarly()
    {
        yield return new WaitForSeconds(1.5f);

        if (loadingPanel)
            loadingPanel.SetActive(false);
    }

    /// <summary>
    /// Loads the list from the state left by the last activation. For example, ActivateForCurrency
    /// with Bucks leaves categoryToLoad at InAppPremiumCurrency and subCategoryToLoad at null, so
    /// the last branch loads that single category.
    /// </summary>
    protected override void PostActivateHook()
    {
        // None means the general Activate ran, so the configured categoriesToInclude are loaded.
        if (categoryToLoad == StoreManager.CategoryType.None)
        {
            scrollListObject.LoadListItemsByCategory(categoriesToInclude);
        }
        else if (subCategoryToLoad != null)
        {
            scrollListObject.LoadListItemsBySubCategory(subCategoryToLoad);
        }
        else
        {
            scrollListObject.LoadListItemsByCategory(new StoreManager.CategoryType[] { categoryToLoad });
        }
    }

    /// <summary>
    /// Runs as the list's onFinishedLoading callback, which SetStoreActive installs. It has
    /// StoreManager refresh its consumable values, then refreshes this list's affordability, then
    /// drops the loading panel.
    /// </summary>
    void OnListFinishedLoading()
    {
        StoreManager.instance.UpdateConsumableValues();

        scrollListObject.UpdateAffordability();

        if (loadingPanel)
        {
            loadingPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Shared tail of every activation: it checks for new currency, hooks the load-finished
    /// callback, opens the panel, clears the old list entries, resets the toggles and starts the
    /// loading-panel timeout.
    /// </summary>
    private void SetStoreActive(float offscreenX = 2.2f)
    {
        OfferwallManager.Instance.ExplicitCheckForNewCurrency();
        // Installed before the panel opens, so that the load started for this activation reports
        // back to OnListFinishedLoading.
        scrollListObject.onFinishedLoading = OnListFinishedLoading;

        SetPanelActive(offscreenX);

        // A direct cast: it throws if scrollListObject is any other AbstractItemsList type.
        StoreAchievementItemList storeList = (StoreAchievementItemList)scrollListObject;
        storeList.list.ClearList(false);

        UntoggleAll();

        StartCoroutine(RemoveLoadingEarly());

        // The All toggle is selected even when a specific category or subcategory was requested.
        if (allCategoryButton)
        {
            allCategoryButton.SetState(1);
        }

        // Only the InGameCurrency category resets GameHud's store check count.
        if (categoryToLoad == StoreManager.CategoryType.InGameCurrency)
        {
            GameHud.GetInstance.ResetStoreCheckCount();
        }
    }

    /// <summary>
    /// Runs when the panel closes. It clears the loading flag and the subcategories so the next
    /// activation starts fresh, nulls the shared origin, unloads the items and saves the prefs.
    /// categoryToLoad is left as is because every activation sets it.
    /// </summary>
    protected override void CleanupOnClose()
    {
        scrollListObject.isLoading = false;
        // ShowingCategory returns false once this is null, so the buy buttons work again on the
        // next opening.
        subCategoryToLoad = null;

        origin = null;

        scrollListObject.UnloadListItems();

        KeychainPrefs.Save();
    }

    /// <summary>
    /// Exact, case-sensitive match against the subcategories from the last activation. The category
    /// toggles do not update them, so this still reflects how the store was opened.
    /// </summary>
    public bool ShowingCategory(string cat)
    {
        if (subCategoryToLoad == null)
        {
            return false;
        }

        // The array is copied into a list only to use List.Contains; an equivalent loop would give
        // the same result.
        List<string> categories = new List<string>();
        foreach(string s in subCategoryToLoad)
        {
            categories.Add(s);
        }

        return categories.Contains(cat);
    }

    /// <summary>
    /// Unlike the other buy buttons, this one does not check isLoading. Like the bucks button, it
    /// does nothing when gems are already on show.
    /// </summary>
    protected void BuyGemsButtonDelegate(ref POINTER_INFO pointer)
    {
        if (pointer.evt == POINTER_INFO.INPUT_EVENT.RELEASE)
        {
            // When gems are already being shown, reopening the same offers would only reload them.
            if (ShowingCategory("Gems"))
            {
                return;
            }
            if (playButtonSoundDel != null)
            {
                playButtonSoundDel();
            }
            GameHud.GetInstance.storePopup.Deactivate();
            // fromStore is true, so back on inAppStore calls ReopenStore and returns to the
            // general store.
            inAppStore.ActivateWithSubCategory("Store More Gems", new string[]
            {
                "Gems",
                "No Ads",
                "Special Offers",
                "Starter Bundles"
            }, 1.5f, true);

        }
    }

    /// <summary>
    /// Back action for the currency panels: it asks GameHud to show the store again with the "IAP"
    /// origin.
    /// </summary>
    public void ReopenStore()
    {
        Debug.LogError("Reopen Store...");
        GameHud.GetInstance.ShowStore("IAP", true);
    }

    public void ReopenMainMenu()
    {
        GameHud.GetInstance.GoToMainMenu(true);
    }

    /// <summary>
    /// Ignored while a load runs and on any pointer event other than release. It does nothing when
    /// bucks are already shown; otherwise it opens inAppStore on the bucks offers.
    /// </summary>
    protected void BuyBucksButtonDelegate(ref POINTER_INFO pointer)
    {
        if (scrollListObject.isLoading)
        {
            return;
        }

        if (pointer.evt == POINTER_INFO.INPUT_EVENT.RELEASE)
        {
            if (ShowingCategory("Bucks"))
            {
                return;
            }
            Debug.LogError("Buy Bucks clicked!");
            if (playButtonSoundDel != null)
            {
                playButtonSoundDel();
            }
            GameHud.GetInstance.storePopup.Deactivate();
            inAppStore.ActivateWithSubCategory("Store More Bucks", new string[]
            {
                "Bucks",
                "No Ads",
                "Special Offers",
                "Starter Bundles"
            }, 1.5f, true);

        }
    }

    /// <summary>
    /// Opens inAppStore on the spins category with its own title. The main popup is not deactivated
    /// first, and fromStore is false, so no back action is set.
    /// </summary>
    protected void BuySpinsButtonDelegate(ref POINTER_INFO pointer)
    {
        if (scrollListObject.isLoading)
        {
            return;
        }

        if (pointer.evt == POINTER_INFO.INPUT_EVENT.RELEASE)
        {
            UtilScript.Log("Buy Spins clicked!");

            // This goes through the category form of Activate, so the spins category shows the
            // buck title and neither balance panel.
            inAppStore.Activate("Store More Spins", StoreManager.CategoryType.InAppSpins, "Get More Spins");
        }
    }

    /// <summary>
    /// Called by StoreManager.purchaseAndEquipItem when an item priced in game currency cannot be
    /// afforded. Coins opens the gem offers and Bucks the bucks offers; for any other currency the
    /// popup is closed and nothing opens.
    /// </summary>
    public void TriggerBuyCurrencyDialog(InventoryManager.ComsumableType currencyType)
    {
        if (scrollListObject.isLoading)
        {
            return;
        }
        // The main popup closes before inAppStore opens, so the two panels are not shown together.
        GameHud.GetInstance.storePopup.Deactivate();
        if (currencyType == InventoryManager.ComsumableType.Coins)
        {
            inAppStore.ActivateWithSubCategory("Not Enough Gems", new string[]
            {
                "Gems",
                "No Ads",
                "Special Offers",
                "Starter Bundles"
            }, 1.5f, true);
        }
        else if (currencyType == InventoryManager.ComsumableType.Bucks)
        {
            inAppStore.ActivateWithSubCategory("Not Enough Bucks", new string[]
            {
                "Bucks",
                "No Ads",
                "Special Offers",
                "Starter Bundles"
            }, 1.5f, true);
        }
    }

    /// <summary>
    /// Shows an informational OK dialog on release when a dialog is assigned; no currency changes
    /// hands.
    /// </summary>
    private void EarnBucksButtonDelegate(ref POINTER_INFO pointer)
    {
        if (scrollListObject.isLoading)
        {
            return;
        }

        if (pointer.evt == POINTER_INFO.INPUT_EVENT.RELEASE)
        {
            UtilScript.Log("Earn Bucks clicked!");

            if (dialog != null)
            {
                dialog.ShowOk("Not Implemented", "Earn more currency not currently implemented", "Shucks", null);
		    }
        }
    }

    /// <summary>
    /// Runs the buy click on every selected item button, so several selected buttons would each
    /// buy. If none is selected, it shows a "Nothing Selected" dialog instead.
    /// </summary>
    private void BuySelectedDelegate(ref POINTER_INFO pointer)
    {
        if (pointer.evt == POINTER_INFO.INPUT_EVENT.RELEASE)
        {
            UtilScript.Log("Buy Now clicked!");
            bool didBuy = false;

            List<ItemButton> itemButtons = scrollListObject.storeItemButtons;
            // didBuy only records that a selected button was found; HandleBuyClick may still
            // decline the purchase.
            foreach (ItemButton button in itemButtons)
            {
                if (button.IsCurrentlySelected())
                {
                    button.HandleBuyClick();
                    didBuy = true;
                }
            }

            // dialog is not null-checked on this path, unlike in EarnBucksButtonDelegate.
            if (!didBuy)
            {
                dialog.ShowOk("Nothing Selected", "Please select an item from the list to purchase", "Ok", null);
            }
        }
    }

    /// <summary>
    /// On release, it stops any load in progress, clears every toggle and reloads the list in place
    /// for the pressed button. Streakers map to "Streakers", mounts to "Toy Rides" and "Toy
    /// Upgrades", power-ups to "Single Use" and "Powerups", game modes to "Difficulty" and fun
    /// modes to "Fun Stuff". All loads the InGameCurrency category.
    /// </summary>
    private void CategoryButtonDelegate(ref POINTER_INFO pointer)
    {
        if (pointer.evt == POINTER_INFO.INPUT_EVENT.RELEASE)
        {
            // The running load is cancelled before a new one starts, so results from the previous
            // toggle cannot land in the new list.
            scrollListObject.CancelLoad();
            UntoggleAll();
            GameHud.GetInstance.PlayButtonSound();

            if (pointer.targetObj == streakerCategoryButton)
            {
                streakerCategoryButton.SetState(1);
                // These loads bypass subCategoryToLoad, so ShowingCategory and PostActivateHook
                // still use the values from the last activation.
                scrollListObject.LoadListItemsBySubCategory(new string[]
                {
                    "Streakers"
                });

                UtilScript.Log("streaker clicked!");
            }

            if (pointer.targetObj == mountCategoryButton)
            {
                mountCategoryButton.SetState(1);
                scrollListObject.LoadListItemsBySubCategory(new string[]
                {
                    "Toy Rides","Toy Upgrades"
                });

                UtilScript.Log("mount clicked!");
            }

            // All loads the InGameCurrency category, not categoriesToInclude.
            if (pointer.targetObj == allCategoryButton)
            {
                allCategoryButton.SetState(1);
                scrollListObject.LoadListItemsByCategory(new StoreManager.CategoryType[] { StoreManager.CategoryType.InGameCurrency });

                UtilScript.Log("all clicked!");
            }
			
			if (pointer.targetObj == pwrUpCategoryButton)
            {
                pwrUpCategoryButton.SetState(1);
                scrollListObject.LoadListItemsBySubCategory(new string[] { "Single Use", "Powerups" });

                UtilScript.Log("pwrUp clicked!");
            }
			
			if (pointer.targetObj == gameModeCategoryButton)
            {
                gameModeCategoryButton.SetState(1);
                scrollListObject.LoadListItemsBySubCategory(new string[] { "Difficulty" });

                UtilScript.Log("game modes clicked!");
            }
			
			if (pointer.targetObj == funModeCategoryButton)
            {
                funModeCategoryButton.SetState(1);
                scrollListObject.LoadListItemsBySubCategory(new string[] { "Fun Stuff" });

                UtilScript.Log("special modes clicked!");
            }
        }
    }

    /// <summary>
    /// Sets every assigned category toggle to state 0, the unselected state; callers then select
    /// one with SetState(1).
    /// </summary>
    private void UntoggleAll()
    {
        if (streakerCategoryButton)
        {
            streakerCategoryButton.SetState(0);
        }

        if (mountCategoryButton)
        {
            mountCategoryButton.SetState(0);
        }

        if (allCategoryButton)
        {
            allCategoryButton.SetState(0);
        }
		
		if (pwrUpCategoryButton)
        {
            pwrUpCategoryButton.SetState(0);
        }
		
		if (gameModeCategoryButton)
        {
            gameModeCategoryButton.SetState(0);
        }
		
		if (funModeCategoryButton)
        {
            funModeCategoryButton.SetState(0);
        }
    }
}
