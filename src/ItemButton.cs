/*
 * Drives one store entry button: it shows a store item's price, ownership, lock, sale and
 * upgrade-progress visuals, and turns taps into equipping or buying that item. InitWith binds the
 * item, its owning list and popup, then registers StoreItemClicked on whichever input components
 * are assigned. A tap passes through StoreItemClicked, SetSelected and HandleBuyClick, which
 * either equips, explains an achievement lock, buys with in-game currency or starts an in-app
 * purchase; a successful purchase ends in PurchaseComplete. UpdateButtonState redraws the visuals
 * and SetState records the mode in currentState, which later clicks read. A static field and the
 * list's typeToEquipped map are shared by every button.
 */
using UnityEngine;

/// <summary>
/// This class provides convenience methods for setting up the
/// graphics it displays in set states and for handling click events on it.
/// </summary>
public class ItemButton : MonoBehaviour
{
    /// <summary>
    /// Labels written into stateTextOverlay by updateStateText; SetState and UpdateButtonState pick
    /// one per mode, and consumables always get buyNowStateString.
    /// </summary>
    public string defaultStateString = "Activate";
    public string equippedStateString = "Equipped";
    public string notOwnedStateString = "Unlock";
    public string upgradeStateString = "Upgrade";

    public string maxedOutStateString = "Maxed Out";
    public string buyNowStateString = "Buy Now";

    /// <summary>
    /// Mode codes kept in currentState. HandleBuyClick ignores clicks in EQUIPPED_STATE and
    /// MAXED_OUT_STATE, and IsCurrentlySelected is true only for BUY_STATE.
    /// </summary>
    protected const int DEFAULT_STATE = 0;
    protected const int EQUIPPED_STATE = 1;
    protected const int BUY_STATE = 2;
    protected const int MAXED_OUT_STATE = 3;
    protected const int UPGRADE_STATE = 4;
	protected const int BUY_CONSUMABLE_STATE = 5;
	
	/// <summary>
	/// Swapped by UpdateButtonState: iconBGlocked is enabled while the item's achievement is
	/// incomplete and iconBG otherwise, but only when descTextOverlay is assigned.
	/// </summary>
	public UnityEngine.Renderer iconBG;
	public UnityEngine.Renderer iconBGlocked;

	
	/// <summary>
	/// Written only by SetState and by the upgrade branch of UpdateButtonState.
	/// </summary>
	protected int currentState;
    /// <summary>
    /// InitWith registers StoreItemClicked on each of these three that is assigned; the size
    /// getters read only toggleButton and regButton.
    /// </summary>
    public UIStateToggleBtn toggleButton;
    public UIButton regButton;
    public SpriteSharesSheet spriteButton;
	

    public SpriteText inventoryText;

    public SpriteText nameTextOverlay;

    public SpriteText descTextOverlay;

    public SpriteText starterBundleTextOverlay;
	
	public SpriteText stateTextOverlay;

	public SpriteText defaultOverlay;

    public SpriteText priceText;

    public GameObject coinIcon;
    public GameObject gemIcon;
    public GameObject priceOverlay;
    public GameObject unlockOverlay;
    public GameObject saleOverlay;
    public GameObject selectedOverlay;
    public GameObject featuredOverlay;
    
    public SimpleSprite buttonIconSprite;

    public StoreItem storeItem;

    /// <summary>
    /// Starts at regularPrice in InitWith and is recomputed only for items that are neither default
    /// nor owned, so owned items keep their last value, which the later currentPrice &lt;= 0 check
    /// still reads.
    /// </summary>
    protected int currentPrice;

    public SpriteText saleTextOverlay;

    public GameObject progressBarOverlay;
    public UIProgressBar progressBar;

    public GameObject progressBarOverlay2;
    public UIProgressBar progressBar2;

    protected StoreManager storeManager;
    protected StorePopupManager storePopupManager;
    
    public AbstractItemsList itemsList;
    public SpriteRoot backgroundSprite;

    /// <summary>
    /// Shared by all ItemButton instances so that selecting one button unselects the previous one.
    /// </summary>
    private static ItemButton currentlySelected;

    /// <summary>
    /// Set in HandleBuyClick just before a purchase and passed to purchaseAndEquipItem in
    /// PurchaseComplete.
    /// </summary>
    protected InventoryManager.PurchaseType currentPurchaseType;

    /// <summary>
    /// Only UpdatePriceText reads this flag; when true it leaves priceText to the InAppPriceDisplay
    /// component.
    /// </summary>
    public bool priceTextExternallyControlled = false;

    protected void Awake()
    {
        if (saleTextOverlay)
        {
            // Hides the sale text before any state update can show it again.
            saleTextOverlay.gameObject.active = false;
        }
    }

	// Use this for initialization
	protected void Start () 
    {
        // InitWith repeats this lookup when the field is still null, which covers an InitWith call
        // made before Start has run.
        storeManager = StoreManager.instance;

        if(unlockOverlay != null)
        {
            unlockOverlay.SetActive(false);
        }
	}

    /// <summary>
    /// Binds the button to an item and must run before any click, since the click and purchase
    /// paths read storeItem and itemsList. storeManager is fetched before UpdateButtonState because
    /// that call reads ownership from it.
    /// </summary>
    public void InitWith(StoreItem storeItem, AbstractItemsList list, StorePopupManager parentStorePopup)
    {
        itemsList = list;

        this.storeItem = storeItem;

        currentPrice = storeItem.regularPrice;

        // Back-reference so the item can reach the button showing it.
        storeItem.myButton = this;

        this.storePopupManager = parentStorePopup;

        if (descTextOverlay)
        {
            descTextOverlay.Text = storeItem.productDesc;
        }

        if(storeManager == null)
        {
            storeManager = StoreManager.instance;
        }

        UpdateButtonState(storeItem);

        // An incomplete achievement picks the locked icon. If no locked icon is set, the else
        // branch is skipped, so the icon stays unchanged rather than falling back to buttonIcon.
        if(storeItem.unlockWithAchievement != null && !storeItem.unlockWithAchievement.IsCompleted())
        {
            if(storeItem.buttonIconLocked != null && buttonIconSprite != null)
            {
                buttonIconSprite.renderer.material.mainTexture = storeItem.buttonIconLocked;
            }
        }
        else if(storeItem.buttonIcon != null && buttonIconSprite != null)
        {
            buttonIconSprite.renderer.material.mainTexture = storeItem.buttonIcon;
        }

        UpdateAffordability();

        if (toggleButton)
        {
            toggleButton.AddInputDelegate(this.StoreItemClicked);
        }

        if (regButton)
        {
            regButton.AddInputDelegate(this.StoreItemClicked);
        }

        if (spriteButton)
        {
            spriteButton.AddInputDelegate(this.StoreItemClicked);
        }

        // With an Apple product id, the InAppPriceDisplay fills the price text, so this button
        // stops writing it.
        InAppPriceDisplay priceDisplay = GetComponent<InAppPriceDisplay>();

        if (priceDisplay != null && !string.IsNullOrEmpty(storeItem.appleProductId))
        {
            priceDisplay.ProductIdentifier = storeItem.appleProductId;
            priceTextExternallyControlled = true;
        }

        // On the "Google" platform the flag is cleared again, so this button writes its own price
        // text even when a product id was handed over.
        if(GamePlatform.app_platform == "Google")
        {
            priceTextExternallyControlled = false;
        }
    }

    /// <summary>
    /// Checks toggleButton first, then regButton, and returns 0 when neither is assigned;
    /// spriteButton is not consulted. GetButtonWidth follows the same order.
    /// </summary>
    public float GetButtonHeight()
    {
        if (toggleButton)
        {
            return toggleButton.height;
        }
        else if (regButton)
        {
            return regButton.height;
        }

        return 0;
    }

    public float GetButtonWidth()
    {
        if (toggleButton)
        {
            return toggleButton.width;
        }
        else if (regButton)
        {
            return regButton.width;
        }

        return 0;
    }

    /// <summary>
    /// Selection is read from currentState, not from the static currentlySelected.
    /// </summary>
    public bool IsCurrentlySelected()
    {
        return currentState == BUY_STATE;
    }

    public void UpdateButtonStateFromList()
    {
        UpdateButtonState(storeItem);
    }

    /// <summary>
    /// Recomputes every visual from the item's current data. The whole body sits in a try with an
    /// empty catch, so an exception, for example from an unassigned saleOverlay or
    /// progressBarOverlay, ends the update silently and leaves the remaining elements as they were.
    /// </summary>
    public virtual void UpdateButtonState(StoreItem item, bool onPurchase = false)
    {
        try
        {
            storeItem = item;

            // Reset step: overlays and icons are hidden first, and the branches below re-enable
            // only those that apply.
            saleOverlay.gameObject.SetActive(false);

            if (starterBundleTextOverlay != null)
            {
                starterBundleTextOverlay.gameObject.SetActive(false);
            }

            if (coinIcon != null)
            {
                coinIcon.SetActive(false);
            }

            if (gemIcon != null)
            {
                gemIcon.SetActive(false);
            }

            if (saleTextOverlay)
            {
                saleTextOverlay.gameObject.active = false;
            }

            if (selectedOverlay != null)
            {
                if (!IsCurrentlySelected())
                {
                    selectedOverlay.gameObject.active = false;
                }
            }

            // The default overlay is hidden for non-default items and left untouched for default
            // ones.
            if (!storeItem.isDefault && defaultOverlay != null)
            {
                defaultOverlay.gameObject.active = false;
            }

            // Default or owned items show no price. The else-if below is the exact complement, so
            // one of the two branches always runs.
            if (storeItem.isDefault || storeManager.isOwned(storeItem))
            {
                UpdatePriceText(string.Empty);

                if (priceOverlay != null)
                {
                    priceOverlay.SetActive(false);
                }
            }
            else if (!storeItem.isDefault && !storeManager.isOwned(storeItem)) // product not owned
            {
                currentPrice = storeItem.GetCurrentPrice(storeManager);

                if (unlockOverlay != null)
                {
                    unlockOverlay.SetActive(false);
                }

                // Achievement-locked items show the unlock overlay instead of a price; this write
                // to priceText.Text bypasses the external-control flag.
                if (storeItem.unlockWithAchievement != null)
                {
                    priceText.Text = string.Empty;

                    if (unlockOverlay != null)
                    {
                        unlockOverlay.SetActive(true);
                    }
                }
                else if (storeItem.priceString != null && storeItem.priceString.Length > 0)
                {
                    UpdatePriceText(storeItem.priceString);
                }
                else if (currentPrice > 0)
                {
                    // The enabled icon and the bracketed hex color prefix (yellow or green) both
                    // depend on whether the item is paid in coins.
                    if (storeItem.GetCurrencyUsed() == InventoryManager.ComsumableType.Coins)
                    {
                        if (gemIcon != null)
                        {
                            gemIcon.SetActive(true);
                        }

                        UpdatePriceText("[#ffff00]  " + currentPrice.ToString());
                    }
                    else
                    {
                        if (coinIcon != null)
                        {
                            coinIcon.SetActive(true);
                        }

                        UpdatePriceText("[#7cfc00]" + currentPrice.ToString());
                    }
                }
                else if (currentPrice == 0 && !storeItem.subCategory.Contains("Offers"))
                {
                    UpdatePriceText("FREE!");
                }
                else
                {
                    UpdatePriceText(string.Empty);
                }

                // Featured items, and items that disallow price coloring, use the fixed uncoloured
                // color; all others are colored by UpdateAffordability.
                if (storeItem.isFeatured && priceText != null)
                {
                    priceText.SetColor(storeItem.uncolouredPriceColor);
                }
                else if (!storeItem.allowPriceColoring && priceText != null)
                {
                    priceText.SetColor(storeItem.uncolouredPriceColor);
                }

                if (!storeItem.isFeatured && featuredOverlay != null)
                {
                    featuredOverlay.active = false;
                }

                if (storeItem.isOnSale)
                {
                    saleOverlay.gameObject.SetActive(true);
                }
            }

            // Lock visuals and text are refreshed only when descTextOverlay is assigned.
            // Concatenating a Color prepends its string form to the text.
            if (descTextOverlay)
            {
                if (storeItem.unlockWithAchievement != null && !storeItem.unlockWithAchievement.IsCompleted())
                {
					if(iconBG){
						iconBG.enabled = false;
					}
					if(iconBGlocked){
						iconBGlocked.enabled = true;
					}
					
                    if (nameTextOverlay != null)
                    {
                        nameTextOverlay.Text = new Color(0.95f, 0.95f, 0.95f) + storeItem.productName;
                    }

                    descTextOverlay.Text = new Color(0.95f, 0.95f, 0.95f) + storeItem.GetLockedDescription();
                }
                else
                {
					if(iconBG){
						iconBG.enabled = true;
					}
					if(iconBGlocked){
						iconBGlocked.enabled = false;
					}
					
                    if (nameTextOverlay != null)
                    {
                        nameTextOverlay.Text = Color.white + storeItem.productName;
                    }

                    descTextOverlay.Text = Color.white + storeItem.productDesc;

                    // Bundles show the starter-bundle countdown from StarterBundleTimeTracker.
                    if (storeItem is ProductBundle && starterBundleTextOverlay != null)
                    {
                        starterBundleTextOverlay.gameObject.SetActive(true);
                        starterBundleTextOverlay.Text = StarterBundleTimeTracker.TimeLeftString();
                    }

                    if (unlockOverlay != null)
                    {
                        unlockOverlay.SetActive(false);
                    }
                }

            }

            // Runs after the branches above, so a price of zero or less hides the price overlay
            // and clears its text, whatever was written earlier.
            if (currentPrice <= 0 && priceOverlay != null)
            {
                priceOverlay.SetActive(false);

                UpdatePriceText(string.Empty);
            }

            // All bars are hidden and only the upgrade branch below shows one again.
            if (progressBar != null)
            {
                progressBar.gameObject.SetActive(false);
            }

            if (progressBar2 != null)
            {
                progressBar2.gameObject.SetActive(false);
            }

            if (progressBarOverlay != null)
            {
                progressBarOverlay.gameObject.SetActive(false);
            }

            if (progressBarOverlay2 != null)
            {
                progressBarOverlay2.gameObject.SetActive(false);
            }

            // The level is the inventory count of the upgradable type. A 6-entry cost table uses
            // the first bar and a 3-entry table the second; the fill is level divided by the boost
            // count, so level 2 of 6 boosts gives about 0.33.
            if (storeItem is UpgradeItem)
            {
                UpgradeItem upgradeItem = storeItem as UpgradeItem;
                int currentLevel = InventoryManager.instance.GetItemCount(upgradeItem.upgradableType);
                descTextOverlay.Text = upgradeItem.GetDescription();

                if (progressBar != null && upgradeItem.levelCosts.Length == 6)
                {
                    progressBar.gameObject.SetActive(true);
                    progressBarOverlay.gameObject.SetActive(true);

                    progressBar.Value = (float)currentLevel / (float)upgradeItem.levelBoosts.Length;
                }
                else if (progressBar2 != null && upgradeItem.levelCosts.Length == 3)
                {
                    progressBar2.gameObject.SetActive(true);
                    progressBarOverlay2.gameObject.SetActive(true);

                    progressBar2.Value = (float)currentLevel / (float)upgradeItem.levelBoosts.Length;
                }

                // Same rule as the upgrade branch of SetState: below the boost count the item is
                // upgradeable, and at or above it the button is maxed and its price hidden.
                if (currentLevel < upgradeItem.levelBoosts.Length)
                {
                    currentState = UPGRADE_STATE;
                    updateStateText(upgradeStateString);
                }
                else
                {
                    priceText.gameObject.active = false;

                    currentState = MAXED_OUT_STATE;
                    updateStateText(maxedOutStateString);
                }

            }
            else if (storeItem is EquipableItem)
            {
                // Precedence is equipped, then not-owned-and-not-default as buy, then default.
                if (storeManager.isEquipped(storeItem))
                {
                    SetState(EQUIPPED_STATE);
                }
                else if (!storeManager.isOwned(storeItem) && !storeItem.isDefault)
                {
                    SetState(BUY_STATE);
                }
                else
                {
                    SetState(DEFAULT_STATE);
                }
            }
            else if (storeItem is ConsumableItem)
            {
                // A consumable already in BUY_STATE keeps it, so a selected consumable stays shown
                // as selected.
                if (!IsCurrentlySelected())
                {
                    SetState(BUY_CONSUMABLE_STATE);
                }

                // Sale text appears only for items on sale that have a non-empty sale description.
                if (storeItem.isOnSale && saleTextOverlay && storeItem.saleDesc != null && storeItem.saleDesc.Length > 0)
                {
                    saleTextOverlay.Text = storeItem.saleDesc;
                    saleTextOverlay.gameObject.SetActive(true);
                }
            }

            // Items that are not inventoried hide the count. A mount whose upgrade is maxed shows
            // "Owned" and hides its price, and every other item shows its inventory count.
            if (!storeItem.isInventoried && inventoryText != null)
            {
                inventoryText.gameObject.SetActive(false);
            }
            else if (inventoryText != null)
            {
                inventoryText.gameObject.SetActive(true);

                if (storeItem is MountItem)
                {
                    MountItem mountItem = (MountItem)storeItem;

                    if (mountItem.mountUpgrade != null && mountItem.mountUpgrade.IsMaxed())
                    {
                        priceText.gameObject.active = false;

                        inventoryText.Text = "Owned";
                    }
                    else
                    {
                        inventoryText.Text = "Own: " + InventoryManager.instance.GetItemCount(storeItem.productKey);
                    }
                }
                else
                {
                    inventoryText.Text = "Own: " + InventoryManager.instance.GetItemCount(storeItem.productKey);
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Colors the price green-or-red style only when coloring is allowed and the item is not
    /// featured, matching the cases UpdateButtonState leaves to this method; items not paid in
    /// in-game currency always count as affordable.
    /// </summary>
    public void UpdateAffordability()
    {
        if (priceText != null)
        {
            if (storeItem.allowPriceColoring && !storeItem.isFeatured)
            {
                // A price in gems or bucks above the balance shows as unaffordable.
                bool affordable = !storeItem.usesInGameCurrency || storeManager.CanAfford(storeItem);
                priceText.SetColor(affordable ? storeItem.affordablePriceColor : storeItem.unaffordablePriceColor);
            }
        }

    }

    /// <summary>
    /// Every price update in UpdateButtonState except the achievement-lock write goes through here,
    /// so the external-control flag takes effect there.
    /// </summary>
    protected void UpdatePriceText(string newValue)
    {
        if (!priceTextExternallyControlled)
        {
            priceText.Text = newValue;
        }
    }

    /// <summary>
    /// Clears the shared selection whether or not this button held it. When EquipItem calls this on
    /// the previously equipped button after SetSelected stored the new one, currentlySelected ends
    /// up null.
    /// </summary>
    public virtual void SetUnselected(bool unequipping)
    {
        SetState(DEFAULT_STATE);

        if (selectedOverlay != null)
        {
            selectedOverlay.active = false;
        }

        currentlySelected = null;
    }

    /// <summary>
    /// Unselects a different previously selected button, marks this one, optionally equips, then
    /// asks the store manager to preview the item.
    /// </summary>
    public void SetSelected(bool doEquip, bool playSound = false)
    {
        if (currentlySelected != null)
        {
            if(currentlySelected != this)
            {
                currentlySelected.SetUnselected(false);
            }
        }

        currentlySelected = this;

        if (selectedOverlay != null)
        {
            selectedOverlay.active = true;
        }

        if (doEquip)
        {
            EquipItem(playSound);
        }

        storeManager.PreviewItem(storeItem);
    }

    /// <summary>
    /// typeToEquipped holds one button per equip type. The old entry is unselected and removed
    /// first because Dictionary.Add throws on a duplicate key. Items that are not equippable leave
    /// the map and state untouched.
    /// </summary>
    public virtual void EquipItem(bool playSound = false)
    {
        if (storeItem.isEquippable()) // consumables are not equippable
        {
            EquipableItem item = (EquipableItem)storeItem;

            if (itemsList.typeToEquipped.ContainsKey(item.equipType()))
            {
                itemsList.typeToEquipped[item.equipType()].SetUnselected(true);
                itemsList.typeToEquipped.Remove(item.equipType());
            }

            itemsList.typeToEquipped.Add(item.equipType(), this);

            storeManager.EquipAndSaveItem(storeItem);

            SetState(EQUIPPED_STATE);

            if (playSound)
            {
                SoundManager soundManager = SoundManager.GetInstance;
                
                soundManager.PlaySoundNoSource(soundManager.activateSound,
                                               soundManager.GetGuiSoundVol(),
                                               SoundManager.SoundType.GUISounds, 1);
            }
        }
    }

    /// <summary>
    /// Input is ignored while the store dialog is open, and only TAP events act. When SetSelected's
    /// equip has already set EQUIPPED_STATE, HandleBuyClick then returns at its state check.
    /// </summary>
    protected virtual void StoreItemClicked(ref POINTER_INFO pointer)
    {
        if (storeManager.dialog.gameObject.active)
        {
            return;
        }
        
        if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            SetSelected(true, true);

            HandleBuyClick();
        }
    }

    /// <summary>
    /// Realtime of the last accepted click, used to drop clicks within 0.5 s: a click at 10.0 and
    /// another at 10.3 give 10.0 &gt; 9.8, so the second is ignored. With the initial 0, clicks in
    /// the first half second after startup are also dropped.
    /// </summary>
    float lastBuy;
    
    public virtual void HandleBuyClick()
    {
        if (lastBuy > Time.realtimeSinceStartup - 0.5f)
        {
            return;
        }

        lastBuy = Time.realtimeSinceStartup;

        // The timestamp is updated before this check, so an ignored click in these states still
        // starts a new 0.5 s window.
        if (currentState == MAXED_OUT_STATE || currentState == EQUIPPED_STATE)
        {
            UtilScript.Log("not handling click as current state is = " + currentState);
            return;
        }

        // Branch order matters: equippable items are only equipped and saved, achievement-locked
        // items get an explanatory dialog, in-game currency goes straight to PurchaseComplete with
        // no balance check in this method, and anything else is a real-money purchase.
        if (storeItem.isEquippable())
        {
            if (storeItem is EquipableItem)
            {
                SetState(EQUIPPED_STATE);

                storeManager.SaveEquippedItem(storeItem); 
            }
        }
        else if (storeItem.unlockWithAchievement != null)
        {
            storeManager.dialog.ShowOk("Unlock", "Complete achievement\n'" + storeItem.unlockWithAchievement.achievementName + "'\n to unlock\n'" + storeItem.productName + "'", "OK", null);
        }
        else if (storeItem.usesInGameCurrency) // may be a consumable, upgrade, bundle purchased with gems/coins
        {
            UtilScript.Log("Buy item with in game currency: " + storeItem.productName + "? Current balance is " + storeManager.GetCurrentBalance());

            SetState(BUY_STATE);

            currentPurchaseType = InventoryManager.PurchaseType.InGameCurrency;

            PurchaseComplete();

        }
        else // buy item with real currency
        {
            UtilScript.Log("Buy item with real currency: " + storeItem.productName);

            // A repeated No Ads purchase is refused with a dialog before any store call.
            if (storeItem.isNoAds && InventoryManager.instance.IsNoAdsPurchased())
            {
                GameHud.GetInstance.dialog.ShowOk("Already Purchased!", "You've already purchased No Ads, thanks for being awesome!", string.Empty, null);
                return;
            }

            if (InAppPurchaseManager.instance)
            {
                currentPurchaseType = InventoryManager.PurchaseType.RealCash;

                // Bundles get wrapper callbacks that log the outcome; other items pass
                // PurchaseComplete and PurchaseCanceled directly. Either way currentPurchaseType
                // is already RealCash when the success callback runs.
                if (storeItem is ProductBundle)
                {
                    Debug.Log("Perform iap purchase of bundle " + storeItem.productName);

                    InAppPurchaseManager.instance.StartPurchase(storeItem, delegate
                            {
                                Debug.Log(" iap purchase of bundle " + storeItem.productName + " succeeded");

                                PurchaseComplete();
                            }, delegate { Debug.Log(" iap purchase of bundle " + storeItem.productName + " failed"); PurchaseCanceled(); }
                        );
                }
                else
                {
                    InAppPurchaseManager.instance.StartPurchase(storeItem, this.PurchaseComplete, this.PurchaseCanceled);
                }
            }
            else
            {
                // Without an InAppPurchaseManager in the scene nothing is bought and only an error
                // is logged.
                UtilScript.LogError("InAppPurchaseManager needs to be added to scene!");
            }
        }
    }

    /// <summary>
    /// The requested state is honoured only for items that are neither upgrades nor consumables.
    /// Upgrades derive their state from the current level, and consumables become
    /// BUY_CONSUMABLE_STATE unless BUY_STATE is requested with a toggleButton assigned. Toggle
    /// indices are 0 for default, 1 for equipped and 2 for buy.
    /// </summary>
    protected void SetState(int state)
    {
        if (storeItem is UpgradeItem)
        {
            UpgradeItem upgradeItem = storeItem as UpgradeItem;

            if (InventoryManager.instance.GetItemCount(upgradeItem.upgradableType) < upgradeItem.levelBoosts.Length)
            {
                currentState = UPGRADE_STATE;
                updateStateText(upgradeStateString);
            }
            else
            {
                currentState = MAXED_OUT_STATE;
                updateStateText(maxedOutStateString);

            }
        }
        else if (storeItem is ConsumableItem)
        {
            currentState = BUY_CONSUMABLE_STATE;
            updateStateText(buyNowStateString);

            if (toggleButton && state == BUY_STATE)
            {
                currentState = BUY_STATE;
                toggleButton.SetToggleState(2);
            }
            else if (toggleButton)
            {
                toggleButton.SetToggleState(0);
            }
        }
        else
        {
            // States 3 to 5 match no case below, so for other items they set currentState without
            // changing text or toggle.
            currentState = state;

            switch (state)
            {
                case DEFAULT_STATE:
                    updateStateText(defaultStateString);
                    if (toggleButton)
                    {
                        toggleButton.SetToggleState(0);
                    }

                    if (buttonIconSprite != null)
                    {
                        buttonIconSprite.gameObject.active = true;
                    }
                    break;
                case BUY_STATE:
                    updateStateText(this.notOwnedStateString);
                    if (toggleButton)
                    {
                        toggleButton.SetToggleState(2);
                    }
                    break;
                case EQUIPPED_STATE:
                    updateStateText(this.equippedStateString);
                    if (toggleButton)
                    {
                        toggleButton.SetToggleState(1);
                    }
                    if (buttonIconSprite != null)
                    {
                        buttonIconSprite.gameObject.active = true;
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Does nothing when no state overlay is assigned.
    /// </summary>
    private void updateStateText(string s)
    {
        if (stateTextOverlay)
        {
            stateTextOverlay.Text = s;
        }
    }

    /// <summary>
    /// Plays the buy sound, records the purchase, then reselects and equips without sound. It
    /// refreshes affordability across the whole list and redraws this button. For an upgrade, the
    /// button of its related item is redrawn as well: the first in storeItemButtons whose item
    /// matches.
    /// </summary>
    public void PurchaseComplete()
    {
        SoundManager soundManager = SoundManager.GetInstance;

        soundManager.PlaySoundNoSource(soundManager.buySound, soundManager.GetGuiSoundVol(),
                                      SoundManager.SoundType.GUISounds, 1);

        UtilScript.Log("Purchase was successful, update inventory...");

        storeManager.purchaseAndEquipItem(storeItem, currentPurchaseType);

        this.SetSelected(true);

        itemsList.UpdateAffordability();

        this.UpdateButtonState(storeItem, true);
    
        if (storeItem is UpgradeItem)
        {
            StoreItem relatedStoreItem = ((UpgradeItem)storeItem).relatedStoreItem;

            if (relatedStoreItem != null)
            {
                foreach (ItemButton item in itemsList.storeItemButtons)
                {
                    if (item.storeItem == relatedStoreItem)
                    {
                        item.UpdateButtonState(relatedStoreItem);

                        break;
                    }
                }
            }            
        }
    }

    /// <summary>
    /// Passed as the failure callback to StartPurchase in HandleBuyClick.
    /// </summary>
    public void PurchaseCanceled()
    {
    }
}
