/*
 * Drives the game's menus, in-run HUD, score, ring meter and ad timing as a single scene-wide
 * instance. Awake claims the static instance, builds the HUD from a prefab and wires every button
 * delegate; Start gathers the other managers, shows the main menu and schedules the launch-ad
 * check. A run starts through DoPlayButtonStuff, then the optional mount chooser, then
 * BeginPlaying and the StartButton coroutine. During the run, UpdateScoreText recomputes the score
 * every 0.1 s, and AddRing fills a 100-ring meter whose completion awards a growing bonus.
 * GameOver shows the results, while the ShouldShow* checks and GameOverInterstitialObserver decide
 * when an ad runs and where control goes afterward.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameHud : MonoBehaviour
{
	/// <summary>
	/// Hidden when StartButton begins a run and shown again by GoToMainMenu.
	/// </summary>
	public Renderer blackBackground;
	/// <summary>
	/// Selects which subtitle face ShowMessage turns on. Any value other than male, female or gnome
	/// falls through to the zombie face.
	/// </summary>
	public enum ChaseFaceType
	{
		male,
		female,
		gnome,
		zombie
	}

	/// <summary>
	/// Keys for ShowPanel and HidePanel. LoadingPanel and ChooseMountPanel have no case in either
	/// switch, so passing them does nothing.
	/// </summary>
	public enum Panels
	{
		GUIPanel, LoadingPanel, MenuPanel, OptionsPanel, StatsPanel, GameOverPanel, PausePanel, ChooseMountPanel, ResurrectPanel

	}

	/// <summary>
	/// Set by HideGuiButtonDelegate when it hides the game-over, pause or resurrect panel, so the
	/// next press can bring that same panel back. Until then it holds the enum default, GUIPanel.
	/// </summary>
	private Panels lastOpen;
	public GenericDialog dialog;
	public OfferwallDialog offerwallDialog;

	[HideInInspector]
	public InGameHUD inGameHud;
	public SpriteText tutorialText;

	private PlayerController player;
	private TileGenerator tileGenerator;

	public OpeningAnimation openingAnimation;

	//SoundManager stuff
	private SoundManager soundManager;
	private RingCollect ringCollect;
	private PauseHandler pauseHandler;

	private StoreManager storeManager;

	/// <summary>
	/// Points awarded per full ring meter, before the multiplier. ScoreBar steps it 600, 750, 1050,
	/// 1400, 2100 and then holds it at 2100. Init, EmptyMeter and FinishStarting reset it to 600.
	/// </summary>
	private int bonusValue = 600;

	/// <summary>
	/// Best round ring count, loaded from "roundRings". AddRing and EmptyMeter compare the live
	/// count with it to set mostRingsBool, and UpdateRings later writes the winner back.
	/// </summary>
	private int mostRings;
	private bool mostRingsBool;
	/// <summary>
	/// Ring count modulo 100 at the moment EmptyMeter ran, subtracted in AddRing so the meter
	/// restarts from empty. Example: 237 rings gives an offset of 37; at 300 rings the fill is (300
	/// - 37) % 100 / 100 = 0.63.
	/// </summary>
	private float ringMeterOffset;

	/// <summary>
	/// 10 plus the number of completed achievements, set by Init and EmptyMeter. It scales both the
	/// running score and every Bonus award.
	/// </summary>
	public int multiplier;

	private int gameCount;
	public GameObject startArea;

	/// <summary>
	/// Last score shown on the HUD. UpdateScoreText rewrites the text only when the freshly
	/// computed score differs from this value.
	/// </summary>
	public float currScore;
	private float meterFill;
	/// <summary>
	/// Sum of all Bonus awards in the current run, already multiplied. It is added to the score
	/// before modeMultiplier is applied.
	/// </summary>
	private float bonus;
	public SpriteText bonusText;

	public MeshRenderer countdownText;

	[HideInInspector]
	public bool inMainMenu = true;
	private bool guiHidden;

	public AudioClip musicIntro;
	public AudioClip musicLoop;
	public AudioClip menuBringIn;
	public AudioClip menuLoop;
	public AudioClip buttonSound;
	public AudioClip distanceSound;
	public Camera guiCamera;
	/// <summary>
	/// Per-game-mode factor applied last in the score formula. FinishStarting sets it from the
	/// equipped mode.
	/// </summary>
	public float modeMultiplier = 1f;
	public bool spinnerEnabled = true;
	public AudioClip bonusSound;

	private UIBistateInteractivePanel guiPanel;

	public UIButton hideGuiButton;
	public SpriteText hideGuiText;

	public UIBistateInteractivePanel optionsPanel;
	public OptionsPanelScript optionsPanelScript;
	public UIButton optionsMainMenuButton;
	public UIBistateInteractivePanel mainMenuPanel;
	public UIButton mainMenuPlayButton;
	public UIButton mainMenuStatsButton;
	public UIButton mainMenuOptionsButton;
	public UIButton mainMenuStoreButton;
	public UIButton mainMenuSpinnerButton;
	public StorePopupManager storePopup;
	public StorePopupManager inAppStorePopup;
	public FBLeaderboard fbLeaderboardPanel;

	public SpinnerManager spinnerManager;

	public UIButton collectionButton;
	public UIButton achievementsButton;
	public UIButton resetButton;
	public SpriteText achievementsBackText;

	//Badges
	public BadgeScript trophyBadge;
	public BadgeScript storeBadge;
	public BadgeScript achievementBadge;
	public BadgeScript spinnerBadge;

	public GameOverScript gameOverScript;
	public GameObject collectionWonPanel;

	//Pause stuff
	public UIBistateInteractivePanel gameOverPanel;
	public UIBistateInteractivePanel resurrectPanel;
	public UIBistateInteractivePanel fadeToScenePanel;
	public UIBistateInteractivePanel chooseMountPanel;
	public UIBistateInteractivePanel pausePanel;
	public UIButton pauseMainMenuButton;
	public UIButton pauseResumeButton;
	public UIButton pauseRetryButton;

	//Pause achievement progress stuff
	public SpriteText nextAchievementTitle;
	public SpriteText nextAchievementDesc;

	//For stats
	private float distance;
	private float earnedRings;

	//For stats panel
	public UIBistateInteractivePanel statsPanel;

	public UIButton statsMainMenuButton;

	/// <summary>
	/// Remaining 0.1 s ticks before PopupText dismisses the distance panel: 50 ticks is 5 s, and a
	/// repeat popup raises it to at least 30 ticks.
	/// </summary>
	private float untilDistanceDismiss = 0f;

	//Gameover ad management
	public GameOverAdRunner adRunner;
	/// <summary>
	/// Tells GameOverInterstitialObserver which overlay to show and what to do once the ad ends.
	/// RunAnAd sets it to true for a game-over ad, and HandleLaunch sets it to false for a launch
	/// ad.
	/// </summary>
	private bool adsDismissToMenu;

	public GameObject adLoadingOverlay;
	public SlideUpPanelScript adPanel;
	public Renderer adImage;

	/// <summary>
	/// Compared against the real time by HasPlayedRecently to decide whether a run lasted long
	/// enough for a game-over ad.
	/// </summary>
	[HideInInspector]
	public float runStartTime;

	bool lastRunShown = false;
	int lastRunDist = 0;
	bool bestRunShown = false;
	int bestRunDist = 0;

	/// <summary>
	/// Guards EmptyMeter against running twice at once. While it is set, AddRing queues fill into
	/// ringsToAdd instead of drawing the meter.
	/// </summary>
	bool ringMeterEmptying = false;
	/// <summary>
	/// Queued meter fill in hundredths of the bar. Each ring collected during EmptyMeter adds 0.01,
	/// which EmptyMeter later plays back as one gem-text increment.
	/// </summary>
	float ringsToAdd = 0f;

	public GameObject loadIcon;
	[HideInInspector]
	public bool loadScreenIsUp = false;

	int gamesPlayed;
	/// <summary>
	/// SaveGameQuitData increments gamesPlayed and stores it under this key after each quit or
	/// finished run.
	/// </summary>
	const string GamesPlayedKey = "GamesPlayed";

	/// <summary>
	/// Real time of the last resume from application pause. OnFreeSpinEarned throbs the spinner
	/// button only within 5 s of it.
	/// </summary>
	float lastUnpauseTime = 0f;

	[HideInInspector]
	public bool quitFromPause = false;

	public SpriteText subtitleText;
	public Renderer subtitleBackground;
	public Renderer subtitleWhiteBox;
	public Renderer subtitleChaserFace;
	public Renderer subtitleGirlfriendFace;
	public Renderer subtitleGnomeFace;
	public Renderer subtitleZombieFace;

	public RenderTexture gameViewTexture;
	public Camera menuGameViewCamera;
	public GameObject menuBackground;

	/// <summary>
	/// The first GameHud to run Awake stores itself here; any later one destroys its own
	/// GameObject.
	/// </summary>
	private static GameHud myInstance;

	/// <summary>
	/// HandleLaunch increments the launch count under this key in PlayerPrefs, and
	/// EnoughLaunchesForAds reads the same key through KeychainPrefs.
	/// </summary>
	const string LaunchCountKey = "LaunchCountForAds";

	void Awake()
	{
		// disable dialog if it's active
		dialog.gameObject.SetActive (true);
		// These two lines run on every instance, including a duplicate that is about to destroy
		// itself.
		gameObject.GetComponent<Camera> ().orthographicSize = 1.1f;

		// A second GameHud stops here, before it can load another HUD prefab or register duplicate
		// button delegates.
		if( myInstance != null )
		{
			Destroy(gameObject);
			return;
		}

		StarterBundleTimeTracker.Initialize();

		myInstance = this;
		// Resources.Load requires the prefab at Resources/Prefabs/HudFull. Every later use of
		// inGameHud depends on this instantiation succeeding.
		Object toLoad = Resources.Load("Prefabs/HudFull", typeof(InGameHUD));

		inGameHud = Instantiate(toLoad) as InGameHUD;

		guiPanel = inGameHud.GetComponent<UIBistateInteractivePanel>();
		// The distance popup starts hidden; PopupText brings it in when there is something to
		// show.
		inGameHud.distancePanel.Dismiss();

		// Each delegate runs on every pointer event, so every handler below filters for TAP, or
		// for PRESS in the hide-GUI and reset handlers.
		mainMenuPlayButton.AddInputDelegate(PlayButtonDelegate);
		mainMenuStatsButton.AddInputDelegate(StatsButtonDelegate);
		mainMenuStoreButton.AddInputDelegate(StoreButtonDelegate);
		mainMenuSpinnerButton.AddInputDelegate(SpinnerButtonDelegate);
		mainMenuOptionsButton.AddInputDelegate(OptionsButtonDelegate);
		// These three buttons are optional; Unity's implicit bool check skips wiring for any that
		// are unassigned.
		if (collectionButton) collectionButton.AddInputDelegate(CollectionButtonDelegate);
		if (achievementsButton) achievementsButton.AddInputDelegate(AchievementsButtonDelegate);
		if (resetButton) resetButton.AddInputDelegate(ResetButtonDelegate);

		pauseMainMenuButton.AddInputDelegate(PauseMainMenuButtonDelegate);
		pauseResumeButton.AddInputDelegate(ResumeButtonDelegate);
		pauseRetryButton.AddInputDelegate(RetryButtonDelegate);

		hideGuiButton.AddInputDelegate(HideGuiButtonDelegate);
		inGameHud.pauseButton.AddInputDelegate(PauseButtonDelegate);
		statsMainMenuButton.AddInputDelegate(ReturnToMainMenuButtonDelegate);

		mainMenuPanel.gameObject.SetActive(true);

		Input.multiTouchEnabled = false;

		// Restores the running count so SaveGameQuitData keeps counting from the stored value.
		gamesPlayed = KeychainPrefs.GetInt(GamesPlayedKey, 0);

		quitFromPause = true;
	}

	void Start()
	{
		// disable dialog if it's active

		dialog.gameObject.SetActive (false);

		// Start runs after every Awake in the scene, so the other managers' singletons are
		// available by this point.
		tileGenerator = TileGenerator.GetInstance;
		player = PlayerController.GetInstance;

		if(VersionNo.GetInstance != null)
		{
			VersionNo.GetInstance.SetText();
		}

		// Dismissal waits two frames so it happens after the panels have finished their own
		// first-frame setup.
		StartCoroutine(HidePanelsDelayed());

		fadeToScenePanel.Dismiss();
		chooseMountPanel.Dismiss();

		// gameCount is incremented by BeginPlaying and saved back by StartButton.
		gameCount = KeychainPrefs.GetInt("gameCount");

		// The hide-GUI toggle is visible only while an overlay panel (game over, pause, resurrect)
		// is up; it starts hidden.
		hideGuiButton.controlIsEnabled = false;
		hideGuiButton.renderer.enabled = false;
		hideGuiText.renderer.enabled = false;

		soundManager = SoundManager.GetInstance;
		ringCollect = player.GetComponent<RingCollect>();
		pauseHandler = PauseHandler.GetInstance;
		storeManager = StoreManager.instance;
		spinnerManager = SpinnerManager.GetInstance;
		// The spinner calls OnFreeSpinEarned whenever a free spin is granted, which refreshes the
		// badge and may throb the button.
		spinnerManager.SetSpinEarnedDelegate(OnFreeSpinEarned);

		ShowPanel(Panels.MenuPanel);

		// When a start area is assigned, a run starts immediately. The coroutine is started by
		// name so it can also be stopped by name.
		if (startArea != null)
		{
			StartCoroutine("StartButton");
		}

		if( storePopup )
			storePopup.playButtonSoundDel = PlayButtonSound;

		if( inAppStorePopup )
			inAppStorePopup.playButtonSoundDel = PlayButtonSound;

		// Init resets the score state and starts the repeating UpdateScoreText timer before any
		// run begins.
		Init();
		// The launch-ad check runs a quarter second later, after the menu has come up.
		Invoke("HandleLaunch", 0.25f);

		// The play button stays disabled for the first second after the scene opens.
		StartCoroutine(WaitToEnableButton(mainMenuPlayButton, 1f));

		// First install: the tutorial flag is set to 1, so StartButton takes the tutorial branch
		// on the first run.
		if (!KeychainPrefs.HasKey(OptionsPanelScript.TUTORIAL_KEY))
		{
			KeychainPrefs.SetInt(OptionsPanelScript.TUTORIAL_KEY, 1);
		}

		// A StartupCount of zero means no non-tutorial run has ever begun. A remote setting,
		// defaulting to 0, decides whether the player first tries to buy and equip a particular
		// character or goes straight to BeginPlaying.
		if (KeychainPrefs.GetInt("StartupCount", 0)==0){

			if (FetchSettings.GetInstance.GetSetting(0, new string[]{"newUserDefaultFemale"})==1){
				BuyFemaleAndPlay();
			}else{
				BeginPlaying();
			}

			StartCoroutine(UnloadDelay());
		}
	}

	/// <summary>
	/// Unloads any mount 0.1 s after the automatic first-launch start.
	/// </summary>
	IEnumerator UnloadDelay(){
		yield return new WaitForSeconds(.1f);
		PowerupManager.instance.UnloadMount();
	}

	IEnumerator HidePanelsDelayed()
	{
		yield return null;
		yield return null;
		HidePanel(Panels.GameOverPanel);
		HidePanel(Panels.PausePanel);
		HidePanel(Panels.GUIPanel);
		HidePanel(Panels.OptionsPanel);
		HidePanel(Panels.StatsPanel);
		HidePanel(Panels.ResurrectPanel);
	}

	/// <summary>
	/// Scans the product list for one specific character key. If the matching item is affordable at
	/// its sale or regular price, it is bought with in-game currency, equipped, and the run begins.
	/// Otherwise the in-app store opens on the Bucks tab when that item costs Bucks, and on the
	/// Gems tab in every other case, including when the key is not found and the currency stays
	/// Coins.
	/// </summary>
	public void BuyFemaleAndPlay(){

		InventoryManager.ComsumableType chosenCurrencyType=InventoryManager.ComsumableType.Coins;

		foreach (StoreItem item in StoreManager.instance.GetProductList().Values) {
			if(item.productKey == "OktoberStreaker"){
				chosenCurrencyType = item.currencyUsed;
				int itemCost = item.regularPrice;
				if(item.isOnSale){
					itemCost = item.salePrice;
				}

				int currencyCount = InventoryManager.instance.GetItemCount(chosenCurrencyType);
				if(currencyCount >= itemCost){
					StoreManager.instance.purchaseAndEquipItem(item, InventoryManager.PurchaseType.InGameCurrency);
					BeginPlaying();
					return;
				}
			}
			
		}

		if(chosenCurrencyType == InventoryManager.ComsumableType.Bucks){
			inAppStorePopup.ActivateWithSubCategory("Game Over", new string[]{"Bucks","No Ads","Special Offers","Starter Bundles"}, 1.5f, true);
		}else{
			inAppStorePopup.ActivateWithSubCategory("Game Over", new string[]{"Gems","No Ads","Special Offers","Starter Bundles"}, 1.5f, true);
		}


	}


	public void Init()
	{
		// The multiplier is written to prefs and read straight back. Example: 3 completed
		// achievements give a multiplier of 13.
		KeychainPrefs.SetInt("multiplier", AchievementsManager.instance.GetCompletedAchievementCount() + 10);
		multiplier = KeychainPrefs.GetInt("multiplier");

		mostRings = KeychainPrefs.GetInt("roundRings");

		currScore = 0f;
		bonus = 0f;
		ringMeterOffset = 0f;

		// The score bar is optional in the HUD prefab, so it is reset only if present.
		if ( inGameHud.scoreProgBar != null )
		{
			inGameHud.scoreProgBar.Value = 0;
			inGameHud.scoreProgBar.SetState(0);
		}

		inGameHud.scoreText.Text = "0";
		inGameHud.gemText.Text = "0";

		ringMeterEmptying = false;

		inGameHud.distancePanel.Dismiss();

		bonusValue = 600;
		UpdateMultiplierIcon();

		// Cancelling first keeps repeated Init calls from stacking several 0.1 s score timers.
		CancelInvoke("UpdateScoreText");
		InvokeRepeating("UpdateScoreText", 0f, 0.1f);
	}

	string leaveGameTarget;

	public bool friendNameOnTombstone;

	/// <summary>
	/// The target is "retry" or "mainMenu" and is saved for QuitGame to act on after the player
	/// answers Yes. The spinner-rewards warning is kept only on the retry branch; the quit branch
	/// always replaces the message.
	/// </summary>
	public void ConfirmLeaveGame(string target)
	{
		leaveGameTarget = target;
		if( dialog )
		{
			string message = "Your progress will be lost! Are you sure you want to start a new game?";
			if( UsingSpinnerEquipment() ) {
				message = "You will lose any active spinner rewards if you quit game. Are you sure?";
			}
			if( target.Contains("retry") ) {
				dialog.ShowYesNo("Restart Game?", message, "Yes", "No", QuitGame, CancelQuit);
			} else {
				
				message = "Your progress will be lost! Are you sure you want to quit?";
				dialog.ShowYesNo("Quit Current Game?", message, "Yes", "No", QuitGame, CancelQuit);
			}
		}
		else
		{
			Debug.LogError("DON'T HAVE DIALOG REFERENCE!");
		}

	}


	/// <summary>
	/// Order matters: tutorial triggers are reset, this run's rings are banked, and spinner-only
	/// equipment is removed before retrying or reloading a character for the menu. Any other target
	/// saves and purges without navigating.
	/// </summary>
	void QuitGame()
	{
		quitFromPause = true;
		ResetTutorialMessages();
		SaveGameQuitData(false);
		PurgeSpinnerEquipment();

		if( "retry" == leaveGameTarget ) {
			DoRetry();
		} else if( "mainMenu" == leaveGameTarget ) {
			StartCoroutine(LoadRandomStreakerBeforeMenu());
		}


	}

	/// <summary>
	/// Android back-button handler on the main menu. It asks before closing the application.
	/// </summary>
	public void ConfirmQuitStreaker(){
		string message = "Are you sure you want to leave the game?";
		dialog.ShowYesNo("Quit Streaker?", message, "Yes", "No", QuitStreaker, null);
	}

	static void QuitStreaker(){
		Application.Quit();
	}

	/// <summary>
	/// Banks the current run's rings. With the tricycle used, extra rings are rings times the
	/// upgrade percent over 100; example: 250 rings at 20 gives 50 more. If that comes out as 0,
	/// the defaultBoost of the last TricycleUpgrade item in the product list is used instead. The
	/// rings and extras are added to the lifetime total and, truncated to int, to the coin balance.
	/// </summary>
	public void SaveGameQuitData(bool fromGameOver)
	{
		int rawDistance = KeychainPrefs.GetInt("runDistance");
		float rings = RingCollect.GetInstance.currRings;
		int tricycleRings = 0;

		if (player.usedTricycle) {
			tricycleRings = (int)(rings * InventoryManager.instance.GetUpgradeValue(InventoryManager.UpgradeableType.TricycleUpgrade) / 100.0f);

			//just in case the value in the inventory manager hasn't been updated
			if(tricycleRings == 0){
				float upgradeBoost = 0;
				foreach (StoreItem item in StoreManager.instance.GetProductList().Values) {
					if( item.productKey.Contains("TricycleUpgrade") && item is UpgradeItem ) {
						upgradeBoost = ((UpgradeItem)item).defaultBoost;
					}
				}
				tricycleRings = (int)(rings * upgradeBoost / 100.0f);
			}

		}

		KeychainPrefs.SetFloat("totalCollected", KeychainPrefs.GetFloat("totalCollected") + ( rings + tricycleRings));

		player.CheckForNewLevelEvent();
		//Handle tricycle rings and then add
		InventoryManager.instance.AddItemCount(InventoryManager.ComsumableType.Coins, (int)(rings + tricycleRings), InventoryManager.TransactionType.Earned);

		// Each call counts as one game played, whether the run ended by quitting or by game over.
		gamesPlayed++;
		KeychainPrefs.SetInt(GamesPlayedKey, gamesPlayed);
	}

	void CancelQuit() {
	}

	/// <summary>
	/// Refreshes the spin count on the badge. The spinner button throbs only within 5 s of an
	/// unpause, while the main menu is showing and no ad is running.
	/// </summary>
	public void OnFreeSpinEarned() {
		if( spinnerBadge ) {
			SpinnerManager.GetInstance.CalculateConsumables();
			spinnerBadge.Initialize(SpinnerManager.GetInstance.GetSpinCount());
			UpdateBadgeCounts();
		}

		if( ((Time.realtimeSinceStartup - lastUnpauseTime) < 5f) && mainMenuPanel.IsShowing && SpinnerEnabled() && !adRunner.Running ) {
			ThrobSpinner();
		}

	}

	public bool SpinnerEnabled() {
		return true;
	}

	/// <summary>
	/// Only the resume (paused == false) is recorded; pausing leaves the time untouched.
	/// </summary>
	void OnApplicationPause(bool paused) {
		if( paused == false ) {
			lastUnpauseTime = Time.realtimeSinceStartup;
		}
	}

	/// <summary>
	/// Each badge is optional. A badge shows new collection items, new achievements, store items
	/// the player can afford, or the current spin count.
	/// </summary>
	public void UpdateBadgeCounts() {

		if( trophyBadge ) {
			trophyBadge.Initialize(BadgeUtility.GetNewItemCount(BadgeUtility.BadgeableItem.CollectionItem));
		}

		if( achievementBadge ) {
			achievementBadge.Initialize(BadgeUtility.GetNewItemCount(BadgeUtility.BadgeableItem.Achievement));
		}

		if( storeBadge && storeManager ) {
			storeBadge.Initialize(storeManager.HowManyBuyable());
		}
		if (spinnerBadge) {
			SpinnerManager.GetInstance.CalculateConsumables();
			spinnerBadge.Initialize(SpinnerManager.GetInstance.GetSpinCount());
		}
	}

	int scoreUpdateCount;

	/// <summary>
	/// Score = ((int)distance + 5 × rings) × multiplier + bonus, all times modeMultiplier,
	/// truncated. Example: distance 1234.7, 56 rings, multiplier 12, bonus 7200, mode 1 gives (1234
	/// + 280) × 12 + 7200 = 25368. The score box widens by 0.0385 per digit beyond five, from a
	/// 0.2185 base.
	/// </summary>
	void UpdateScoreText()
	{
		if(inMainMenu)
			return;
		scoreUpdateCount++;
		float score = (int) ((((int) player.Distance + 5 * ringCollect.currRings) * multiplier + bonus) * modeMultiplier);
		if(score != currScore)
		{
			inGameHud.scoreText.Text = "" + score;
			currScore = score;
			float sizeIncreaseValue = Mathf.Clamp(Digits(currScore) - 5, 0, 50) * 0.0385f + 0.2185f;
			inGameHud.scoreBox.SetSize(sizeIncreaseValue, inGameHud.scoreBox.height);
		}
	}

	/// <summary>
	/// Counts the decimal digits of a non-negative value up to 99,999,999,999. Zero and negative
	/// values give 1, and larger values give -1, which the callers' Clamp raises to their minimum.
	/// </summary>
	int Digits(float argument) //variable is a "float" not an int for ease
	{
		if (argument <= 9)			return 1;
		if (argument <= 99)			return 2;
		if (argument <= 999)		return 3;
		if (argument <= 9999)		return 4;
		if (argument <= 99999)		return 5;
		if (argument <= 999999)		return 6;
		if (argument <= 9999999)	return 7;
		if (argument <= 99999999)	return 8;
		if (argument <= 999999999)	return 9;
		if (argument <= 9999999999f)	return 10;
		if (argument <= 99999999999f)	return 11;
		return (-1); //error
	}

	void FixedUpdate()
	{
	}

	/// <summary>
	/// Runs when the ring meter fills: the bar empties, bonusValue × multiplier is awarded, and the
	/// tier steps up. Example: at tier 750 with multiplier 12, 9000 points are added and the next
	/// tier is 1050.
	/// </summary>
	void ScoreBar()
	{

		if ( inGameHud.scoreProgBar != null )
		{
			inGameHud.scoreProgBar.Value = 0;
		}

		meterFill = 0f;
		Bonus(bonusValue);

		if (bonusValue == 600)
		{
			bonusValue = 750;
		}
		else if (bonusValue == 750)
		{
			bonusValue = 1050;
		}
		else if (bonusValue == 1050)
		{
			bonusValue = 1400;
		}
		else if (bonusValue == 1400)
		{
			bonusValue = 2100;
		}
		
		UpdateMultiplierIcon();
		
	}

	/// <summary>
	/// Clears the gem widgets and lights 1 to 4 of them by tier; 600 lights none. This only happens
	/// when the HUD has its x1 widget.
	/// </summary>
	public void UpdateMultiplierIcon()
	{
		if(inGameHud.x1 != null)
		{
			inGameHud.ResetGemWidgets();
			if (bonusValue >= 2100) {
				inGameHud.MeterFill(4);
			} else if (bonusValue >= 1400) {
				inGameHud.MeterFill(3);
			} else if (bonusValue >= 1050) {
				inGameHud.MeterFill(2);
			} else if (bonusValue >= 750) {
				inGameHud.MeterFill(1);
			}
		}
	}

	private List<int> achievementsCompleted;

	/// <summary>
	/// The achievement list is kept so GameOverDelay can pass it to the game-over screen. The HUD
	/// hides, tile generation stops, spinner equipment is removed and the results panel comes in
	/// before the play button is disabled. If the ad control is missing, the method returns after
	/// the panel is already shown.
	/// </summary>
	public void GameOver(List<int> achieveCompleted)
	{
		achievementsCompleted = achieveCompleted;
		HidePanel(Panels.GUIPanel);
		HidePanel (Panels.PausePanel);
		inGameHud.distancePanel.Dismiss();
		tileGenerator.startGame = false;

		PurgeSpinnerEquipment();

		GameOverDelay();
		mainMenuPlayButton.controlIsEnabled = false;

		if(TruckAdControl.instance == null)
		{
			Debug.LogError("TruckAdControl is null");
			return;
		}
		TruckAdControl.instance.GameOverHappened();
	}

	/// <summary>
	/// Resets the spin-prize gem multiplier to 1 and puts the default item back in every slot that
	/// holds something the player does not own and that is not a default.
	/// </summary>
	public void PurgeSpinnerEquipment() {

		
		KeychainPrefs.SetInt(SpinPrizeGemMultiplier.MULTIPLIER_KEY, 1);

		List<StoreManager.EquipType> spinnerEquipment = DetectSpinnerEquipment();
		foreach( StoreManager.EquipType curType in spinnerEquipment ) {
			InventoryManager.instance.EquipDefault(curType);
		}

	}

	public bool UsingSpinnerEquipment() {

		List<StoreManager.EquipType> spinnerEquipment = DetectSpinnerEquipment();
		return ( spinnerEquipment.Count > 0 );

	}

	/// <summary>
	/// Walks every EquipType value. A slot counts as spinner equipment when its equipped item is
	/// neither owned nor a default; empty slots are skipped.
	/// </summary>
	public List<StoreManager.EquipType> DetectSpinnerEquipment() {

		List<StoreManager.EquipType> spinnerEquipment = new List<StoreManager.EquipType>();

		System.Array allTypes = System.Enum.GetValues(typeof(StoreManager.EquipType));
		foreach(StoreManager.EquipType curType in allTypes) {
			StoreItem curItem = InventoryManager.instance.GetCurrentlyEquipped(curType);
			if( curItem == null ) {
				continue;
			}
			if( !InventoryManager.instance.OwnsItem( curItem.productKey ) 
				&& !curItem.isDefault ) {
				spinnerEquipment.Add(curType);
			}

		}

		return spinnerEquipment;
	}

	/// <summary>
	/// Swaps the HUD for the resurrect offer and enables the hide-GUI toggle so the player can peek
	/// at the scene behind it.
	/// </summary>
	public void GameOverPromptResurrect() {
		HidePanel(Panels.GUIPanel);
		resurrectPanel.BringIn();
		hideGuiButton.controlIsEnabled = true;
		hideGuiButton.renderer.enabled = true;
		hideGuiText.renderer.enabled = true;
	}

	/// <summary>
	/// Reverses GameOver: tiles resume, the HUD returns, the popup and score bar reset, and the
	/// hide-GUI toggle is hidden again.
	/// </summary>
	public void Resurrect()
	{
		//start game again
		HidePanel(Panels.GameOverPanel);
		tileGenerator.startGame = true;

		ShowPanel(Panels.GUIPanel);

		inGameHud.distancePanel.Dismiss();
		inGameHud.scoreProgBar.Value = 0f;

		ringMeterEmptying = false;

		hideGuiButton.controlIsEnabled = false;
		hideGuiButton.renderer.enabled = false;
		hideGuiText.renderer.enabled = false;
	}

	/// <summary>
	/// Resets the multiplier and bonus tier, then records the ring offset so AddRing measures the
	/// next meter from here. The bar drains by 0.03 every 0.05 s and is then pinned to zero. Rings
	/// collected meanwhile are then replayed at 0.01 of bar per step, each step adding one to the
	/// displayed gem count and triggering ScoreBar if the bar fills. The best-ring flag is updated
	/// at the end.
	/// </summary>
	public IEnumerator EmptyMeter(bool makeOffset = true)
	{
		if( ringMeterEmptying )
			yield break;

		ringMeterEmptying = true;

		multiplier = 10 + AchievementsManager.instance.GetCompletedAchievementCount();
		bonusValue = 600;
		UpdateMultiplierIcon();
		ringMeterOffset = ringCollect.currRings % 100f;

		while (inGameHud.scoreProgBar.Value != 0)
		{
			inGameHud.scoreProgBar.Value -= 0.03f;
			yield return new WaitForSeconds(.05f);
		}
		inGameHud.scoreProgBar.Value = 0f;

		while( ringsToAdd > 0 ) {
			ringsToAdd -= .01f;
			inGameHud.scoreProgBar.Value += 0.01f;
			// The displayed count is parsed from the label itself, so the label must hold a plain
			// integer at this point.
			int textValue = int.Parse(inGameHud.gemText.Text);
			float calcWidth = Mathf.Clamp(Digits(ringCollect.currRings), 4, 50) * 0.0385f + 0.1f;
			inGameHud.gemBox.SetSize(calcWidth, inGameHud.gemBox.height);
			inGameHud.gemText.Text = "" + (textValue + 1);
			if( ringCollect.currRings > 0 && inGameHud.scoreProgBar.Value >= 1f ){
				ScoreBar();
			}

			yield return new WaitForSeconds(.0125f);
		}

		if ((int)ringCollect.currRings > mostRings)
		{
			mostRingsBool = true;
		}
		else if ((int)ringCollect.currRings < mostRings)
		{
			mostRingsBool = false;
		}

		ringMeterEmptying = false;

	}

	/// <summary>
	/// Chooses the unfinished achievement (stored progress below 100) with the lowest displayOrder
	/// for the pause panel. Because the search starts at 1000, orders of 1000 or more are never
	/// chosen; when none qualifies, a no-more-achievements title is shown.
	/// </summary>
	void SetNextAchievementText(bool gameOver) {
		Achievement minAchievement = null;
		int minOrder = 1000;
		foreach( Achievement curAchievement in AchievementsManager.instance.codeToAchievement.Values) {
			float currentValue = 0.0f;

			if( KeychainPrefs.HasKey(curAchievement.code) ) {
				currentValue = KeychainPrefs.GetFloat(curAchievement.code);
			}
			if( currentValue < 100 && curAchievement.displayOrder < minOrder ) {
				minOrder = curAchievement.displayOrder;
				minAchievement = curAchievement;
			}

		}

		if( minAchievement ) {
			nextAchievementDesc.Text = minAchievement.newDesc;
			nextAchievementTitle.Text = minAchievement.achievementName;
		} else {
			nextAchievementDesc.Text = "";
			nextAchievementTitle.Text = "No More Achievements!";

		}

	}

	/// <summary>
	/// While EmptyMeter runs, a ring only queues 0.01 of fill. Otherwise the gem label, its width
	/// and the best-ring flag update, and the meter is set from the ring count past the offset.
	/// Example: offset 0 and 150 rings give 0.5; at 200 the fill is 0, which calls ScoreBar.
	/// </summary>
	public void AddRing()
	{
		if ( ringMeterEmptying ) {
			ringsToAdd += 0.01f;
		} else {
			float calcWidth = Mathf.Clamp(Digits(ringCollect.currRings), 3, 50) * 0.0385f + 0.1f;
			inGameHud.gemBox.SetSize(calcWidth, inGameHud.gemBox.height);
			inGameHud.gemText.Text = "" + ringCollect.currRings;
			if ((int)ringCollect.currRings > mostRings)
			{
				mostRingsBool = true;
			}
			else if((int)ringCollect.currRings < mostRings)
			{
				mostRingsBool = false;
			}

			// A count divisible by 40, 41 or 42 (for example 80, 82 or 84) asks the player to
			// check for a new level event.
			if ((int)ringCollect.currRings % 40 == 0 || (int)ringCollect.currRings % 41 == 0 || (int)ringCollect.currRings % 42 == 0)
			{
				player.CheckForNewLevelEvent();
			}

			meterFill = ((ringCollect.currRings - ringMeterOffset) % 100) / 100;
			if ( inGameHud.scoreProgBar != null )
			{
				inGameHud.scoreProgBar.Value = meterFill;
			}
			if (ringCollect.currRings > 0 && meterFill == 0)
			{
				ScoreBar();
			}
		}
	}

	/// <summary>
	/// The distance sound is skipped while a previous one is still playing, but the popup always
	/// updates.
	/// </summary>
	public void DisplayDistance(int distance)
	{
		if (!soundManager.IsPlaying(distanceSound))
		{
			soundManager.PlaySoundNoSource(distanceSound, soundManager.GetSoundVol(),SoundManager.SoundType.GameSounds, 1f, 0f);
		}

		// Distance popups, bucks, spins and ShowText all share the single distance panel through
		// PopupText.
		StartCoroutine( PopupText(distance + "m") );

	}

	public void DisplayBucks(int bucks)
	{
		StartCoroutine( PopupText("FOUND\n" + bucks + " [" ) );
	}

	public void DisplaySpins()
	{
		StartCoroutine( PopupText("FREE\nSPIN" ) );
	}

	/// <summary>
	/// The award is scaled by the current multiplier. Example: 600 with a multiplier of 10 adds
	/// 6000. The sound plays 1.5 s later, and only if the player is not dead or dying by then.
	/// </summary>
	public void Bonus(int scoreToAdd)
	{
		bonus += scoreToAdd * multiplier;
		StartCoroutine(WaitForBonusSound(1.5f));
	}

	private IEnumerator WaitForBonusSound( float time ) {
		yield return new WaitForSeconds(time);
		if (!player.dead && !player.dying && !player.isPlayingDeath)
		{
			soundManager.PlaySoundNoSource(bonusSound, soundManager.GetSoundVol(),SoundManager.SoundType.GameSounds, 1f, 0f);
		}
	}

	public void ShowText(string text) {
		StartCoroutine( PopupText(text) );
	}

	/// <summary>
	/// The text is replaced at once. If the panel is already up, only its timer is raised to at
	/// least 30 ticks (3 s); otherwise the panel comes in for 50 ticks (5 s). Because of the
	/// post-decrement, the loop waits once for each tick that was counted when it last checked.
	/// </summary>
	private IEnumerator PopupText(string text)
	{
		inGameHud.bonusText.Text = text;
		
		if( inGameHud.distancePanel.IsShowing ) {
			// don't show it again, but extend the time until it's dismissed
			if( untilDistanceDismiss < 30f ) {
				untilDistanceDismiss = 30f;
			}
			yield break;
		}
		
		untilDistanceDismiss = 50f;
		
		inGameHud.distancePanel.BringIn();
		while( (untilDistanceDismiss--) > 0 ) {
			yield return new WaitForSeconds(.1f);
		}
		inGameHud.distancePanel.Dismiss();

	}


	/// <summary>
	/// Only waits one second.
	/// </summary>
	public IEnumerator TutorialRun() 
	{
		yield return new WaitForSeconds(1f);
	}

	/// <summary>
	/// Shows the tutorial text at full opacity for 1.1 s, then lowers alpha by 0.1 every 0.2 s
	/// across 10 steps, and finally hides it and restores full opacity for next time.
	/// </summary>
	public IEnumerator TutorialText()
	{
		tutorialText.color = new Color(1, 1, 1, 1);
		tutorialText.renderer.enabled = true;
		yield return new WaitForSeconds(1.1f);
		int x = 0;
		while (x < 10)
		{
			tutorialText.Color = new Color(1, 1, 1, 1 - (.1f * x));
			yield return new WaitForSeconds(.2f);
			x++;
		}
		tutorialText.renderer.enabled = false;

		tutorialText.color = new Color(1, 1, 1, 1);

	}

	/// <summary>
	/// Truncates the float score for callers that need an integer total.
	/// </summary>
	public long GetScore() {
		return (long) currScore;
	}

	/// <summary>
	/// Persists the final score and then the best ring count.
	/// </summary>
	public void ScoreSet()
	{
		KeychainPrefs.SetFloat("currentScore", currScore);

		UpdateRings();
	}

	/// <summary>
	/// Shows one subtitle with exactly one face. WaitForSeconds uses scaled time, so the wait is
	/// multiplied by timeScale to last waitTime real seconds; example: at timeScale 1.5, a 2 s
	/// message waits 3 scaled seconds, which is 2 real seconds. Afterward every subtitle element is
	/// cleared.
	/// </summary>
	public IEnumerator ShowMessage(string subText, ChaseFaceType type, float waitTime) {
		subtitleText.Text = subText;
		subtitleBackground.enabled = true;
		subtitleWhiteBox.enabled = true;
		subtitleChaserFace.enabled = false;
		subtitleGirlfriendFace.enabled = false;
		subtitleGnomeFace.enabled = false;

		subtitleZombieFace.enabled = false;

		if (type == ChaseFaceType.male) {
			subtitleChaserFace.enabled = true;
		} else if (type == ChaseFaceType.female) {
			subtitleGirlfriendFace.enabled = true;
		} else if (type == ChaseFaceType.gnome) {
			subtitleGnomeFace.enabled = true;
		} else {
			subtitleZombieFace.enabled = true;
		}

		yield return new WaitForSeconds(waitTime * Time.timeScale);
		
		subtitleText.Text = "";
		subtitleBackground.enabled = false;
		subtitleWhiteBox.enabled = false;
		subtitleChaserFace.enabled = false;
		subtitleGirlfriendFace.enabled = false;
		subtitleGnomeFace.enabled = false;
		
		subtitleZombieFace.enabled = false;
	}
	
	/// <summary>
	/// Invoked 0.1 s after the menu is shown, so the quit prompt is assigned again after anything
	/// else set the back button in the meantime.
	/// </summary>
	void SetMainMenuQuitCallback(){
		AndroidBackButtonSupport.BackButtonPressed = ConfirmQuitStreaker;
	}

	// ----- ----- UI, Pause, and Interrupt Stuff

	public void ShowPanel(Panels panel, List<int> achievementsCompleted = null, bool playMainMenuMusic = true)
	{
		// Each case brings its panel in and, where needed, sets the Android back-button handler.
		// The achievementsCompleted argument is not read here.
		switch (panel)
		{
			case Panels.MenuPanel:

				// The badges are refreshed every time the menu appears, so counts reflect the
				// purchases and spins from the last run.
				UpdateBadgeCounts();

				AndroidBackButtonSupport.BackButtonPressed = ConfirmQuitStreaker;
				Invoke("SetMainMenuQuitCallback",.1f);

				mainMenuPanel.BringIn();
				if(playMainMenuMusic ) {
					soundManager.PlayMusic(menuBringIn, menuLoop);
				}

				// After quitting from pause, the game-over purchase groups are hidden so the menu
				// shows none of them.
				if (quitFromPause) {
					gameOverScript.noAdsButtonGroup.gameObject.SetActive(false);
					gameOverScript.buySomethingButtonGroup.gameObject.SetActive(false);
				}

				if (YerdyHandler.Instance.ShouldRunPullMessaging()) {
					StartCoroutine(YerdyHandler.Instance.RunPullMessaging());
				}

				break;

			// GameOverDelay also counts a session run, so each call through this path adds one
			// toward EnoughSessionRunsForAds.
			case Panels.GameOverPanel:
				GameOverDelay();

				hideGuiButton.controlIsEnabled = true;
				hideGuiButton.renderer.enabled = true;
				hideGuiText.renderer.enabled = true;

				break;
				
			case Panels.PausePanel:
				pausePanel.BringIn();
				SetNextAchievementText(false);

				hideGuiButton.controlIsEnabled = true;
				hideGuiButton.renderer.enabled = true;
				hideGuiText.renderer.enabled = true;

				break;

			case Panels.GUIPanel:
				// Clearing the handler leaves the back button with no action during a run.
				AndroidBackButtonSupport.BackButtonPressed = null;
				guiPanel.BringIn();
				inGameHud.distancePanel.Dismiss();
				break;

			case Panels.StatsPanel:
				AndroidBackButtonSupport.BackButtonPressed = ReturnToMainMenu;
				YerdyHandler.Instance.LogFeature("Stats");
				statsPanel.BringIn();
				break;
			case Panels.OptionsPanel:
				AndroidBackButtonSupport.BackButtonPressed = ReturnToMainMenu;
				optionsPanel.BringIn();
				break;

			case Panels.ResurrectPanel:
				resurrectPanel.BringIn();
				break;

			default:
				break;
		}
	}

	/// <summary>
	/// Mirrors ShowPanel; only the panel itself is dismissed, so back-button and hide-GUI state are
	/// left alone.
	/// </summary>
	public void HidePanel(Panels panel)
	{
		switch (panel)
		{
			case Panels.MenuPanel:
				mainMenuPanel.Dismiss();
				break;
			case Panels.GameOverPanel:
				gameOverPanel.Dismiss();
				break;
			case Panels.PausePanel:
				pausePanel.Dismiss();
				break;

			case Panels.GUIPanel:
				guiPanel.Dismiss();
				break;
			case Panels.StatsPanel:
				statsPanel.Dismiss();
				break;
			case Panels.OptionsPanel:
				optionsPanel.Dismiss();
				break;
			case Panels.ResurrectPanel:
				resurrectPanel.Dismiss();
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Each call adds one to runsThisSession, which gates ads, and marks the game-over script
	/// before bringing in its panel and loading its text with the stored achievement list.
	/// </summary>
	public void GameOverDelay()
	{
		runsThisSession++;
		gameOverScript.aboutToShowOnGameOver = true;
		Debug.LogError("Bring in game over");
		gameOverPanel.BringIn();
		gameOverScript.LoadGameOverTextValues(true, achievementsCompleted);
	}


	bool cameFromStore=false;
	/// <summary>
	/// Null until the observer first records an ad. While null, EnoughTimeBetweenAds always returns
	/// true.
	/// </summary>
	float? lastAdView;
	/// <summary>
	/// Reset to 0 by HandleLaunch and incremented by GameOverDelay.
	/// </summary>
	int runsThisSession;

	void ViewedAd()
	{
		lastAdView = Time.realtimeSinceStartup;
	}

	public void ShowLoadScreen()
	{
		loadScreenIsUp = true;
		fadeToScenePanel.BringIn();
	}

	public void HideLoadScreen()
	{
		fadeToScenePanel.Dismiss();
		loadScreenIsUp = false;
	}

	/// <summary>
	/// Hands the HUD's ad panel and image to the current provider before asking it to run; the
	/// result is the provider's own.
	/// </summary>
	public bool RunTruckAd()
	{
		TruckAdProvider truck = TruckAdProvider.CurrentInstance;

		truck.adPanel = adPanel;
		truck.adImage = adImage;

		return truck.RunAd();
	}

	/// <summary>
	/// The placement is tagged only when the runner has a messaging provider. The observer starts
	/// before the runner, with adsDismissToMenu set, so the loading overlay is up while the ad
	/// loads.
	/// </summary>
	public void RunAnAd()
	{
		MessagingAdProvider maybeTruck = adRunner.GetComponent<MessagingAdProvider>();
		if(maybeTruck != null)
			maybeTruck.Placement = "game_over";
		adsDismissToMenu = true;
		StartCoroutine("GameOverInterstitialObserver");
		adRunner.Run();
	}

	/// <summary>
	/// The time scale is set before the wait, so the 0.3 s scaled wait lasts 0.2 real seconds. A
	/// character is loaded behind the load screen before the menu returns.
	/// </summary>
	private IEnumerator LoadRandomStreakerBeforeMenu()
	{
		Time.timeScale = 1.5f;
		ShowLoadScreen();
		
		yield return new WaitForSeconds(0.3f);
		
		player.LoadStreaker(false, true);
		HideLoadScreen();
		GoToMainMenu();
	}

	void ThrobSpinner() {
		mainMenuSpinnerButton.GetComponent<ThrobbingIcon>().Throb(5f, 2f, 1.2f);
	}

	/// <summary>
	/// Logs the feature, mutes game sound and covers the transition with the load screen while the
	/// spinner activates. The count of runs since the last spin then resets.
	/// </summary>
	IEnumerator LaunchSpinner() {
		YerdyHandler.Instance.LogFeature("Spinner Spun");
		soundManager.MuteGameSound();

		ShowLoadScreen();
		
		yield return new WaitForSeconds(0.5f);
		
		spinnerManager.Activate(false);

		HideLoadScreen();
		HideLoadIcon();

		ResetSpinnerCheckCount();

	}

	private void CheckToHideSpinButton() {
	}

	/// <summary>
	/// Every call counts a launch, even when it returns early for the intro, a running ad or an
	/// active run. Otherwise the observer starts before the ad decision, so when no ad is shown its
	/// wait loop ends at once and it just hides the load scene.
	/// </summary>
	private void HandleLaunch()
	{
		UtilScript.Log("Handling Launch");

		int launches = PlayerPrefs.GetInt(LaunchCountKey, 0) + 1;
        PlayerPrefs.SetInt(LaunchCountKey, launches);

		if (openingAnimation.inIntro || adRunner.Running || !inMainMenu )
			return;

		CheckToHideSpinButton();

		runsThisSession = 0;
		bool enoughLaunches = EnoughLaunchesForAds ();
		List<string> pendingOffers = new List<string> ();
		UtilScript.Log ("Checking if we need a launch ad");

		adsDismissToMenu = false;

		StartCoroutine ("GameOverInterstitialObserver");

		if (ShouldShowLaunchAd ()) {

			MessagingAdProvider maybeTruck = adRunner.GetComponent<MessagingAdProvider>();
			if(maybeTruck != null){
				pendingOffers.Add(maybeTruck.GetAdTag());
				maybeTruck.Placement = "launch";
			}
			adRunner.Run ();

		}

	UtilScript.Log("Done Handlelaunch");
	}


	/// <summary>
	/// Shows the small overlay for game-over ads, or the initial load scene for launch ads. It then
	/// waits up to 10 real seconds while an ad is on screen, records the view time, and clears both
	/// overlays.
	/// </summary>
	IEnumerator GameOverInterstitialObserver()
	{
		if( adsDismissToMenu ) {
			adLoadingOverlay.SetActive(true);
		} else {
			InitialLoadScene.instance.Show();
		}


		yield return null;

		UnityEngine.Debug.Log("Is ad runner running: " + adRunner.Running);
		float start = Time.realtimeSinceStartup;
		while( BrinerexAdsManager.Instance.ShowingAd && Time.realtimeSinceStartup < start + 10f) {
			yield return null;
		}

		UnityEngine.Debug.Log("ad runner Completed");
		ViewedAd();

		adLoadingOverlay.SetActive(false);

		InitialLoadScene.instance.Hide();

		// A game-over ad returns to the menu only when the placement is After. A failed launch ad
		// throbs the spinner if free spins are waiting on the visible menu.
		if( adsDismissToMenu ) {
			if( GameValues.adsPlacement == GameValues.GameOverAdsPlacement.After ) {

				StartCoroutine(LoadRandomStreakerBeforeMenu());
				
			}
		} else {
			if( AdStatus.Failed == adRunner.LastResult ) {
				if( SpinnerEnabled() &&  mainMenuPanel.IsShowing && spinnerManager.HasFreeSpins() ) {
					ThrobSpinner();
				} 
			}
		}

		// The load screen is hidden after one more second, whichever branch ran.
		yield return new WaitForSeconds(1f);

		HideLoadScreen();

	}



	public void ShowLoadIcon()
	{
		if (loadIcon)
		{
			loadIcon.active = true;
		}
	}

	
	public void HideLoadIcon()
	{
		if (loadIcon)
		{
			loadIcon.active = false;
		}
	}

	/// <summary>
	/// Both scores are nullable. Without a high score, the leaderboard opens with no score list.
	/// </summary>
	public void FBLeaderboardActivate( long? newHighScore=null, long? runScore=null ) {
		StartCoroutine( FBLeaderboardRoutine(newHighScore, runScore) );
	}

	/// <summary>
	/// The half-second load screen covers building the ranked list around the new high score.
	/// </summary>
	IEnumerator FBLeaderboardRoutine(long? newHighScore, long? runScore) {
		ShowLoadScreen();
		yield return new WaitForSeconds(0.5f);
		if( newHighScore != null ) {
			UtilScript.Log("[FBLeaderboard] Current highscore has a value");
			List<FBScore> scores = SocialManager.instance.scoreManager.BuildPresentableScoreList((long)newHighScore);
			fbLeaderboardPanel.Activate(scores, runScore);
		} else {
			UtilScript.Log("[FBLeaderboard] Current highscore has no value");
			fbLeaderboardPanel.Activate(null, runScore);
		}
		HideLoadScreen();
	}

	/// <summary>
	/// Closes the collection-won panel on tap and lets the game-over script continue its own flow.
	/// </summary>
	public void CloseTrophyButtonDelegate(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			collectionWonPanel.SetActive(false);
			gameOverScript.OnCollectionWonClosed();
		}
	}

	public void ShowCollectionWon()
	{
		collectionWonPanel.SetActive(true);
	}

	/// <summary>
	/// The pause button hides itself; FinishStarting shows it again when the next run begins.
	/// </summary>
	void PauseButtonDelegate(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			PlayButtonSound();
			pauseHandler.Pause();
			inGameHud.pauseButton.gameObject.SetActive(false);
		}
	}

	void ResumeButtonDelegate(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			PlayButtonSound();
			pauseHandler.UnPause();

			hideGuiButton.controlIsEnabled = false;
			hideGuiButton.renderer.enabled = false;
			hideGuiText.renderer.enabled = false;
		}
	}

	void MainMenuButtonDelegate(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			GoToMainMenu();
		}
	}

	void ReturnToMainMenuButtonDelegate(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			ReturnToMainMenu();
		}
	}

	/// <summary>
	/// Back-button and stats-close path. It returns to the menu without restarting music.
	/// </summary>
	void ReturnToMainMenu() {
		PlayButtonSound();
		GoToMainMenu(false);
	}

	void PauseMainMenuButtonDelegate(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			PlayButtonSound();
			ConfirmLeaveGame("mainMenu");
		}
	}

	/// <summary>
	/// Reads the remote placement, defaulting to "After". Any value other than "After" or "Before"
	/// means Never.
	/// </summary>
	private void UpdateAdPlacement()
	{
		string placement = FetchSettings.GetInstance.GetSetting("After", new string[]{"adsShownWhen"}); 
		if( placement == "After") GameValues.adsPlacement = GameValues.GameOverAdsPlacement.After;
		else  if( placement == "Before") GameValues.adsPlacement = GameValues.GameOverAdsPlacement.Before;
		else GameValues.adsPlacement = GameValues.GameOverAdsPlacement.Never;
	}

	/// <summary>
	/// Restores the menu visuals and camera and stops any store loading. The play button is
	/// re-enabled after 2 s, undoing GameOver's disable. All overlay panels close, inMainMenu is
	/// set so score updates stop, the menu panel comes in, and the time scale returns to 1.5.
	/// </summary>
	public void GoToMainMenu(bool playMusic = true)
	{

		blackBackground.enabled = true;

		menuBackground.SetActive(true);
		mainMenuPanel.GetComponent<PanelTransitionUtil>().BringIn();

		menuGameViewCamera.gameObject.active = true;

		inAppStorePopup.KillLoad();
		storePopup.KillLoad();
		StartCoroutine( FailsafeEnableButton(mainMenuPlayButton, 2f ) );

		soundManager.UnmuteGameSound();
		PlayButtonSound();

		CameraArm.instance.ResetCamera();
		CameraArm.instance.SetCameraPositionRotation();
		CameraArm.instance.SetMainMenuOffsets();

		hideGuiButton.controlIsEnabled = false;
		hideGuiButton.renderer.enabled = false;
		hideGuiText.renderer.enabled = false;

		UtilScript.Log("Go to main menu");
		openingAnimation.BackToMenu();

		HidePanel(Panels.GameOverPanel);
		HidePanel(Panels.PausePanel);
		HidePanel(Panels.OptionsPanel);
		HidePanel(Panels.StatsPanel);

		tileGenerator.startGame = false;
		inMainMenu = true;

		tutorialText.renderer.enabled = false;

		openingAnimation.Restart( playMusic, false);
		openingAnimation.BackToMenu();

		ShowPanel(Panels.MenuPanel, null, playMusic);

		CheckToHideSpinButton();
		// The censor bar is switched back on for the menu whenever it is currently hidden.
		if (!player.censorBar.renderer.enabled)
		{
			player.censorBar.ActivateBox();
		}
		Time.timeScale = 1.5f;
	}

	/// <summary>
	/// Only counts while the player holds spins: each call adds one run since the last spin. When
	/// the count reaches the first-time threshold (default 5) and the prompt has never been shown,
	/// the free-spin dialog opens, the count resets and the flag is set for good. Example: with the
	/// default, the fifth call with spins shows it.
	/// </summary>
	public bool CheckAndShowSpinAwardedDialog() {


		int spinCount = SpinnerManager.GetInstance.GetSpinCount();

		int whenToShowFreq = FetchSettings.GetInstance.GetSetting(15, new string[]{"showSpinnerDialogFreq"});
		int whenToShowFirstTime = FetchSettings.GetInstance.GetSetting(5, new string[]{"showSpinnerDialogFirst"});

		if( spinCount > 0 ) {

			bool seenDailyForce = (KeychainPrefs.GetInt("hasSeenDailyForceToSpin", 0) == 1);
			int runsSinceSpun = PlayerPrefs.GetInt("RunsSinceSpun", 0);

			++runsSinceSpun;

			PlayerPrefs.SetInt("RunsSinceSpun", runsSinceSpun);

			if( !seenDailyForce && runsSinceSpun >= whenToShowFirstTime ) {

				dialog.ShowOk("Free Spin To Win", "You have earned a free spin on the Spin to Win wheel, where you can win >  , [, resurrects or toys! ", "Spin Now!",
					delegate {
						soundManager.MuteGameSound();
						StartCoroutine( LaunchSpinner() );
					}
				);

				PlayerPrefs.SetInt("RunsSinceSpun", 0);
				KeychainPrefs.SetInt("hasSeenDailyForceToSpin", 1);

				return true;
			}

		}

		return false;
	}

	public void ResetSpinnerCheckCount() {
		PlayerPrefs.SetInt("RunsSinceSpun", 0);
	}

	public void ResetStoreCheckCount() {
		PlayerPrefs.SetInt("RunsSinceStore", 0);
	}

	/// <summary>
	/// Same pattern for the store. With something buyable, each call counts one run, and at the
	/// first-time threshold (default 15) the store prompt opens once and the count resets. It
	/// returns true only when the dialog was shown.
	/// </summary>
	public bool CheckAndShowStoreStuffDialog() { 

		// determine if the store has buyables
		int buyableCount = StoreManager.instance.HowManyBuyable();

		int whenToShowFreq = FetchSettings.GetInstance.GetSetting(15, new string[]{"showStoreDialogFreq"});
		int whenToShowFirstTime = FetchSettings.GetInstance.GetSetting(15, new string[]{"showStoreDialogFirst"});

		if( buyableCount > 0 ) {

			bool seenDailyForce = (KeychainPrefs.GetInt("hasSeenDailyForceToStore", 0) == 1);
			int runsSinceStore = PlayerPrefs.GetInt("RunsSinceStore", 0);
			++runsSinceStore;

			PlayerPrefs.SetInt("RunsSinceStore", runsSinceStore);

			if( !seenDailyForce && runsSinceStore >= whenToShowFirstTime ) {

				dialog.ShowOk("You Can Buy Stuff!", "You have collected enough gems to buy cool stuff like powerups, game modes and more streakers.", "Go To Store",
					delegate {
						soundManager.MuteGameSound();
						ShowStore("Game Over Dialog", false);
					}
				);

				PlayerPrefs.SetInt("RunsSinceStore", 0);
				PlayerPrefs.SetInt("HasSeenStoreDiag", 1);
				PlayerPrefs.SetInt("hasSeenDailyForceToStore",1);

				return true;
			}

		}

		return false;
	}

	/// <summary>
	/// Acts on PRESS. If an overlay panel is up, it is hidden and remembered; otherwise the
	/// remembered panel is shown again, so repeated presses toggle between the panel and the clear
	/// scene.
	/// </summary>
	void HideGuiButtonDelegate(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.PRESS)
		{
			if (gameOverPanel.IsShowing)
			{
				lastOpen = Panels.GameOverPanel;
				HidePanel(lastOpen);
			}
			else if (pausePanel.IsShowing)
			{
				lastOpen = Panels.PausePanel;
				HidePanel(lastOpen);
			}
			else if (resurrectPanel.IsShowing)
			{
				lastOpen = Panels.ResurrectPanel;
				HidePanel(lastOpen);
			}
			else
			{
				ShowPanel(lastOpen);
			}
		}
	}

	public MountItem mountSelected;

	/// <summary>
	/// A mount qualifies when at least one is in inventory or its upgrade is maxed. Because
	/// &amp;&amp; binds tighter than ||, the null check guards only the upgrade test.
	/// </summary>
	private List<MountItem> GetMountsInInventory()
	{
		List<MountItem> ownedMounts = new List<MountItem>();
		foreach (KeyValuePair<string, StoreItem> storeItemPair in StoreManager.instance.GetProductList()) {
			StoreItem item = storeItemPair.Value;
			if (item is MountItem) {
				MountItem mount = (MountItem)item;
				if (InventoryManager.instance.GetItemCount(mount.productKey) > 0 || mount.mountUpgrade != null && mount.mountUpgrade.IsMaxed())
				{
					ownedMounts.Add(mount);
				}
			}
		}
		return ownedMounts;
	}

	void PlayButtonDelegate(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			DoPlayButtonStuff();
		}
	}

	public void DoPlayButtonStuff() {
		DoPlayButtonStuff(false);
	}

	/// <summary>
	/// Any previous mount choice is cleared first. With mounts available, the chooser opens and
	/// MountClicked later starts the run; with none, the run begins at once.
	/// </summary>
	public void DoPlayButtonStuff( bool fromGameOver ) {
		PlayButtonSound();
		mountSelected = null;
		
		List<MountItem> mounts = GetMountsInInventory();
		SoundManager.GetInstance.UnmuteGameSound();
		if (mounts.Count > 0)
		{
			chooseMountPanel.GetComponent<ChooseMountsPanel>().Init(mounts, fromGameOver);
			chooseMountPanel.BringIn();


		}
		else
		{
			BeginPlaying();
		}
	}

	/// <summary>
	/// The run begins only after the chooser's buttons and panel have finished dismissing, through
	/// the BeginPlaying callback.
	/// </summary>
	public void MountClicked(MountItem mountChosen)
	{
		mountSelected = mountChosen;
		PlayButtonSound();
		
		chooseMountPanel.GetComponent<ChooseMountsPanel>().DismissButtonsAndPanel(BeginPlaying);
	}

	/// <summary>
	/// Disables the button at once and re-enables it after the wait, in scaled time.
	/// </summary>
	IEnumerator WaitToEnableButton(UIButton toEnable, float toWait) {
		toEnable.controlIsEnabled = false;
		yield return new WaitForSeconds(toWait);
		toEnable.controlIsEnabled = true;
	}

	IEnumerator FailsafeEnableButton(UIButton toEnable, float toWait) {
		yield return new WaitForSeconds(toWait);
		toEnable.controlIsEnabled = true;
	}

	/// <summary>
	/// Tutorial runs add nothing to the startup and ad-startup counters, so a first tutorial run
	/// leaves StartupCount at zero.
	/// </summary>
	public void BeginPlaying()
	{
		gameOverPanel.Dismiss();
		
		gameCount++;

		if( !tileGenerator.tutorial ) {
			StatsTracking.sessionCount++;
			KeychainPrefs.SetInt("StartupCount", KeychainPrefs.GetInt("StartupCount") + 1);
			KeychainPrefs.SetInt("AdStartupCount", KeychainPrefs.GetInt("AdStartupCount") + 1);
		}

		StartCoroutine("StartButton");

	}

	void StatsButtonDelegate(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			PlayButtonSound();

			ShowPanel(Panels.StatsPanel);
			statsPanel.GetComponent<StatsScript>().UpdateStats();
			mainMenuPanel.GetComponent<PanelTransitionUtil>().DismissLeftUp();
			soundManager.MuteGameSound();
		}
	}

	void StoreButtonDelegate(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			InventoryManager.instance.SetEquipChangeDelegate( EquipmentMayHaveChanged);
			storePopup.onFinishedLoading = HideLoadIcon;
			PlayButtonSound();
			storePopup.Activate("Main Menu", true);
			mainMenuPanel.GetComponent<PanelTransitionUtil>().DismissLeftUp();
			soundManager.MuteGameSound();
		}
	}

	/// <summary>
	/// cameFromStore is true only for the duration of the GoToMainMenu call.
	/// </summary>
	public void CloseStore(bool fromStore=true)
	{
		Debug.Log("Close store - from store = "+fromStore);
		if( fromStore ) {
			BringMainMenuBackIn();
		}
		cameFromStore = fromStore;
		GoToMainMenu(false);
		cameFromStore = false;
	}

	public void PlayButtonSound()
	{
		if (soundManager != null && buttonSound != null)
		{
			soundManager.PlaySoundNoSource(buttonSound, soundManager.GetGuiSoundVol(),SoundManager.SoundType.GUISounds, 1f, 0f);
		}

	}

	public void ReenableSpinnerButton() {
		spinnerEnabled = true;
	}

	void SpinnerButtonDelegate(ref POINTER_INFO pointer)
	{
		// The spinner only launches while spinnerEnabled is set. The load icon shows until the
		// delayed launch coroutine has brought the spinner in.
		if( pointer.evt == POINTER_INFO.INPUT_EVENT.TAP && spinnerEnabled ) {
			ShowLoadIcon();
			PlayButtonSound();
			soundManager.MuteGameSound();
			StartCoroutine( LaunchSpinner() );
		}
	}

	public void EquipmentMayHaveChanged(StoreItem newItem) {
	}

	public void ShowGemsStore() {
		inAppStorePopup.ActivateWithSubCategory("Gems", new string[]{"Gems","No Ads","Special Offers","Starter Bundles"}, 1.5f, false);
	}

	public void ShowBucksStore() {
		inAppStorePopup.ActivateWithSubCategory("Bucks", new string[]{"Bucks","No Ads","Special Offers","Starter Bundles"}, 1.5f, false);
	}

	public void ShowInAppStore(string origin, bool fromMainMenu) {
		if( inAppStorePopup != null ) {
			inAppStorePopup.ActivateWithSubCategory("Store More Gems", new string[]{"Gems","No Ads","Special Offers","Starter Bundles"}, 1.5f, fromMainMenu);
		} else {
			UtilScript.LogError("InApp StorePopup not set on GameHud script");
		}
	}

	public void ShowStore(string origin, bool fromMainMenu) {
		if( storePopup != null ) {
			PlayButtonSound();
			storePopup.Activate(origin, fromMainMenu);
		} else {
			Debug.LogError("StorePopup not set on GameHud script");
		}
	}

	void CollectionButtonDelegate(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			PlayButtonSound();

			CollectionManager.instance.SetCollectionActive(true);

			mainMenuPanel.GetComponent<PanelTransitionUtil>().DismissRightDown();
			soundManager.MuteGameSound();
		}
	}

	void AchievementsButtonDelegate(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			StartCoroutine("ChangeAchievementBackButtonName");
			PlayButtonSound();
			AchievementsManager.instance.backClickDelegate = null;
			AchievementsManager.instance.SetAchievementActive(true, null);
			mainMenuPanel.GetComponent<PanelTransitionUtil>().DismissRightDown();
			soundManager.MuteGameSound();
		}
	}

	public void BringMainMenuBackIn() {
		mainMenuPanel.GetComponent<PanelTransitionUtil>().BringIn();
	}

	IEnumerator ChangeAchievementBackButtonName()
	{
		yield break;
	}

	/// <summary>
	/// Acts on PRESS. It erases every KeychainPrefs value and then grants the starting coins and
	/// spins and the default equipment.
	/// </summary>
	void ResetButtonDelegate(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.PRESS)
		{
			KeychainPrefs.DeleteAll();

			InventoryManager.instance.AddItemCount(InventoryManager.ComsumableType.Coins, GameConstants.START_COINS_AMOUNT, InventoryManager.TransactionType.Earned);
			InventoryManager.instance.AddItemCount(InventoryManager.ComsumableType.Spins, GameConstants.START_SPINS_AMOUNT, InventoryManager.TransactionType.Earned);
			InventoryManager.instance.InitializeEquipped();
		}
	}

	void OptionsButtonDelegate(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			ShowOptions(true);
			soundManager.MuteGameSound();
		}
	}

	/// <summary>
	/// Shows the options panel and tells it whether its back action returns to the main menu.
	/// </summary>
	public void ShowOptions(bool backToMain) {
		PlayButtonSound();
		ShowPanel(Panels.OptionsPanel);
		optionsPanel.GetComponent<OptionsPanelScript>().backToMain = backToMain;
		mainMenuPanel.GetComponent<PanelTransitionUtil>().DismissLeftUp();
	}

	void RetryButtonDelegate(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			PlayButtonSound();
			ConfirmLeaveGame("retry");
		}
	}

	/// <summary>
	/// Rebuilds the trigger list from the trigger object's children when it is empty, resets each
	/// trigger, hides the tutorial text at full opacity and resets the pause countdown.
	/// </summary>
	public void ResetTutorialMessages()
	{
		if (tileGenerator != null && tileGenerator.tutorialTriggerArray != null)
		{
			if (tileGenerator.tutorialTriggerArray.Length == 0) {
				tileGenerator.tutorialTriggerArray = tileGenerator.tutorialTriggers.GetComponentsInChildren<TutorialTriggerMessage>();
			}

			foreach (TutorialTriggerMessage tutorialTrig in tileGenerator.tutorialTriggerArray)
			{
				if (tutorialTrig != null)
				{
					tutorialTrig.Reset();
				}
			}
		}

		tutorialText.renderer.enabled = false;
		tutorialText.color = new Color(1, 1, 1, 1);

		pauseHandler.ResetCountdownText();

	}

	private void DoRetry()
	{
		Time.timeScale = 1.51f;
		ResetTutorialMessages();

		HidePanel(Panels.GameOverPanel);
		HidePanel(Panels.PausePanel);
		// Passing true tells the mount chooser the run follows a game over.
		DoPlayButtonStuff(true);

		hideGuiButton.controlIsEnabled = false;
		hideGuiButton.renderer.enabled = false;
		hideGuiText.renderer.enabled = false;

	}

	/// <summary>
	/// Run start sequence. The menu is covered for one scaled second, then the mount is loaded
	/// (using up one of the chosen kind) or unloaded, unused assets are freed and the start
	/// distance comes from the equipped mode. The game count is saved, the tombstone is returned to
	/// its pool, and the start is logged. inMainMenu is cleared so scoring begins, and the load
	/// screen lifts 0.1 s later before the opening animation plays.
	/// </summary>
	IEnumerator StartButton()
	{
		quitFromPause = false;

		blackBackground.enabled = false;

		ThrobbingIcon.StopAllThrobs();
		ShowLoadScreen();

		yield return new WaitForSeconds(1f);

		menuBackground.SetActive(false);
		if( mountSelected != null ) {
			PowerupManager.instance.InitMount(false, false, mountSelected);
			InventoryManager.instance.AddItemCount(mountSelected.productKey, -1, false);
		} else {
			PowerupManager.instance.UnloadMount();
		}

		BatchAssetUnloader.Instance.UnloadUnusedAssets(0.0f);

		GameModeItem gameMode = (GameModeItem)InventoryManager.instance.GetCurrentlyEquipped(StoreManager.EquipType.GameMode);

		player.RunDistance = gameMode.GetStartDistance(); 

		menuGameViewCamera.gameObject.active = false;
		optionsPanelScript.SetTutorialFlags();
		openingAnimation.StartGame();
		openingAnimation.Restart(true, true);

		KeychainPrefs.SetInt("gameCount", gameCount);

		Time.timeScale = 1.5f;
		lastRunShown = false;
		bestRunShown = false;
		if (tileGenerator.tombstone.IsActive())
		{
			StartCoroutine(tileGenerator.tombstone.BackToPool());
		}
		tileGenerator.tombstoneName = null;

		HidePanel(Panels.MenuPanel);

		// A missing tutorial key or a value of 1 counts as a tutorial run and logs only that
		// event.
		if (!KeychainPrefs.HasKey(OptionsPanelScript.TUTORIAL_KEY)
			|| KeychainPrefs.GetInt(OptionsPanelScript.TUTORIAL_KEY) == 1)
		{
			UtilScript.Log("[GameHud] Tutorial Started");
			StatsTracking.logEvent("Tutorial Started");
		}
		else
		{
			UtilScript.Log("[GameHud] Regular game started");
			Dictionary<string, string> parameters = new Dictionary<string, string>();

			if (YerdyHandler.Instance.ShouldRunPullMessaging())
			{
				yield return YerdyHandler.Instance.RunPullMessaging();
			}

			KeychainPrefs.SetInt("Streaker_TutorialFinished", 1);

			if((InventoryManager.instance.GetCurrentlyEquipped(StoreManager.EquipType.Streaker) == null)){
				InventoryManager.instance.InitializeEquipped();
			}

			// Any exception while building the analytics parameters, such as an empty equipment
			// slot, is caught so the run still starts.
			try 
			{
				if((InventoryManager.instance.GetCurrentlyEquipped(StoreManager.EquipType.Streaker) == null)){

					UtilScript.LogError("Can't register a Flurry event, equipped streaker is null?!");
				}else{
					parameters.Add ("Streaker", InventoryManager.instance.GetCurrentlyEquipped (
						StoreManager.EquipType.Streaker).productName);
					parameters.Add ("GameMode", InventoryManager.instance.GetCurrentlyEquipped (
						StoreManager.EquipType.GameMode).productName);
					parameters.Add ("FunMode", InventoryManager.instance.GetCurrentlyEquipped (
						StoreManager.EquipType.Fun).productName);
					if (PowerupManager.instance != null && PowerupManager.instance.GetCurrentMount () != null &&
						PowerupManager.instance.GetCurrentMount ().powerupType.ToString () != null) {
						parameters.Add ("Mount", PowerupManager.instance.GetCurrentMount ().powerupType.ToString ());
					} else {
						parameters.Add ("Mount", "NULL");
					}
					parameters.Add ("SoundVolume", soundManager.GetSoundVol ().ToString ());
					parameters.Add ("MusicVolume", soundManager.GetMusicVol ().ToString ());
					StatsTracking.logEvent ("Starting Game", parameters);
				}

			}
			catch 
			 {
			}
		}

		// The lifetime run count is incremented and reported before it is saved.
		int prevRuns = PlayerPrefs.GetInt("Streaker_TotalRuns",0);
		YerdyHandler.Instance.LogProgression("Total Runs", ++prevRuns, YerdyHandler.ProgressionRangeType.SimpleProg);
		PlayerPrefs.SetInt("Streaker_TotalRuns",prevRuns);

		StatsTracking.CommitLogTransaction ();

		inMainMenu = false;

		yield return new WaitForSeconds(.1f);

		HideLoadScreen();

		UpdateAdPlacement();

		if (openingAnimation) {
			openingAnimation.PlayAnimation();
		}

		mountSelected = null;

	}

	/// <summary>
	/// Writes the current count as the best only when mostRingsBool is set; otherwise the previous
	/// best is written back. The flag changes only when the count differs from the best, so a tie
	/// keeps its earlier value.
	/// </summary>
	public void UpdateRings()
	{
		if (mostRingsBool)
		{
			KeychainPrefs.SetInt("roundRings", (int)ringCollect.currRings);
		}
		else if(!mostRingsBool)
		{
			KeychainPrefs.SetInt("roundRings",mostRings);
		}
	}

	/// <summary>
	/// Puts the run into motion: tiles start, the HUD and pause button appear, and distance, speed
	/// and score factor come from the equipped game mode. The bonus tier resets to 600 and the
	/// popup is moved to y 0.333.
	/// </summary>
	public IEnumerator FinishStarting()
	{
		GameModeItem gameMode = (GameModeItem)InventoryManager.instance.GetCurrentlyEquipped(StoreManager.EquipType.GameMode);

		Time.timeScale = 1.5f;
		tileGenerator.startGame = true;
		
		ShowPanel(Panels.GUIPanel);
		
		inGameHud.pauseButton.gameObject.SetActive(true);

		player.RunDistance = gameMode.GetStartDistance();
		player.StartDistance = gameMode.GetStartDistance();
		player.runSpeed = gameMode.GetStartSpeed();
		modeMultiplier = gameMode.GetMultiplier();
		
		bonusValue = 600;
		UpdateMultiplierIcon();

		inGameHud.distancePanel.transform.localPosition = new Vector3(inGameHud.distancePanel.transform.localPosition.x, 0.333f, inGameHud.distancePanel.transform.localPosition.z);
		KeychainPrefs.SetInt("currentRing",0);

		yield break;
	}

	/// <summary>
	/// Ignored while the ad's timer is still counting. After that it closes the panel and reports a
	/// dismissal without a click.
	/// </summary>
	public void AdDoneButton()
	{
		if (TruckAdControl.instance != null && TruckAdControl.instance.adTimer > 0)
		{
			return;
		}
		adPanel.Deactivate();
		TruckAdProvider.CurrentInstance.AdPanelDismissed();

		if(TruckAdControl.instance == null)
		{
			Debug.LogError("TruckAdControl is null");
			return;
		}
		TruckAdControl.instance.AdClicked(false);
	}

	/// <summary>
	/// Closes the panel at once, with no timer check, and reports a click.
	/// </summary>
	public void AdClickedButton()
	{
		adPanel.Deactivate();
		TruckAdProvider.CurrentInstance.AdPanelDismissed();


		if(TruckAdControl.instance == null)
		{
			Debug.LogError("TruckAdControl is null");
			return;
		}
		TruckAdControl.instance.AdClicked(true);
	}

	/// <summary>
	/// Uses the paying or regular ad profile; the threshold defaults to 3, or stays 3 when settings
	/// are absent. Ads need the stored launch count above it, so with 3 the fourth launch is the
	/// first eligible.
	/// </summary>
	bool EnoughLaunchesForAds(){
		string sourceType =  Yerdy.IsPremiumUser() ? "Paying" : "Regular"; 

		int launchesBeforeAds=3;
		if(FetchSettings.GetInstance!=null){
			launchesBeforeAds = FetchSettings.GetInstance.GetSetting(3, new string[]{"AdProfiles",sourceType,"launchesBeforeAds"});
		}

		int numLaunchesPrevious = KeychainPrefs.GetInt (LaunchCountKey, 0);
		KeychainPrefs.Save ();

		if (numLaunchesPrevious <= launchesBeforeAds)
			Debug.LogError ("not enough launches for ads, have " + numLaunchesPrevious + " need " + launchesBeforeAds);

		return numLaunchesPrevious > launchesBeforeAds;
	}

	/// <summary>
	/// Without any recorded view this is true. Otherwise more than the profile's timeBetweenAds
	/// (default 59 s) of real time must have passed since the last view.
	/// </summary>
	bool EnoughTimeBetweenAds()
	{
		if (!lastAdView.HasValue)
		{
			Debug.Log (" last ad view has no value, so enough time is true");
			return true;
		}


		string sourceType =  Yerdy.IsPremiumUser() ? "Paying" : "Regular"; 

		float timeBetweenAds = FetchSettings.GetInstance.GetSetting(59.0f, new string[]{"AdProfiles",sourceType,"timeBetweenAds"});
		return Mathf.Abs(Time.realtimeSinceStartup - lastAdView.Value) > timeBetweenAds;
	}

	/// <summary>
	/// Example: with the default of 1, the second game over in a session is the first eligible.
	/// </summary>
	bool EnoughSessionRunsForAds()
	{
		string sourceType =  Yerdy.IsPremiumUser() ? "Paying" : "Regular"; 
		int runsBeforeAds = FetchSettings.GetInstance.GetSetting(1, new string[]{"AdProfiles",sourceType,"runsBeforeAds"});
		// A session-run count above the fetched runsBeforeAds value, 1 by default, is required.
		return runsThisSession > runsBeforeAds;
	}

	/// <summary>
	/// Returns true once at least the profile's minimum run time (default 30 s) of real time has
	/// passed since runStartTime.
	/// </summary>
	bool HasPlayedRecently()
	{
		string sourceType =  Yerdy.IsPremiumUser() ? "Paying" : "Regular"; 
		float minimumRunModeTime = FetchSettings.GetInstance.GetSetting(30.0f, new string[]{"AdProfiles",sourceType,"mininumRunTimeForAds"});
		if( Mathf.Abs(Time.realtimeSinceStartup - runStartTime) < minimumRunModeTime ) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// The conditions short-circuit in order, so later checks and their logging run only if earlier
	/// ones pass; a no-ads purchase blocks the launch ad.
	/// </summary>
	public bool ShouldShowLaunchAd()
	{
	    return EnoughTimeBetweenAds()
		    && EnoughSessionRunsForAds()
		    && EnoughLaunchesForAds()
		    && !InventoryManager.instance.IsNoAdsPurchased()
		    ;

	}

	/// <summary>
	/// The placement test comes first, so the other gates run only when the remote placement is
	/// After.
	/// </summary>
	public bool ShouldShowGameOverAdAfterGameOver() {
		return GameValues.adsPlacement == GameValues.GameOverAdsPlacement.After
			&&  EnoughTimeBetweenAds()
				&& EnoughSessionRunsForAds()
				&& EnoughLaunchesForAds()
				&& !InventoryManager.instance.IsNoAdsPurchased()
				&& HasPlayedRecently();
	}

	/// <summary>
	/// The log line evaluates every condition once more for diagnostics. The result adds a ready
	/// interstitial to the usual gates and does not check the placement setting.
	/// </summary>
	public bool ShouldShowGameOverAdBeforeGameOver() {
		UnityEngine.Debug.Log(	"Should show ads after game over?" 
		                      + "\n  enough time between ads: " + EnoughTimeBetweenAds()
		                      + "\n  EnoughSessionRunsForAds: " + EnoughSessionRunsForAds()
		                      + "\n  EnoughLaunchesForAds: " + EnoughLaunchesForAds()
		                      + "\n  !InventoryManager.instance.IsNoAdsPurchased: " + !InventoryManager.instance.IsNoAdsPurchased()
		                      + "\n  interstitial available: " + BrinerexAdsManager.Instance.HasInterstitial()
		                      + "\n  HasPlayedRecently: " + HasPlayedRecently()
		                      );
		return 
			 EnoughTimeBetweenAds()
				&& EnoughSessionRunsForAds()
				&& EnoughLaunchesForAds()
				&& !InventoryManager.instance.IsNoAdsPurchased()
				&& BrinerexAdsManager.Instance.HasInterstitial()
				&& HasPlayedRecently();
	}

	public void KeyboardPause() {
	}


	/// <summary>
	/// Null until some GameHud's Awake has run.
	/// </summary>
	public static GameHud GetInstance { 
		get {
			return myInstance;
		}
	}
}
