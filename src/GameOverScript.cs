/*
 * Runs the game-over screen. Start wires the buttons, fills the labels from the last saved game
 * over, then hides the object a frame later. On a game over, LoadGameOverTextValues(true, ...)
 * gathers the run's distance, rings, bonus and score. TextUpdate writes these to the labels and to
 * KeychainPrefs, so LoadGameOverTextValuesFromPrefs can rebuild the screen later. A collectable
 * panel or achievement panel can then interrupt the flow; its close callbacks resume by ringing up
 * the gems and calling DoThisRightAsGameOverDisplays, which picks the leaderboard, an ad or a
 * dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class GameOverScript : MonoBehaviour {
	// Hud labels
	private float distance;
	/// <summary>
	/// Copied from ringCollect.currRings on a game over; cast to int when rung up, so a fractional
	/// part is dropped.
	/// </summary>
	private float earnedRings;
	/// <summary>
	/// Extra gems from the tricycle upgrade, as a percentage of earnedRings; for example, 40 rings
	/// with an upgrade value of 25 gives 40*25/100 = 10.
	/// </summary>
	private int pogoGemBonus;
	/// <summary>
	/// Read from the "currentScore" pref, compared with bestScore for the stamp, and reported to
	/// the leaderboard truncated to long.
	/// </summary>
	private float roundScore;
	private float bestScore;
	// Set by the first TextUpdate of a game over, so a later call in the same game over does not
	// count the run again.
	private bool textUpdated;

	public SpriteText distanceText;
	public SpriteText ringText;
	public SpriteText bucksText;
	public SpriteText bonusRingText;
	public SpriteText scoreTitleText;
	public SpriteText scoreText;
	public SpriteText highscoreText;
	public GameObject newHighScoreSprite;
	public SpriteText objectiveText;
	public SpriteText multiplierText;

	public SpriteText avgFpsLabelText;
	public SpriteText avgFpsText;
	public SpriteText ringInventoryText;

	public SpriteText sumAvgFpsLabelText;
	public SpriteText sumAvgFpsText;
	float fpsTotal = 0;
	float fpsCounts = 0;
	public string caught;
	public string hedge;
	public string constructionPit;
	public string movingTruck;
	public string car;
	public string flatbed;

	public UIButton twitterButton;
	public UIButton fbButton;
	public GameObject shareButton;
	public UIButton moreGemsButton;
	public UIButton earnBucksButton;
	PlayerController player;
	public UIBistateInteractivePanel adPanel;
	public UIButton storeButton;
	public BadgeScript storeBadge;
	StoreManager storeManager;
	RingCollect ringCollect;
	public SpriteText captionText;
	public ConsumableRinger ringer;
	public UIButton noAdsButtonGroup;
	public UIButton smallNextButtonGroup;
	public UIButton largeNextButtonGroup;
	public UIButton playAgainButtonGroup;
	public UIButton buySomethingButtonGroup;
	public GameObject saleIcon;
	public Renderer buySomethingProdImg;
	public SpriteText buySomethingText;
	public SpriteText buySomethingHeaderText;
	public SpriteText nowUnlockedHeaderText;
	public SpriteText buySomethingPriceText;
	public StorePopupManager storePopupManager;
	StoreItem buySomethingProd;
	public CollectionWonScript collectionWonPanel;
	/// <summary>
	/// Set in Start; UpdateGameOverStuff returns at once until then, because it needs the store
	/// manager and player that Start fetches.
	/// </summary>
	bool hasBeenStarted = false;
	/// <summary>
	/// Captured in Start; UpdateUpsellButtonPos treats Vector3.zero as not yet captured and does
	/// nothing.
	/// </summary>
	Vector3 centeredUpsellPosition;

	/// <summary>
	/// The first Awake claims this; any later copy destroys its own game object.
	/// </summary>
	public static GameOverScript instance;
	/// <summary>
	/// The LAST_* keys hold the label texts of the last game over, so the screen can be shown again
	/// without a new run. HIGH_SCORE_KEY holds the best score as a float.
	/// </summary>
	private static string LAST_WAS_HS_KEY = "lastHSGO";
	private static string LAST_DISTANCE_KEY = "lastDistGO";
	private static string LAST_GEMS_KEY = "lastGemsGO";
	private static string LAST_BONUS_GEMS_KEY = "lastBoGemsGO";
	private static string LAST_BUCKS_KEY = "lastBucksGO";
	private static string LAST_MULTI_KEY = "lastMultiGO";
	private static string LAST_SCORE_KEY = "lastScoreGO";
	private static string HIGH_SCORE_KEY = "bestScore";

	public ThrobbingIcon throbbableStartButton;

	public PanelTransitionUtil gameOverScoreTextPanel;
	public PanelTransitionUtil gameOverStatsTextPanel;
	public AudioClip stampSound;
	SoundManager soundManager;
	/// <summary>
	/// While true, a non-game-over load keeps the current labels instead of restoring them from
	/// prefs; ThrobStartButton clears it.
	/// </summary>
	public bool aboutToShowOnGameOver = false;

	/// <summary>
	/// Both colors are concatenated into the label strings ahead of the number, so the saved label
	/// texts include them too.
	/// </summary>
	private Color gemTextColor ;
	private Color buckTextColor;

	public SessionMButton sessionMButton;
	public Texture2D femaleButtonIcon;
	
	public UIBistateInteractivePanel gameOverPanel;
	public GameObject panelContents;
	public GameObject gemPriceIcon;
	public GameObject buckPriceIcon;
	Achievement newAchievement;
	/// <summary>
	/// Kept from the game-over call, so OnCollectionWonClosed can still open the achievements once
	/// the collectable panel closes.
	/// </summary>
	List<int> achievementsCompleted;
	/// <summary>
	/// Set from the leaderboard report in DoThisRightAsGameOverDisplays; Home then passes the round
	/// score as the new high score.
	/// </summary>
	bool showWithNewHighscore = false;
	/// <summary>
	/// Counts displays in this instance; the truck ad needs at least 3 of them.
	/// </summary>
	int gameOverSeen = 0;
	/// <summary>
	/// Starts at 1000, so the first display that passes the other checks already meets the
	/// runs-between-truck-ads setting (default 8); it is reset to 0 after a truck ad runs.
	/// </summary>
	int gameOversSinceLastTruck = 1000;
	/// <summary>
	/// True at start and after every resume (see NewSession); cleared once
	/// DoThisRightAsGameOverDisplays decides the leaderboard will open.
	/// </summary>
	bool forceFBLeaderboardFirstSession = true;
	bool showingFemalePromo = false;
	
	/// <summary>
	/// player.currentDeathType holds one of these. ShowCollectable looks up a collectable for the
	/// current streaker and death type, then resets it to None.
	/// </summary>
	public enum DeathType {
		None,		
		Caught,
		Fence,
		Car,
		Flatbed,
		Hedge,
		KoiPond,
		Pool,
		Powerline,
		FallOffRoof,
		TreeBranch,
		Manhole,
		MovingTruck,
		Pit,
		SlideIntoWall,
		ToRoofSplat,
		SlideIntoTrench,
		ClothesLine,
		GnomeInvasion
	}
	
	/// <summary>
	/// Only the first instance survives; the rest are destroyed before touching any state.
	/// </summary>
	void Awake() {
		if(GameOverScript.instance != null) {
			Destroy(gameObject);
			return;
		}

        panelContents.SetActive(true);

		if(gameOverPanel == null) {
			GetComponent<UIBistateInteractivePanel>();
		}
		GameOverScript.instance = this;
		
		// Components are in the 0 to 1 range, for example 49/255 ≈ 0.19 red.
		gemTextColor = new Color(49.0f / 255.0f, 168.0f / 255.0f, 1.0f, 1.0f);
		buckTextColor = new Color(170.0f / 255.0f, 1.0f, 85.0f / 255.0f, 12.0f);
	}
	
	// Use this for initialization
	IEnumerator Start () {
		soundManager = SoundManager.GetInstance;

		// Must be set before LoadGameOverTextValues below, or UpdateGameOverStuff would return
		// without doing anything.
		hasBeenStarted = true;
		
		GetStoreManager();
		
		player = PlayerController.GetInstance;
		
		ringCollect = RingCollect.GetInstance;
		
		if(adPanel != null) {
			adPanel.Dismiss();
		}
		if(storeButton) {
			storeButton.AddInputDelegate(StoreButtonDelegate);
		}
		
		if(ringInventoryText) {
			InventoryManager.instance.AddConsumableChangeDelegate(UpdateGemCount);
		}
		
		if(twitterButton) {
			twitterButton.AddInputDelegate(TweetDelegate);
		}
		if(fbButton) {
			fbButton.AddInputDelegate(FacebookButtonDelegate);
		}
		
		if(moreGemsButton != null) {
			moreGemsButton.AddInputDelegate(BuyBucksButtonDelegate);
		}
		
		// These two buttons are used without a null check, unlike the optional ones above, so they
		// must be assigned in the scene.
		noAdsButtonGroup.AddInputDelegate(NoAdsButtonDelegate);
		buySomethingButtonGroup.AddInputDelegate(BuySomethingButtonDelegate);
		// Read before any call to UpdateUpsellButtonPos, so the stored value is the unshifted,
		// centered position.
		centeredUpsellPosition = buySomethingButtonGroup.transform.localPosition;

		LoadGameOverTextValues(false, null);
		
		string promoStreaker = FetchSettings.GetInstance.GetSetting("OktoberStreaker", "checkOutStreakerName");
		int showFemale = FetchSettings.GetInstance.GetSetting(0, "showCheckOutFemale");
		// The free-streaker promo replaces the upsell while the promo streaker is not owned.
		// showingFemalePromo routes the upsell button to BuyFemaleAndPlay instead of the store.
		// UpdateGameOverStuff resets this flag on every game over.
		if(showFemale == 1 && !InventoryManager.instance.OwnsItem(promoStreaker)) {
			buySomethingProdImg.material.mainTexture = femaleButtonIcon;
			buySomethingText.Text = FetchSettings.GetInstance.GetSetting("Check out the new female streaker!", "checkOutFemaleMessage");
			buySomethingPriceText.Text = FetchSettings.GetInstance.GetSetting("Free!", "checkOutFemalePrice");
			buySomethingHeaderText.Text = FetchSettings.GetInstance.GetSetting("New Streaker!", "checkOutFemaleHeader");
			buySomethingButtonGroup.gameObject.SetActive(true);
			nowUnlockedHeaderText.gameObject.active = false;
			
			if(saleIcon) {
				saleIcon.active = false;
			}
			
			showingFemalePromo = true;
		}
		yield return null;
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Every return from pause counts as a new session for the forced leaderboard.
	/// </summary>
	private void OnApplicationPause(bool paused) {
		if(!paused) {
			NewSession();
		}	
	}
	void OnDestroy() {
	}
	void NewSession() {
		forceFBLeaderboardFirstSession = true;
	}
	
	/// <summary>
	/// Also registered as the inventory's consumable-change delegate, so the gem label follows
	/// every change to the coin count.
	/// </summary>
	void UpdateGemCount() {
		if(ringInventoryText) {
			ringInventoryText.Text = InventoryManager.instance.GetItemCount(InventoryManager.ComsumableType.Coins).ToString();
		}
	}
	
	/// <summary>
	/// Caches StoreManager.instance on first use, so later calls skip the lookup.
	/// </summary>
	StoreManager GetStoreManager() {
		if(!storeManager) {
			storeManager = StoreManager.instance;
		}
		return storeManager;
	}
	public void OpenStore() {
		Debug.LogError("Open Store from Game Over");
		GameHud.GetInstance.HidePanel(GameHud.Panels.GameOverPanel);
		GameHud.GetInstance.ShowStore("GameOver", true);
		GameHud.GetInstance.PlayButtonSound();
	}
	public void Retry() {
		Debug.LogError("Retry from Game Over");
		GameHud.GetInstance.HidePanel(GameHud.Panels.GameOverPanel);
		GameHud.GetInstance.DoPlayButtonStuff(true);
		GameHud.GetInstance.PlayButtonSound();
	}
	/// <summary>
	/// Opens the leaderboard or returns to the main menu, using the same test as
	/// DoThisRightAsGameOverDisplays. That method may already have cleared
	/// forceFBLeaderboardFirstSession, so the once-per-session case applies here only if it has not
	/// run yet this session.
	/// </summary>
	public void Home() {
		GameHud.GetInstance.PlayButtonSound();
		Debug.Log("GameOverScript.Home() - Home Clicked");
		GameHud.GetInstance.HidePanel(GameHud.Panels.GameOverPanel);
		
		bool forceFBLead = FetchSettings.GetInstance.GetSetting(false, "forceFBLeaderboard");
		bool forceFBOncePerSess = FetchSettings.GetInstance.GetSetting(true, "forceFBOncePerSession");
		
		Debug.Log ("GameOverScript.Home() - forceFBLeaderboard: " + forceFBLead);
		Debug.Log ("GameOverScript.Home() - showFBOnFirstSession: " + forceFBOncePerSess);
		Debug.Log ("GameOverScript.Home() - forceFBLeaderboardFirstSession: " + forceFBLeaderboardFirstSession);
		Debug.Log ("GameOverScript.Home() - showWithNewHighscore: " + showWithNewHighscore);
		
		if(showWithNewHighscore || forceFBLead || (forceFBLeaderboardFirstSession && forceFBOncePerSess )) {
			// Null unless this round was a new high score; the round score is passed as the second
			// argument either way, for example 1234.7 becomes 1234.
			System.Nullable<long> hScore = null;
			if(showWithNewHighscore) {	
				hScore = (long) roundScore;
			}
			
			Debug.Log ("GameOverScript.Home() - show fb leaderboard panel");
			GameHud.GetInstance.FBLeaderboardActivate(hScore, (long) roundScore);
		}else {
			Debug.Log ("GameOverScript.Home() - bring main menu back in");
			GameHud.GetInstance.GoToMainMenu(true);
		}
		
	}
	/// <summary>
	/// Resets the screen on hide: hides the high-score stamp, stops the unlocked-header throb and
	/// stops the session button from showing.
	/// </summary>
	void OnDisable() {
		if (newHighScoreSprite != null) {
			newHighScoreSprite.SetActive(false);	
		}
		if(nowUnlockedHeaderText != null) {
			ThrobbingIcon throb = nowUnlockedHeaderText.GetComponent<ThrobbingIcon>();
			if(throb != null) {
				throb.StopThrob();
			}
		}
		if(sessionMButton != null) {
			sessionMButton.CanShow = false;
		}
	}
	/// <summary>
	/// The share dialog starts closed on every show. The share button depends on current network
	/// reachability, and the tweet button depends on the "ShowTwitterButton" setting (default
	/// true).
	/// </summary>
	void OnEnable() {
		CloseShareSelect();
		if(sessionMButton) {
			sessionMButton.CanShow = true;
		}
		FetchSettings fetched = FetchSettings.GetInstance;
		if(fetched != null && twitterButton != null) {
			twitterButton.gameObject.SetActive(fetched.GetSetting(true, "ShowTwitterButton"));
		}
		if(Application.internetReachability == NetworkReachability.NotReachable) {
			shareButton.SetActive(false);
		}
		else {
			shareButton.SetActive(true);
		}
	}
	
	/// <summary>
	/// Shifts both upsell buttons 0.15 to the right while the earn-bucks button is active, and
	/// recenters them otherwise. They share one position because UpdateGameOverStuff enables at
	/// most one of them.
	/// </summary>
	public void UpdateUpsellButtonPos() {
		if(centeredUpsellPosition == Vector3.zero) {
			return;
		}
		if(earnBucksButton != null && earnBucksButton.gameObject.active) {
			buySomethingButtonGroup.transform.localPosition = new Vector3(centeredUpsellPosition.x + 0.15f,
				centeredUpsellPosition.y,centeredUpsellPosition.z);
			noAdsButtonGroup.transform.localPosition = new Vector3(centeredUpsellPosition.x + 0.15f,
				centeredUpsellPosition.y,centeredUpsellPosition.z);
		} else {
			buySomethingButtonGroup.transform.localPosition = centeredUpsellPosition;
			noAdsButtonGroup.transform.localPosition = centeredUpsellPosition;
		}
	}
	/// <summary>
	/// Chooses what the upsell slot shows after a run. It hides everything first, then takes the
	/// first case that applies: a just-unlocked item; or, when something is buyable, either the
	/// no-ads offer or a random buyable product; or, when nothing is buyable, only the no-ads
	/// offer.
	/// </summary>
	public void UpdateGameOverStuff() {
		if(!hasBeenStarted) {
			return;
		}
		UpdateGemCount();
		
		StoreManager.instance.UpdateConsumableValues();
		
		player = PlayerController.GetInstance;
		
		int howManyBuyable = GetStoreManager().HowManyBuyable();
		if(storeBadge) {
			storeBadge.Initialize(howManyBuyable);
        }

		bool allowUpsells = false;
		if(FetchSettings.GetInstance != null) {
			allowUpsells = FetchSettings.GetInstance.GetSetting(0, "showNoAds")==1;
		}
		
		UpdateUpsellButtonPos();
		
		buySomethingButtonGroup.gameObject.SetActive(false);
		noAdsButtonGroup.gameObject.SetActive(false);
		buySomethingHeaderText.gameObject.SetActive(false);
		nowUnlockedHeaderText.gameObject.SetActive(false);
		
		// After quitting from pause, all the upsell widgets stay hidden and the tutorial and
		// head-mode resets at the end are skipped.
		if(GameHud.GetInstance.quitFromPause) {
			return;
		}
		
		buySomethingProd = null;

		bool noAdsPurchased = InventoryManager.instance.IsNoAdsPurchased();
		StoreItem lastUnlockedItem = AchievementsManager.instance.GetLastUnlockedItem();
		// Any promo set by Start ends here, so the upsell button opens the store again.
		showingFemalePromo = false;
		
		gemPriceIcon.SetActive(false);
		buckPriceIcon.SetActive(false);
		buySomethingHeaderText.gameObject.SetActive(false);
		nowUnlockedHeaderText.gameObject.SetActive(false);
		
		if(lastUnlockedItem != null) {
			buySomethingProdImg.material.mainTexture = lastUnlockedItem.buttonIcon;
			buySomethingText.Text = lastUnlockedItem.productName;
			buySomethingPriceText.Text = "";
			
			ThrobbingIcon throb = nowUnlockedHeaderText.GetComponent<ThrobbingIcon>();
			// Stopping before starting restarts the throb from its beginning.
			throb.StopThrob();
			throb.Throb(8.0f, 3.0f, 1.1f);
		
			nowUnlockedHeaderText.gameObject.SetActive(true);
			buySomethingButtonGroup.gameObject.SetActive(true);
			
			if(saleIcon) {
				saleIcon.SetActive(false);
			}

			buySomethingProd = lastUnlockedItem;
		} else if(howManyBuyable > 0) {
			int noAdsFrequency = FetchSettings.GetInstance.GetSetting(5, "noAdsButtonFreq");
			
			if(saleIcon) {
				saleIcon.SetActive(false);
			}
			// GamesSinceNoAds persists across sessions and counts game overs in these two
			// branches. With the default frequency of 5, runs 1 to 4 show a product, and run 5
			// shows no-ads and resets the count to 0.
			if(!KeychainPrefs.HasKey("GamesSinceNoAds")) {
				KeychainPrefs.SetInt("GamesSinceNoAds", 0);
			}
			KeychainPrefs.SetInt("GamesSinceNoAds", KeychainPrefs.GetInt("GamesSinceNoAds") + 1);
			
			// If no-ads is not due, not allowed, or already bought, a random buyable product is
			// shown instead.
			if(allowUpsells && KeychainPrefs.GetInt("GamesSinceNoAds") >= noAdsFrequency && !noAdsPurchased) {
				noAdsButtonGroup.gameObject.SetActive(true);
				KeychainPrefs.SetInt("GamesSinceNoAds", 0);
			}else {
				// A null result leaves the upsell button hidden.
				StoreItem storeProd  = StoreManager.instance.GetRandomBuyable(true, true);
				if(storeProd != null) {
					buySomethingProdImg.material.mainTexture = storeProd.buttonIcon;
					buySomethingText.Text = storeProd.productName;
					// A zero price shows "FREE!" with no currency icon; otherwise the icon follows
					// the item's currency.
					if(storeProd.GetCurrentPrice(StoreManager.instance) == 0) {
	                    buySomethingPriceText.Text = "FREE!";
					} else if(storeProd.GetCurrencyUsed() == InventoryManager.ComsumableType.Bucks) {
						buckPriceIcon.SetActive(true);
						buySomethingPriceText.Text = storeProd.GetCurrentPrice(StoreManager.instance).ToString();
					} else {
						gemPriceIcon.SetActive(true);
						buySomethingPriceText.Text = storeProd.GetCurrentPrice(StoreManager.instance).ToString();
					}
					
					buySomethingHeaderText.gameObject.SetActive(true);
					buySomethingHeaderText.Text = "Now Able to buy!";
					buySomethingButtonGroup.gameObject.SetActive(true);
					
	            	
					if(storeProd.isOnSale) {
						if(saleIcon) {
							saleIcon.SetActive(true);
						}
					}else {
						if(saleIcon) {
							saleIcon.SetActive(false);
						}
					}
					buySomethingProd = storeProd;
				}
			}
		} else if(!noAdsPurchased && allowUpsells) {
			int noAdsFrequency = FetchSettings.GetInstance.GetSetting(5, "noAdsButtonFreq");

			if(!KeychainPrefs.HasKey("GamesSinceNoAds")) {
				KeychainPrefs.SetInt("GamesSinceNoAds", 0);
			}
			KeychainPrefs.SetInt("GamesSinceNoAds", KeychainPrefs.GetInt("GamesSinceNoAds") + 1);
			
			
			if(allowUpsells && KeychainPrefs.GetInt("GamesSinceNoAds") >= noAdsFrequency && !noAdsPurchased) {
				noAdsButtonGroup.gameObject.SetActive(true);
				if(saleIcon) {
					saleIcon.SetActive(false);
				}
				
				KeychainPrefs.SetInt("GamesSinceNoAds", 0);
			} 
		}
		
		GameHud.GetInstance.ResetTutorialMessages();
		player.UnloadHeadModes();
		
	}
	
	/// <summary>
	/// Waits 0.2 seconds before loading a streaker.
	/// </summary>
	IEnumerator LoadRandomStreaker() {
		yield return new WaitForSeconds(0.2f);
		player.LoadStreaker(false, true);
	}

	void StoreButtonDelegate(ref POINTER_INFO pointer) {
		if(pointer.evt == POINTER_INFO.INPUT_EVENT.RELEASE) {
			GameHud.GetInstance.ShowStore("Game Over Store Btn", false);
		}
	}
	
	/// <summary>
	/// Reloads the streaker, mount and powerups so an equipment change shows on the player.
	/// </summary>
	public void EquipmentMayHaveChanged(StoreItem newItem) {
		player.LoadStreaker(true, false);
		PowerupManager.instance.InitMountAndPowerups(false);
	}
	/// <summary>
	/// Resumes the game-over flow that ShowCollectable paused. Pending achievements open next, and
	/// their close callback rings up the gems; otherwise the gems are rung up here (when any were
	/// earned) and the displays run.
	/// </summary>
	public void OnCollectionWonClosed() {
		if(achievementsCompleted != null && achievementsCompleted.Count > 0) {
			AchievementsManager.instance.SetAchievementActive(true, achievementsCompleted);
			AchievementsManager.instance.backClickDelegate = OnCloseAchievements;
		} else if(ringer && (int)earnedRings != 0 ) {
			ringer.RingUpConsumable((int)earnedRings + pogoGemBonus, InventoryManager.ComsumableType.Coins);
			DoThisRightAsGameOverDisplays();
		} else {
			DoThisRightAsGameOverDisplays();
		}
		if(nowUnlockedHeaderText.gameObject == gameObject.active) {
			ThrobbingIcon throb = nowUnlockedHeaderText.GetComponent<ThrobbingIcon>();
			throb.StopThrob();
			throb.Throb(8.0f, 3.0f, 1.1f);
		}
	}
	/// <summary>
	/// Returns true only when it opened the collection-won panel. With spinner equipment it returns
	/// false without clearing the death type; otherwise the death type is reset so the same death
	/// is not matched again.
	/// </summary>
	private bool ShowCollectable() {
		if(GameHud.GetInstance.UsingSpinnerEquipment()) {
			return false;
		}
		Collectable coll = CollectionManager.instance.FindCollectable(player.currStreaker, player.currentDeathType);
		player.currentDeathType = DeathType.None;
		
		if(coll != null && !CollectionManager.instance.IsCollectionUnlocked(coll)) {
			// Completing a collection may also complete the all-photos achievement.
			// LoadGameOverTextValues then adds it to the pending list.
			if(CollectionManager.instance.MarkCollectionCompleted(coll)) {
				if(AchievementsManager.instance.ReportAchievementComplete("streaker.allPhotos")) {
					newAchievement = AchievementsManager.instance.AchievementForCode("streaker.allPhotos");
				}
			}
			
			collectionWonPanel.loadingImage.renderer.material.mainTexture = coll.collectionTexture;
			YerdyHandler.Instance.LogFeature ("Collectable Snapshot");
			GameHud.GetInstance.ShowCollectionWon();
			if(captionText && coll.caption != null) {
				captionText.Text = coll.caption;
			}
			return true;
		}
		return false;
	}
	/// <summary>
	/// With no LAST_WAS_HS_KEY saved yet (no game over so far), it shows zeros and leaves
	/// highscoreText unchanged. Otherwise it restores the saved label texts and the stamp's state.
	/// </summary>
	public void LoadGameOverTextValuesFromPrefs() {
		if(!KeychainPrefs.HasKey(LAST_WAS_HS_KEY)) {
			distanceText.Text = "0";
			ringText.Text = ">  "+gemTextColor+"0";
			bonusRingText.Text = "";
			scoreText.Text = "0";
			multiplierText.Text = "0";
			bucksText.Text = "["+buckTextColor+"0";
			Debug.LogError("New High Score Icon disabled");
			newHighScoreSprite.SetActive(false);
		} else {
			distanceText.Text = KeychainPrefs.GetString(LAST_DISTANCE_KEY);
			ringText.Text = KeychainPrefs.GetString(LAST_GEMS_KEY);
			bonusRingText.Text = KeychainPrefs.GetString(LAST_BONUS_GEMS_KEY);
			scoreText.Text = KeychainPrefs.GetString(LAST_SCORE_KEY);
			Debug.Log("Setting High Score value to " + KeychainPrefs.GetFloat(HIGH_SCORE_KEY));
			highscoreText.Text = KeychainPrefs.GetFloat(HIGH_SCORE_KEY).ToString();
			multiplierText.Text = KeychainPrefs.GetString(LAST_MULTI_KEY); 
			bucksText.Text = KeychainPrefs.GetString(LAST_BUCKS_KEY);
			if(KeychainPrefs.GetInt(LAST_WAS_HS_KEY, 0) == 1) {
				newHighScoreSprite.SetActive(true);
			} else {
				newHighScoreSprite.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Makes the start button clickable and throbbing, and ends the about-to-show state.
	/// </summary>
	void ThrobStartButton() {
		if(throbbableStartButton) {
			throbbableStartButton.GetComponent<UIButton>().controlIsEnabled = true;
			throbbableStartButton.Throb(10.0f, 2.5f, 1.2f);
		}
		aboutToShowOnGameOver = false;	
	}

	/// <summary>
	/// Outside a game over, this only refreshes the upsell and restores the saved labels, unless a
	/// game over is about to be shown. On a game over, it computes the run's values, saves them
	/// through TextUpdate, and starts the collectable, achievement or ring-up sequence.
	/// </summary>
	public void LoadGameOverTextValues(bool calledOnGameOver, List<int> achievementsCompleted) {
		UpdateGameOverStuff();
		

		if(!calledOnGameOver) {
			if(!aboutToShowOnGameOver) {
				LoadGameOverTextValuesFromPrefs();
			}
			return;
		}else{
			if((int)player.Distance > player.bestDist) {
				KeychainPrefs.SetInt("bestDistance", (int)player.Distance);
			}
			this.achievementsCompleted = achievementsCompleted;	
			
			
			// Distance comes from the "runDistance" pref, not from player.Distance, which is used
			// only for the best-distance check above.
			distance = KeychainPrefs.GetInt("runDistance");
		
			earnedRings = ringCollect.currRings;
			pogoGemBonus = 0;
			
			if(player.usedTricycle) {
				pogoGemBonus = (int)(earnedRings * InventoryManager.instance.GetUpgradeValue(InventoryManager.UpgradeableType.TricycleUpgrade)/100);
				
				// If the upgrade value gives 0, it falls back to the defaultBoost of the last
				// matching tricycle upgrade product. For example, 40 rings with value 2 gives 0,
				// then a defaultBoost of 10 gives 4.
				if(pogoGemBonus == 0) {

					float collectValue = 0;

					foreach(StoreItem si in StoreManager.instance.GetProductList().Values) {
						if(si.productKey.Contains("TricycleUpgrade") &&  si is UpgradeItem) {
							UpgradeItem upg = (UpgradeItem)si;
							collectValue = upg.defaultBoost;
						}
					}
					pogoGemBonus = (int) (earnedRings * collectValue/100);
				}
			}
			
			roundScore = KeychainPrefs.GetFloat("currentScore");
			bestScore = KeychainPrefs.GetFloat(GameOverScript.HIGH_SCORE_KEY);
			
			// Cleared so that this run's TextUpdate does its full work, including the lifetime
			// distance and high-score checks.
			textUpdated = false;
			TextUpdate();
		
			GameHud.GetInstance.SaveGameQuitData(true);
			// Order matters: the collectable panel comes first, then achievements, then the gem
			// ring-up and displays. The first two defer the rest to their close callbacks.
			if(!ShowCollectable()) {
				if(achievementsCompleted != null && achievementsCompleted.Count > 0) {
					AchievementsManager.instance.SetAchievementActive(true, achievementsCompleted);
					AchievementsManager.instance.backClickDelegate = OnCloseAchievements;
				} else {
					// With zero earned rings, nothing is rung up, so the tricycle bonus is not
					// rung up either.
					if(ringer && (int)earnedRings != 0) {
						
						ringer.RingUpConsumable((int)earnedRings + pogoGemBonus, InventoryManager.ComsumableType.Coins);
					}
					
					
					DoThisRightAsGameOverDisplays();
				}
			}  else {
				Debug.LogError("GameOverScript.LoadGameOverTextValues - Showing Collectable! ");
			}
		}
		// Only reached on a game over. It adds the all-photos achievement to the list that
		// OnCollectionWonClosed reads, creating the list when none was passed.
		if(newAchievement != null) {
			Debug.LogError("GameOverScript.LoadGameOverTextValues - achievements completed! ");
			if(this.achievementsCompleted == null) {
				this.achievementsCompleted = new List<int>();
			}
			
			this.achievementsCompleted.Add(newAchievement.displayOrder);
		}
	}
	/// <summary>
	/// Set as the achievements panel's back callback. It finishes the flow the achievements paused,
	/// exactly as the no-achievement path does.
	/// </summary>
	void OnCloseAchievements() {
		if(ringer && (int)earnedRings != 0) {
			
			ringer.RingUpConsumable((int)earnedRings + pogoGemBonus, InventoryManager.ComsumableType.Coins);
		}
				
				
				DoThisRightAsGameOverDisplays();
	}

	/// <summary>
	/// Final step of each shown game over. Labels are reloaded from the saved strings, the score is
	/// reported, and the leaderboard decision is made. Then it tries, in order, a truck ad, a
	/// game-over ad, the spinner dialog and the store dialog; the last two only when the
	/// leaderboard is not opening.
	/// </summary>
	void DoThisRightAsGameOverDisplays() {
		
		gameOverSeen ++;
		gameOversSinceLastTruck++;
		// Does nothing when textUpdated is already set, which is the case after a game-over load.
		TextUpdate();
		scoreText.Text = KeychainPrefs.GetString(LAST_SCORE_KEY);
		highscoreText.Text = KeychainPrefs.GetFloat(HIGH_SCORE_KEY).ToString();
		
		// The result decides both the forced leaderboard below and what Home opens later.
		showWithNewHighscore = SocialManager.instance.scoreManager.ReportScore((long) roundScore);
		
		bool forceFBLead = FetchSettings.GetInstance.GetSetting(false, "forceFBLeaderboard");
		bool forceFBOncePerSess = FetchSettings.GetInstance.GetSetting(true, "forceFBOncePerSession");
		 
		bool fbShowed = false;
		
		if(showWithNewHighscore || forceFBLead || (forceFBLeaderboardFirstSession && forceFBOncePerSess )) {
			//force FB leaderboard opened the first time game over is shown
			forceFBLeaderboardFirstSession = false;
			fbShowed = true;
		}
		
		//SHOW TRUCK AD
		Debug.Log("CHeck to see if we should show ad before game over");
		
		TruckAdControl.instance.UpdateTruckCountOnCampaign();
		
		// Because of short-circuiting, RunTruckAd is only called once both counters qualify. If it
		// returns false, the other branches are tried.
		if(gameOverSeen >= 3 && gameOversSinceLastTruck >= FetchSettings.GetInstance.GetSetting(8, "runsBetweenTruckAds") && 
			GameHud.GetInstance.RunTruckAd() ) {
			//reset counter
			gameOversSinceLastTruck = 0;
			Debug.Log("Showed truck ad!");
		} else if(GameHud.GetInstance.ShouldShowGameOverAdBeforeGameOver() ) {
			//SHOW GAME OVER AD
			Debug.Log(" SHOW AD");
			GameHud.GetInstance.RunAnAd();
		} else if(!fbShowed && GameHud.GetInstance.CheckAndShowSpinAwardedDialog()) {
			//showed game over seen spinner dialog
			Debug.Log("showed spinner dialog");
			
		} else if(!fbShowed) {
			
			//otherwise nothing has been shown, show store stuff if applicable
			GameHud.GetInstance.CheckAndShowStoreStuffDialog();
			UtilScript.Log("showed store dialog");
		}
		
	}

	/// <summary>
	/// Replays the stamp animation when the last saved game over was a high score.
	/// </summary>
	void StampNewHSIfNecessary() {
		if(KeychainPrefs.GetInt(LAST_WAS_HS_KEY, 0) == 1) {
			StartCoroutine(PlayStamp());
		}
	}
	
	/// <summary>
	/// After 0.4 seconds, shows the stamp at scale 2 and bounces it to scale 1 over 0.5 seconds;
	/// the thud plays when the animation ends.
	/// </summary>
	IEnumerator PlayStamp() {
		yield return new WaitForSeconds(0.4f);
		newHighScoreSprite.transform.localScale = new Vector3(2.0f, 2.0f, 2.0f);
		newHighScoreSprite.SetActive(true);
		AnimateScale.Do(newHighScoreSprite, EZAnimation.ANIM_MODE.To, Vector3.one, EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.BounceOut), 0.5f, 0.0f, null, PlayThudSound);
	}
	
	void PlayThudSound(EZAnimation anim) {
		if(soundManager != null && stampSound != null) {
			soundManager.PlaySoundNoSource(stampSound, soundManager.GetGuiSoundVol(), SoundManager.SoundType.GUISounds);
		}
	}

	/// <summary>
	/// Fills every result label and saves them. It runs fully once per game over; later calls
	/// return at once.
	/// </summary>
	void TextUpdate() {
		if(textUpdated) {
			return;
		}
		textUpdated = true;
		if(distance < 0) {
			distance = 0;
		}
		distanceText.Text = distance + "<";
		ringText.Text = ">  "+gemTextColor+earnedRings.ToString();
		bonusRingText.Text = "";
		if(pogoGemBonus > 0) {
			ringText.Text = ">  "+gemTextColor+earnedRings.ToString()+" + "+pogoGemBonus.ToString();
			bonusRingText.Text = " + "+gemTextColor+pogoGemBonus.ToString();
			KeychainPrefs.SetString(LAST_BONUS_GEMS_KEY, bonusRingText.Text);
		} else {
			KeychainPrefs.SetString(LAST_BONUS_GEMS_KEY, string.Empty);
		}

		
		scoreText.Text = roundScore.ToString();
		multiplierText.Text = KeychainPrefs.GetInt("multiplier") + "*";

		// Lifetime distance is added once per game over: only the first TextUpdate after
		// LoadGameOverTextValues clears textUpdated gets this far.
		int totalDistance = KeychainPrefs.GetInt("Streaker_TotalDistance", 0);
		totalDistance += (int)distance;
		YerdyHandler.Instance.LogProgression ("Lifetime Distance", totalDistance, YerdyHandler.ProgressionRangeType.Exponential2);
		KeychainPrefs.SetInt("Streaker_TotalDistance", totalDistance);

		// Only a strictly higher score counts; a tie clears the saved high-score flag and hides
		// the stamp.
		if(roundScore > bestScore) {
			StartCoroutine(PlayStamp());
			KeychainPrefs.SetFloat(HIGH_SCORE_KEY, roundScore);
			KeychainPrefs.SetInt(LAST_WAS_HS_KEY, 1);
			
			// Logs the distance as a range bucket rather than the exact value.
			StatsTracking.logEvent("New High Score", "Distance", StatsTracking.ToRange((int)distance, StatsTracking.rangesInFiveHun));
			StatsTracking.CommitLogTransaction();
		} else {
			newHighScoreSprite.SetActive(false);
			KeychainPrefs.SetInt(LAST_WAS_HS_KEY, 0);
		}
		
		highscoreText.Text = KeychainPrefs.GetFloat(HIGH_SCORE_KEY).ToString();
		
		bucksText.Text = "["+buckTextColor+player.bucksCollected.ToString();
		// Bucks are zeroed after display.
		player.bucksCollected = 0;	

		// These strings are exactly what LoadGameOverTextValuesFromPrefs and
		// DoThisRightAsGameOverDisplays read back.
		KeychainPrefs.SetString(LAST_DISTANCE_KEY, distanceText.Text);
		KeychainPrefs.SetString(LAST_GEMS_KEY, ringText.Text);
		KeychainPrefs.SetString(LAST_BUCKS_KEY, bucksText.Text);
		KeychainPrefs.SetString(LAST_MULTI_KEY, multiplierText.Text);
		KeychainPrefs.SetString(LAST_SCORE_KEY, scoreText.Text);
	}
	/// <summary>
	/// On release, posts a tweet; a successful post hides the button until OnEnable applies the
	/// setting again.
	/// </summary>
	void TweetDelegate(ref POINTER_INFO pointer) {
		if(pointer.evt == POINTER_INFO.INPUT_EVENT.RELEASE) {
			GameHud.GetInstance.PlayButtonSound();
			Debug.Log ("DoTweet");
			SocialManager.instance.DoTweet(TweetPosted);
		}
	}
	void TweetPosted() {
		twitterButton.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// On release, prompts for a Facebook connection; the completion callback does nothing.
	/// </summary>
	void FacebookButtonDelegate(ref POINTER_INFO pointer) {
		if(pointer.evt == POINTER_INFO.INPUT_EVENT.RELEASE) {
			GameHud.GetInstance.PlayButtonSound();
			SocialManager.instance.PromptFbConnect(FbPosted);		
		}
	}

	void FbPosted() {
	}
	
	/// <summary>
	/// On release, opens the in-app currency store with the "Game Over" source.
	/// </summary>
	protected void BuyBucksButtonDelegate(ref POINTER_INFO pointer) {
		if(pointer.evt == POINTER_INFO.INPUT_EVENT.RELEASE) {
			GameHud.GetInstance.ShowInAppStore("Game Over", false);
			GameHud.GetInstance.PlayButtonSound();
		}
	}
	
	/// <summary>
	/// While the promo is shown, the button buys the promo streaker and starts play; otherwise it
	/// opens the store.
	/// </summary>
	protected void BuySomethingButtonDelegate(ref POINTER_INFO pointer) {
		if(pointer.evt == POINTER_INFO.INPUT_EVENT.RELEASE) {
			print ("RIGHT BEFORE " + showingFemalePromo);
			if(showingFemalePromo) {
				GameHud.GetInstance.PlayButtonSound();
				GameHud.GetInstance.BuyFemaleAndPlay();
			}else {
				OpenStore();
			}
		}
	}

	/// <summary>
	/// On a successful purchase, records the no-ads item as bought with real cash and hides the
	/// button; a failed purchase leaves everything as it was.
	/// </summary>
	protected void NoAdsButtonDelegate(ref POINTER_INFO pointer) {
		if(pointer.evt == POINTER_INFO.INPUT_EVENT.RELEASE) {
			StoreItem noAds = StoreManager.instance.GetInAppProduct("com.brinerex.streaker.noads");
			
			InAppPurchaseManager.instance.StartPurchase(noAds, delegate() {
				StoreManager.instance.purchaseItem(noAds, InventoryManager.PurchaseType.RealCash);
				noAdsButtonGroup.gameObject.SetActive(false);
			}, delegate() {
			}, "Game Over No Ads");
			
			GameHud.GetInstance.PlayButtonSound();
		}
	}

	#region SHARE
	/// <summary>
	/// Opened by the share button; OnEnable closes it each time the panel is shown.
	/// </summary>
	public void OpenShareSelect() {
		shareSelectDialog.SetActive(true);
	}

	public void CloseShareSelect() {
		shareSelectDialog.SetActive(false);
	}

	public GameObject shareSelectDialog;
	#endregion
}
