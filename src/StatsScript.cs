/*
 * Fills the stats panel from values stored in keychain prefs and wires buttons for a platform
 * leaderboard, the currency store and a social leaderboard. Start runs as a coroutine: it wires
 * the delegates, waits one frame and then deactivates its own GameObject, so the panel starts
 * hidden even though Awake switched contentsPanel on. StatsButtons calls UpdateStats before
 * bringing the panel in.
 */
using UnityEngine;
using System.Collections;

public class StatsScript : MonoBehaviour 
{
	private float hiScore;
	private float earnedRings;
	private int bestDist;
	
	public GameObject contentsPanel;
	public SpriteText hiScoreText;
	public SpriteText earnedRingsText;
	public SpriteText bestDistText;
	public SpriteText totalCoinsText;
	public SpriteText totalDistanceText;
	public SpriteText totalGamesCount;
	public SpriteText multiplierText;
	public UIButton moreGemsButton;
	public SpriteText gemsCountText;
	public StorePopupManager inAppStore;
	
	private float totalCoins;
	private int totalDistance;
	private int gameCount;

	
	public UIBistateInteractivePanel statsPanel;
	
	public UIButton gcButton;
	public UIButton agcButton;

    public UIButton fbLeaderboardButton;
	
	void Awake()
	{
		contentsPanel.SetActive(true);
	}
	
	// Use this for initialization
	IEnumerator Start () 
	{
		// gcButton is always hidden. agcButton is wired and shown only when the app platform
		// string contains the checked text, both here and in UpdateStats.
		if (gcButton)
		{
			gcButton.gameObject.SetActiveRecursively(false);
		}
		
		if (agcButton)
		{
			agcButton.gameObject.SetActiveRecursively(false);
			
			if (GameConstants.app_platform.Contains("Amazon"))
			{
				agcButton.AddInputDelegate(GC);
				agcButton.gameObject.SetActiveRecursively(true);
			}
		}
	
		if (moreGemsButton)
		{
			moreGemsButton.AddInputDelegate(MoreGemsButtonDelegate);
		}
		
		if (gemsCountText)
		{
			InventoryManager.instance.RegisterConsumableText(InventoryManager.ComsumableType.Coins, gemsCountText);
		}

        if (fbLeaderboardButton)
        {
            fbLeaderboardButton.AddInputDelegate(FBLeaderboardDelegate);
        }

        yield return null;

		// Deactivation waits one frame after setup rather than happening during it.
		this.gameObject.SetActive(false);
	}
	
	void GC(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			GameHud.GetInstance.PlayButtonSound();
			
			StatsTracking.logEvent("Game Center", "Origin", "Stats");
			StatsTracking.CommitLogTransaction();
			
			if (GameConstants.app_platform.Contains("Amazon"))
			{
				GameCircle.showLeaderboardsOverlay();
			}
		}
	}
	
	public void UpdateStats () 
	{
		if (gcButton)
		{
			gcButton.gameObject.SetActiveRecursively(false);
		}
		
		if (agcButton)
		{
			agcButton.gameObject.SetActiveRecursively(false);
			
			if (GameConstants.app_platform.Contains("Amazon"))
			{
				agcButton.gameObject.SetActiveRecursively(true);
			}
		}
		
		Color gemsColor = new Color(0.19215687f, 0.65882355f, 1f, 1f);

		// The multiplier is the completed achievement count plus 10, so 5 completed achievements
		// shows "15*".
		multiplierText.Text = (AchievementsManager.instance.GetCompletedAchievementCount() + 10).ToString() + "*";
		
		earnedRings = KeychainPrefs.GetInt("roundRings");
		hiScore = KeychainPrefs.GetFloat("bestScore");
		bestDist = KeychainPrefs.GetInt("bestDistance");
		gameCount = KeychainPrefs.GetInt("gameCount");
		totalDistance = KeychainPrefs.GetInt("totalDistance");
		totalCoins = KeychainPrefs.GetFloat("totalCollected");
		
		hiScoreText.Text = hiScore.ToString();
		// The color's string form is concatenated ahead of the number in both collected-value
		// texts.
		earnedRingsText.Text = ">  " + gemsColor + earnedRings.ToString();
		bestDistText.Text = bestDist + "<";
		totalCoinsText.Text = ">  " + gemsColor + totalCoins.ToString();
		totalDistanceText.Text = totalDistance + "<";
		totalGamesCount.Text = gameCount.ToString();
	}
	
	void MoreGemsButtonDelegate(ref POINTER_INFO pointer)
	{
		// These handlers react to PRESS, not TAP as the other buttons here do.
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.PRESS)
		{
			inAppStore.Activate("Stats Page", StoreManager.CategoryType.InAppCurrency);
			GameHud.GetInstance.PlayButtonSound();
		}
	}

    void FBLeaderboardDelegate(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.PRESS)
		{
            // When not connected, only the connect prompt appears, with an empty success callback,
            // so the leaderboard does not open on this press.
            if (!SocialManager.instance.IsConnectedToFB())
            {
                SocialManager.instance.PromptFbConnect(new SocialManager.FbConnectSuccess(delegate()
                {
                }));
            }
            else
            {
			    GameHud.GetInstance.FBLeaderboardActivate();
            }
            GameHud.GetInstance.PlayButtonSound();
        }
	}
}
