/*
 * Runs the continue-after-death prompt. When the panel is enabled, it shows one of three groups
 * (owned resurrects, video available or no video) and fills the message and price. Its handlers
 * end the run, resurrect the player or open the in-app store. A resurrect comes from an owned
 * resurrect item, a currency purchase at the fetched in-game price or a completed video reported
 * through the video manager's static event. Each source resurrects the player, dismisses the panel
 * and commits a stats event labelled with its source. The showing flag, set in OnEnable and
 * cleared in OnDisable, ties the video callback to the prompt being open.
 */
using UnityEngine;

public class ResurrectScript : MonoBehaviour 
{
    public static ResurrectScript instance;
	public SpriteText distanceText;
	public SpriteText ringInventoryText;
	public SpriteText scoreText;
	public UIButton resurrectButton;
	public GameObject resurrectCostBG;
	public GameObject resurrectCurrencyIcon;
	public SpriteText resurrectCost;
	public SpriteText resurrectCost2;
	public SpriteText resurrectText;
	public StorePopupManager inAppStore;
	
	private PlayerController player;
	private RingCollect ringCollect;
	private FetchPrices fetchPrices;
	
	public GameObject videoAvailGroup;
	public GameObject noVideoGroup;
	public GameObject hasResurrectsGroup;
	
	public UIButton noThanksButton;
	
	public GameHud gameHud;
	
	public UIBistateInteractivePanel myStateInteractivePanel;
	
	private int cost;
	
	public UIButton moreGemsButton;
	
	private StoreItem resurrectProduct;

	public bool showing;

	void Awake()
	{
        // The instance is set unconditionally, so the last ResurrectScript to run Awake is the one
        // the static field points to.
        instance = this;
		
		player = PlayerController.GetInstance;
		ringCollect = RingCollect.GetInstance;
		fetchPrices = FetchPrices.GetInstance;
		
		if (noThanksButton)
		{
			noThanksButton.AddInputDelegate(NoThanksButtonDelegate);
		}
		
		if (resurrectButton)
		{
			resurrectButton.AddInputDelegate(ResurrectButtonDelegate);
		}
		
		if (ringInventoryText)
		{
			// Registers the text with the inventory manager under the coins consumable type.
			InventoryManager.instance.RegisterConsumableText(InventoryManager.ComsumableType.Coins, ringInventoryText);
		}
		
		if (moreGemsButton)
		{
			moreGemsButton.AddInputDelegate(MoreGemsButtonDelegate);
		}

		// Subscribed once and removed at destroy, so VideoCompleted can fire while the prompt is
		// hidden; the showing flag guards against that.
		BrinerexVideoManager.videoCompleted += VideoCompleted;
	}

	void OnDestroy()
	{
		// The event is static, so without this removal it would keep calling VideoCompleted on a
		// destroyed object.
		BrinerexVideoManager.videoCompleted -= VideoCompleted;
	}
	
	void Start()
	{
		BrinerexAdsManager.Instance.ifCompileBreaksFixCurrencyEarnedToCheckForResurrect = false;
	}
	
	void OnDisable()
	{
        showing = false;

		// When the prompt closes, the batch asset unloader's GameObject is reactivated if the
		// unloader is disabled.
		if (!BatchAssetUnloader.Instance.enabled)
		{
			BatchAssetUnloader.Instance.gameObject.SetActiveRecursively(true);
		}
    }

	void OnEnable() 
	{
		showing = true;
		
		StoreManager.instance.UpdateConsumableValues();
		
		// The player is fetched again on each opening, not only in Awake.
		player = PlayerController.GetInstance;
		
		if (GameHud.GetInstance != null)
		{
			scoreText.Text = ((int)GameHud.GetInstance.currScore).ToString();
		}
		
		InventoryManager.instance.AddItemCount(InventoryManager.ComsumableType.Coins, 0, InventoryManager.TransactionType.Earned);
		
		int currResurrects = InventoryManager.instance.GetItemCount(InventoryManager.ComsumableType.Resurrects);

		// Every optional piece is hidden first, so only the group and price pieces chosen below
		// end up visible.
		resurrectCostBG.SetActive(false);
		resurrectCurrencyIcon.SetActive(false);
		resurrectCost.gameObject.SetActive(false);
		hasResurrectsGroup.SetActive(false);
		noVideoGroup.SetActive(false);
		videoAvailGroup.SetActive(false);
		
		// Owned resurrects take priority. The video or no-video group appears only when none are
		// owned.
		if (currResurrects > 0)
		{
			
			hasResurrectsGroup.SetActive(true);
		}
		else
		{
			if (BrinerexVideoManager.instance.IsVideoAvailable())
			{
				Debug.Log("ResurrectScript - video available!");

				videoAvailGroup.SetActive(true);
			}
			else
			{
				Debug.Log("ResurrectScript - NO video available!");

				noVideoGroup.SetActive(true);
			}
		}
		
		// Two or more owned gives the count message, one gives the singular message, and zero
		// looks up the product and shows the price.
		if (currResurrects > 1)
		{
			resurrectText.Text = "You have " + currResurrects + "\nresurrects remaining, use one now?";
		}
		else if (currResurrects == 1)
		{
			resurrectText.Text = "You have 1\nresurrect remaining, use it now?";
		}
		else
		{
			// resurrectProduct is assigned only here. ResurrectForMoney reads it only when no
			// resurrects are owned, which relies on this branch having run on an opening with none
			// owned.
			resurrectProduct = StoreManager.instance.GetProduct("Resurrects");
			
			resurrectCostBG.SetActive(true);
			resurrectCurrencyIcon.SetActive(true);
			resurrectCost.gameObject.SetActive(true);
			Debug.LogError("Setting price for resurrect: " + fetchPrices.resurrectInGameCost);
			if (resurrectProduct.GetCurrencyUsed() == InventoryManager.ComsumableType.Bucks)
			{
				resurrectText.Text = "Continue your game for";
				resurrectCost.Text = fetchPrices.resurrectInGameCost.ToString();
				resurrectCost2.Text = fetchPrices.resurrectInGameCost.ToString();
			}
			else
			{
				resurrectText.Text = "Continue your game for";
				resurrectCost.Text = fetchPrices.resurrectInGameCost.ToString();
				resurrectCost2.Text = fetchPrices.resurrectInGameCost.ToString();
			}
		}
	}
	
	void NoThanksButtonDelegate(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			NoClicked();
		}
	}
	
	/// <summary>
	/// The panel is dismissed before the final game-over call.
	/// </summary>
	void NoClicked()
	{
		Debug.Log("ResurrectScript - No clicked");
		
		myStateInteractivePanel.Dismiss();
		player.GameOverForReals();
		
		gameHud.PlayButtonSound();
	}
	
	void VideoButtonClicked()
	{
		Debug.Log("ResurrectScript - video clicked");

		gameHud.PlayButtonSound();

		BrinerexVideoManager.instance.ShowVideo();
	}
	
	void VideoCompleted(int awarded)
	{
        // The subscription stays live while the prompt is hidden, so completions that arrive then
        // are ignored.
        if (!showing)
            return;

		Debug.Log("ResurrectScript - video completed!");

		player.Resurrect();
		
		myStateInteractivePanel.Dismiss();
		
		YerdyHandler.Instance.LogFeature("Resurrect");

		// The distance is bucketed with ToRange over rangesInFiveHun, and the type label records
		// which of the three sources paid for the resurrect.
		StatsTracking.logEvent("Resurrect", new string[] { "Distance", "Type" }, new string[] { StatsTracking.ToRange(player.GetDistance(), StatsTracking.rangesInFiveHun), "With Video" } );	
		StatsTracking.CommitLogTransaction();
	}
	
	void ResurrectButtonDelegate(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			ResurrectForMoney();
		}
	}
	
	void ResurrectForMoney()
	{
		gameHud.PlayButtonSound();
		
		// An owned resurrect is spent first, one unit as Spent, and the early return keeps any
		// currency from being charged as well.
		if (InventoryManager.instance.GetItemCount(InventoryManager.ComsumableType.Resurrects) > 0)
		{
			InventoryManager.instance.AddItemCount(InventoryManager.ComsumableType.Resurrects, -1, InventoryManager.TransactionType.Spent);
			player.Resurrect();
			
			myStateInteractivePanel.Dismiss();
			
			YerdyHandler.Instance.LogFeature("Resurrect");
			StatsTracking.logEvent("Resurrect", new string[] { "Distance", "Type" }, new string[] { StatsTracking.ToRange(player.GetDistance(), StatsTracking.rangesInFiveHun), "From Inventory" } );
			StatsTracking.CommitLogTransaction();

			return;
		}
		
		int currencyCount = InventoryManager.GetConsumableCount(resurrectProduct.GetCurrencyUsed());

		// The balance of the product's currency is compared to the fetched price. With a price of
		// 10, a balance of 12 is charged down to 2, while a balance of 8 opens the store filtered
		// to that currency.
		if (currencyCount >= fetchPrices.resurrectInGameCost)
		{
			Debug.LogError("Charging for resurrect: " + fetchPrices.resurrectInGameCost);
			InventoryManager.instance.AddItemCount(resurrectProduct.GetCurrencyUsed(), -fetchPrices.resurrectInGameCost, InventoryManager.TransactionType.Spent);
			player.Resurrect();
			
			myStateInteractivePanel.Dismiss();
			
			YerdyHandler.Instance.LogFeature("Resurrect");
			StatsTracking.logEvent("Resurrect", new string[] { "Distance", "Type" }, new string[] { StatsTracking.ToRange(player.GetDistance(), StatsTracking.rangesInFiveHun), "Bought On the Fly" } );
			StatsTracking.CommitLogTransaction();
		}
		else
		{
			// Only the store's label string differs between the two currencies.
			if (resurrectProduct.GetCurrencyUsed() == InventoryManager.ComsumableType.Bucks)
			{
				inAppStore.ActivateForCurrency("Resurrect Not Enough Bux", resurrectProduct.GetCurrencyUsed(), false);
			}
			else
			{
				inAppStore.ActivateForCurrency("Resurrect Not Enough Gems", resurrectProduct.GetCurrencyUsed(), false);
			}
		}
	}

	void MoreGemsButtonDelegate(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			gameHud.PlayButtonSound();
			// Opens the store with a fixed list of subcategories.
			inAppStore.ActivateWithSubCategory("Not Enough Bucks", new string[]{ "Bucks", "No Ads" , "Special Offers", "Starter Bundles"}, 1.5f, true);
		}
	}
}
