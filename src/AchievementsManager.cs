/*
 * Tracks achievement progress and shows it in a sliding panel. Achievement assets are loaded from
 * Resources once and keyed by code. Each one keeps a running event count in KeychainPrefs under
 * code plus ".c", and a whole percent under the bare code. CheckAchievement and the Increment and
 * Report methods update the count, and ReportToGameCenter turns it into a percent, grants rewards
 * and badges the first time 100 is reached, and on the "Amazon" platform queues entries that
 * CommitReporting later sends to GameCircle in one JSON batch. SetAchievementActive opens or
 * closes the panel, and a delayed coroutine finishes each close.
 */
using UnityEngine;
using System;
using MiniJSON;
using System.Collections;
using System.Collections.Generic;
using P31;

public class AchievementsManager : MonoBehaviour
{	
	/// <summary>
	/// With the greater-than check in ConnectAGC this allows five scheduled inits, at 2, 4, 8, 16
	/// and 32 seconds.
	/// </summary>
	private const int AGC_CONNECT_ATTEMPTS = 4;

	private bool debug = false;
	
	[HideInInspector]
	public Dictionary<string, Achievement> codeToAchievement = new Dictionary<string, Achievement>();
	public AbstractItemsList scrollListObject = null;
	
	public GameObject darkBg = null;
	public SpriteText titleText = null;
	public SpriteText gemCount = null;
	public UIButton moreGemsButton = null;
	
	public UIButton gameCenterButton = null;
	public UIButton gameCircleButton = null;
		
	public delegate void OnBackClicked();
	/// <summary>
	/// Invoked by FlagAchievementsInactive once a close has finished; DismissFromGameOver clears it
	/// first, so closing over game over never calls it.
	/// </summary>
	public OnBackClicked backClickDelegate;
	
	public UIButton backButton = null;
	
	public GameObject panelParent = null;
	
	public GenericDialog dialog = null;
	/// <summary>
	/// Static, so other scripts can read it; set on open and cleared only when the delayed close
	/// coroutine ends.
	/// </summary>
	public static bool achievementsIsActive = false;
	
	/// <summary>
	/// Holds "A-OK" once GameCircle reports ready, otherwise the last state string from the
	/// not-ready event.
	/// </summary>
	private string agcConnectState = String.Empty;
	private int agcConnectAttempt = 0;
	
	/// <summary>
	/// A second copy destroys itself, so instance always points at the first manager awakened.
	/// </summary>
	void Awake()
	{
		if (instance != null) {
			Destroy(gameObject);
			return;
		}

		instance = this;
		
		// Start turns the panel off again one frame later.
		panelParent.SetActive(true); //We have to explicitly turn on our children for the NGUI button delegates to be registered
		clippingCamera.SetActive(false);
		
		if (backButton)
		{
			backButton.AddInputDelegate(BackButtonDelegate);
		}

		// GameCircle events and the batch list are only set up when the platform string contains
		// "Amazon".
		if(gameCircleButton && GameConstants.app_platform.Contains("Amazon")) {
			gameCircleButton.AddInputDelegate(GCircleButtonDelegate);
			
			GameCircleManager.updateAchievementSucceededEvent += reportAchievementSucceeded;
			GameCircleManager.updateAchievementFailedEvent += reportAchievementFailed;
			GameCircleManager.serviceReadyEvent += reportServiceReady;
			GameCircleManager.serviceNotReadyEvent += reportServiceNotReady;
			
			ConnectAGC();
			

			androidAchievementBatch = new List<object>();
		}
			
		enableGameServicesButtons();
		
		LoadAchievements();
		myTransition = GetComponent<PanelTransitionUtil>();
	}

	/// <summary>
	/// Hides both service buttons, then shows the GameCircle one again only on Amazon.
	/// </summary>
	private void enableGameServicesButtons()
	{
		if (gameCenterButton)
		{
			gameCenterButton.gameObject.SetActiveRecursively(false);
		}
		if(gameCircleButton) {
			gameCircleButton.gameObject.SetActiveRecursively(false);
			if(GameConstants.app_platform.Contains("Amazon")) {
				gameCircleButton.gameObject.SetActiveRecursively(true);
			}
		}		
	}
	
	//I Use this for initialization
	IEnumerator Start() 
	{
		if (moreGemsButton)
		{
			moreGemsButton.AddInputDelegate(MoreGemsButtonDelegate);
		}
		
		if(gemCount && gemCount != null)
		{
			// Shows the Coins consumable, and UpdateGems is registered to keep the label current
			// as that count changes.
			gemCount.Text = InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Coins).ToString();
			InventoryManager.instance.AddConsumableChangeDelegate(this.UpdateGems);
		}
		
		// The one-frame wait keeps the panel active long enough for its buttons to register before
		// it is hidden.
		yield return null;
		
		panelParent.SetActive(false);
	}
	
	public void UpdateGems()
	{
		if(gemCount != null)
		{
			gemCount.Text = InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Coins).ToString();
		}
	}

	/// <summary>
	/// Each call schedules AGCInit with a delay of 2 to the power of the attempt number, such as 2
	/// seconds for attempt 1 and 8 for attempt 3, and stops once the attempt count passes the
	/// limit.
	/// </summary>
	private void ConnectAGC() {
		if(agcConnectAttempt > AGC_CONNECT_ATTEMPTS) {
			return;
		}
		
		agcConnectAttempt++;
		
		// Invoke looks the method up by name, so renaming AGCInit silently stops the connection.
		Invoke("AGCInit", Mathf.Pow(2.0f, agcConnectAttempt));
	}
	
	private void AGCInit() {
		GameCircle.init( false, true, true, false);
	}
	
	public void reportServiceNotReady(string state) {
		UtilScript.Log("Report AGC NOT ready:" + state);
		
		agcConnectState = state;
		
		// Each not-ready report schedules the next, longer retry until the attempts run out.
		ConnectAGC();
	}
	
	public void reportServiceReady() {
		UtilScript.Log("Report AGC ready");
		
		agcConnectState = "A-OK";
	}
	
	public void reportAchievementSucceeded() {
		UtilScript.Log("Report achievement succeeded");
	}
	
	public void reportAchievementFailed(string err) {
		UtilScript.Log("Report achievement failed:" + err);
	}
	
	public bool IsAGCConnected() {
		return "A-OK" == agcConnectState;
	}
	
	
	private void LoadAchievements()
	{
		// just retrieve all of the Achievements from our resource folder.
		UnityEngine.Object[] loaded = Resources.LoadAll("Achievements", typeof(Achievement));
		foreach (UnityEngine.Object o in loaded)
		{
			Achievement achieve = ((Achievement)o);
			// The asset's code becomes the key used for every KeychainPrefs entry of that
			// achievement.
			codeToAchievement.Add(achieve.code, achieve);
		}
	}
	
	/// <summary>
	/// Counts achievements whose stored event count has reached their target, judged from counts
	/// and not from stored percents.
	/// </summary>
	public int GetCompletedAchievementCount()
	{
		int count = 0;
		
		foreach(Achievement achievementData in codeToAchievement.Values)
		{
			int curAchCount = KeychainPrefs.GetInt(achievementData.code + countSuffix);
			
			if(curAchCount >= achievementData.targetEventCount)
			{
				count++;
			}
		}
		
		return count;
	}
	private bool calledFromMenu = false;
	
	StoreItem lastUnlockedStoreItem = null;
	
	PanelTransitionUtil myTransition = null;
	
	/// <summary>
	/// A null list opens the plain progress view, and a list opens the earned-after-game-over view,
	/// which changes how the back button dismisses it.
	/// </summary>
	public void SetAchievementActive(bool active, List<int> achievementsCompleted = null)
	{
		bool usingTransition = true;
		
		//If achievementsCompleted is not null, we are displaying the ach. earned screen from gameover
		if(achievementsCompleted == null)
		{
			darkBg.SetActive(false);
			titleText.gameObject.SetActive(true);
			titleText.Text = "ACHIEVEMENTS PROGRESS";
			showingOverGameOver = false;
		}
		else
		{
			{
				darkBg.SetActive(true);
				titleText.gameObject.SetActive(true);
				showingOverGameOver = true;
				titleText.Text = "ACHIEVEMENTS EARNED";
			}
		}
		
		EZAnimation.EASING_TYPE easing = EZAnimation.EASING_TYPE.Linear;
		EZAnimation.Interpolator interp = EZAnimation.GetInterpolator(easing);
				
		if(active)
		{
			// A close just before would otherwise turn the reopened panel off.
			StopCoroutine("FlagAchievementsInactive");
			panelParent.SetActive(true);
			clippingCamera.SetActive(true);
			
			enableGameServicesButtons();
			
			// Routes the Android back key through the same handler as the on-screen button.
			AndroidBackButtonSupport.BackButtonPressed = BackButtonClicked;
			
			if(achievementsCompleted != null)
			{
				scrollListObject.LoadListItems(achievementsCompleted);
			}
			else
			{
				scrollListObject.LoadListItems();
			}
			
			achievementsIsActive = true;
			
			if(usingTransition)
			{
				myTransition.BringIn();
			}
			else
			{
				gameObject.transform.localPosition = new Vector3(0,0,-3.75f);	
			}
		}
		else
		{
			GameHud.GetInstance.BringMainMenuBackIn();
			scrollListObject.UnloadListItems();
			
			myTransition.DismissLeftUp();
			// The coroutine is started by name so StopCoroutine in the open branch can cancel it;
			// it waits 1.5 times the transition time so the slide-out finishes before the panel
			// turns off.
			StartCoroutine("FlagAchievementsInactive", myTransition.transitionTime * 1.5f);
		}
	}
	
	private void DismissFromGameOver()
	{
		scrollListObject.UnloadListItems();
		myTransition.DismissLeftUp();
		backClickDelegate = null;
		StartCoroutine("FlagAchievementsInactive", myTransition.transitionTime * 1.5f);
	}
	
	IEnumerator FlagAchievementsInactive(float timeToWait)
	{
		yield return new WaitForSeconds(timeToWait);
		
		// Deactivation happens only here, after the wait, so the panel stays visible while it
		// slides away.
		panelParent.SetActive(false);
		clippingCamera.SetActive(false);
		
		achievementsIsActive = false;
		
		if(backClickDelegate != null)
		{
			backClickDelegate();
		}
	}

	
	private void BackButtonDelegate(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.PRESS)
		{
			BackButtonClicked();
		}
	}
	
	private void BackButtonClicked()
	{
		// The game-over view closes without returning to the main menu or playing the click sound.
		if(showingOverGameOver)
		{
			DismissFromGameOver();
			return;
		}
		
		// Read before SetAchievementActive runs, so the store close below follows the state at the
		// moment of the click.
		bool dockClick = calledFromMenu; //clicked from main menu screen

		SetAchievementActive(false); //false means dismiss panel

		GameHud.GetInstance.PlayButtonSound();
		
		if (dockClick)
			GameHud.GetInstance.CloseStore( false);
		
		GameHud.GetInstance.GoToMainMenu(false);
	}
	
	private void MoreGemsButtonDelegate(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.PRESS)
		{
			if (GameHud.GetInstance.inAppStorePopup)
				GameHud.GetInstance.inAppStorePopup.Activate("Achievements", StoreManager.CategoryType.InAppCurrency);
		
			GameHud.GetInstance.PlayButtonSound();
		}
	}
	
	private void GCircleButtonDelegate(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.PRESS)
		{
			GameHud.GetInstance.PlayButtonSound();
			
			StatsTracking.logEvent("Game Center", "Origin", "Achievements");
			StatsTracking.CommitLogTransaction();
			YerdyHandler.Instance.LogFeature("Achievments Screen");
			
			GameCircle.showAchievementsOverlay();
		}
	}
	
	/// <summary>
	/// Returns null for an unknown code instead of throwing.
	/// </summary>
	public Achievement AchievementForCode(string code) 
	{
		if(codeToAchievement.ContainsKey(code))
		{
			return codeToAchievement[code];
		}
		
		return null;		
	}
	
	/// <summary>
	/// Returns the live dictionary, so any change a caller makes also changes lookups here.
	/// </summary>
	public Dictionary<string, Achievement> GetCodeToAchievementsDict()
	{
		return codeToAchievement;	
	}
	
	/// <summary>
	/// With externalCount true, count is taken as the full total and nothing is stored; with false
	/// it is added to the stored count, so stored 3 plus count 2 with a target of 10 gives 5,
	/// reports 0.5 (50%) and saves 5.
	/// </summary>
	public void CheckAchievement(Achievement details, int count, bool externalCount)
    {
		int totalCount = count;
		
		if(externalCount == false)
		{
			int storedCount = 0;
			
			if(KeychainPrefs.HasKey(details.code + countSuffix))
			{
				storedCount = KeychainPrefs.GetInt(details.code + countSuffix);	
			}
			
			storedCount += count;
			
			totalCount = storedCount;
		}
		
		if(debug)
		Debug.LogError("[AM] -Checking achievement: " + details.code + ", has " + totalCount + ", needs " + details.targetEventCount);
			
		if(totalCount >= details.targetEventCount)
		{
			if(debug)
			Debug.LogError("[AM] - report completion to game center");
			ReportToGameCenter(details, 1.0f);
		}
		else
		{
			if(debug)
			Debug.LogError("[AM] - reporting partial achievement to game center");
			// A partial report still goes through ReportToGameCenter, so the stored percent and
			// the Amazon batch follow each step.
			ReportToGameCenter(details, (float)totalCount/(float)details.targetEventCount);
		}
		
		if(externalCount == false)
		{
			// The count is saved after reporting, so the completion check inside
			// ReportToGameCenter compares against the old percent, not the new count.
			KeychainPrefs.SetInt(details.code + countSuffix, totalCount);
		}
	}
	
	public void CheckAchievement(string achievementCode, int count, bool externalCount)
	{
		if(codeToAchievement.ContainsKey(achievementCode))
		{
			CheckAchievement( AchievementForCode(achievementCode), count, externalCount);
		}
		else
		{
			UtilScript.LogError("Attempting to check achievement on invalid achievement code: " + achievementCode);
		}
	}
	
	/// <summary>
	/// Returns false for unknown codes and already complete ones; otherwise it adds one event and
	/// returns true, whether or not that one event completes it.
	/// </summary>
	public bool ReportAchievementComplete(string achievementCode)
	{
		float achPct = 0;
		
		if(codeToAchievement.ContainsKey(achievementCode))
		{
			if(KeychainPrefs.HasKey(achievementCode))
			{
				achPct = KeychainPrefs.GetFloat(achievementCode);
			}
			
			if(achPct >= 100.0f)
			{
				return false;
			}
			else
			{
				CheckAchievement( AchievementForCode(achievementCode), 1, false);
				YerdyHandler.Instance.LogFeature("Achievment Completed");
				
				return true;
			}
		}
		else
		{
			UtilScript.LogError("Attempting to report achievement complete on invalid achievement code: " + achievementCode);
			return false;
		}
	}
	
	public void IncrementAchievementCount(Achievement details, int amountToIncrement)
    {
		CheckAchievement(details, amountToIncrement, false);
	}
	
	/// <summary>
	/// Returns true only for the call that takes the achievement to 100: with target 10 and 9
	/// stored, adding 1 returns true, and the next call returns false at the first percent check.
	/// </summary>
	public bool IncrementAchievementCount(string code, int amountToIncrement)
	{
		string achCode = code;
		float achPct = 0.0f;
		
		if(codeToAchievement.ContainsKey(achCode))
		{
			if(KeychainPrefs.HasKey(achCode))
			{
				achPct = KeychainPrefs.GetFloat(achCode);
			}
			
			if(achPct >= 100.0f)
			{
				return false;	
			}
			
			IncrementAchievementCount(codeToAchievement[achCode], amountToIncrement);
			
			if(KeychainPrefs.HasKey(achCode))
			{
				achPct = KeychainPrefs.GetFloat(achCode);
			}
				
			if(achPct >= 100.0f)
			{
				return true;
			}
		}
		else
		{
			UtilScript.LogError("Attempting to incrememnt achievement count on invalid achievement code: " + achCode);
		}
		
		return false;
	}
	
	public void UpdateAchievementProgress() 
	{
		StartCoroutine(UpdateGameCenterAsync());
	}
	
	/// <summary>
	/// Sends one report per achievement 0.1 seconds apart, then commits whatever was queued.
	/// </summary>
	IEnumerator UpdateGameCenterAsync() {
		foreach (Achievement achieve in codeToAchievement.Values)
		{
			ReportToGameCenter(achieve);
			yield return new WaitForSeconds(0.1f);
		}
		CommitReporting();
		yield break;
	}
	/// <summary>
	/// Recomputes progress from the stored count, such as 3 of 4 giving 0.75 and so 75.
	/// </summary>
	private void ReportToGameCenter(Achievement details) {
		int curCount = KeychainPrefs.GetInt(details.code + countSuffix);
		ReportToGameCenter(details, (float)curCount/(float)details.targetEventCount);
	}

	/// <summary>
	/// Only queues the score; it is sent by the next successful CommitReporting.
	/// </summary>
	public void ReportLeaderboard(string leaderboardId, long score) {
		Dictionary<string, object> s = new Dictionary<string, object>();

		s.Add("marker", "leaderboard");
		s.Add("leaderboardId", leaderboardId);
		s.Add("score", score);
	
		androidAchievementBatch.Add(s);
	}

	public void CommitReporting() {
		// Needs the platform to equal "Amazon" exactly and the service to be ready; otherwise the
		// batch is kept and grows until a later commit succeeds.
		if("Amazon" == GameConstants.app_platform && IsAGCConnected()) {
			string batchJson = Json.Serialize(androidAchievementBatch);

			using (var pluginClass = new AndroidJavaClass("com.brinerex.proxyprime31.GameCircleProxy")) {
				pluginClass.CallStatic("batchGameCircle", batchJson);
			}
			
			// A fresh list replaces the sent one so each entry goes out once.
			androidAchievementBatch = new List<object>();
		}

	}
	
	/// <summary>
	/// Takes the whole percent below and stores the result capped at 100. Examples: 7 of 9 gives 77, and
	/// 12 of 10 gives 120, stored and sent as 100.
	/// </summary>
	private void ReportToGameCenter(Achievement achievement, float prct)
	{	
		int achPct = Mathf.FloorToInt(prct*100.0f);
		
		float oldAchPct = 0;
		
		if(KeychainPrefs.HasKey(achievement.code))
		{
			oldAchPct = KeychainPrefs.GetFloat(achievement.code);
		}
		
		KeychainPrefs.SetFloat(achievement.code, (achPct >= 100) ? 100 : achPct);
		
		// Fires only on the first crossing, because the old stored percent is read before it is
		// overwritten with the new one.
		if(oldAchPct < 100 && achPct >= 100) //Achieved it!
		{
			BadgeUtility.AddNewAchievement(BadgeUtility.BadgeableItem.Achievement, achievement.code);
			string message = "Achievement completed:\n" + achievement.achievementName;
			
			// A direct rewardItem is granted here; without one, StoreManager is asked for an item
			// tied to this achievement, which is recorded but not granted here.
			if(achievement.rewardItem != null)
			{
				message = message + "\nReceived reward: " + achievement.rewardItem.productName;
				
				UtilScript.Log("Achievement completed: " + achievement.achievementName + ", giving reward: " + achievement.rewardItem.productName);
				
				InventoryManager.instance.AchievementComplete(achievement.rewardItem);
				// Kept for GetLastUnlockedItem, which hands it out once.
				lastUnlockedStoreItem = achievement.rewardItem;
				
				StatsTracking.logEvent("Achievement Unlock - " + lastUnlockedStoreItem.productName, "TotalSessionTime",
				                       StatsTracking.GetInstance.GetTotalSessionToDate());
				
			}
			else
			{				
				StoreItem tiedReward = StoreManager.instance.CheckForAchievementRewards(achievement);
				
				if(tiedReward)
				{
					lastUnlockedStoreItem = tiedReward;
					StatsTracking.logEvent("Achievement Unlock - " + tiedReward.productName, "TotalSessionTime",
				                       StatsTracking.GetInstance.GetTotalSessionToDate());
				}
			}
			
			StatsTracking.CommitLogTransaction();

		}

		if("Amazon" == GameConstants.app_platform) {
			Dictionary<string, object> s = new Dictionary<string, object>();
			
			s.Add("marker", "achievement");
			s.Add("achievementId", achievement.AmazonCode);
			// Progress sent uses the same cap as the stored percent.
			s.Add("progress", ((achPct >= 100) ? 100 : achPct));
			
			androidAchievementBatch.Add(s);
		}

		if ( Social.localUser.authenticated ) 
		{
			if(debug)
			Debug.Log("[AM] - Social.localUser is authenticated, report achievement.code " + achievement.code + " with percent: " + achPct);
							
			if(KeychainPrefs.HasKey(achievement.code + reportStateSuffix) && KeychainPrefs.GetInt(achievement.code + reportStateSuffix) >= 100.0f)
			{
				if(debug)
				Debug.Log("[AM] - Achievement " + achievement.code + " already successfully reported, not reporting to game center again");
			}
		}
		else 
		{
			if(debug)
			Debug.Log("[AM] - User not logged in to GameCenter, couldn't report " + achievement.code);
		}
		
	}
	
	/// <summary>
	/// Returns the last reward and clears it, so a second call returns null until another unlock.
	/// </summary>
	public StoreItem GetLastUnlockedItem()
	{
		StoreItem retItem = lastUnlockedStoreItem;
		lastUnlockedStoreItem = null;

		return retItem;
	}
	
	/// <summary>
	/// Saves KeychainPrefs and ignores any exception the save throws.
	/// </summary>
	public void Destroy()
	{
		try
		{
			KeychainPrefs.Save();
		}
		catch (Exception)
		{}	
	}
	
	/// <summary>
	/// The suffixes keep the count key (code plus ".c") and the report-state key apart from the
	/// bare code, which holds the percent.
	/// </summary>
	private static string reportStateSuffix = ".rs";
	
	public static string newAchievementListKey = "achieve.newlist";
    private static string countSuffix = ".c";
	
	public static AchievementsManager instance;
	

	public GameCenterConnectScreen gameCenterScreen;
	
	public UnityEngine.GameObject clippingCamera;
	
	private bool showingOverGameOver;

	
	/// <summary>
	/// Queued GameCircle entries, each a dictionary whose "marker" says whether it is an
	/// achievement or a leaderboard score.
	/// </summary>
	public List<object> androidAchievementBatch;

}
