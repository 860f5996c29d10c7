using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The friends' leaderboard panel: one FBLeaderboardListItem row per score, the run's score, and
/// while not connected to Facebook the connect button and its text. Opened from game over it
/// closes to the main menu; opened from the stats screen it closes back to it.
/// </summary>
public class FBLeaderboard : MonoBehaviour
{
	public UIScrollList list;
	public UIListItemContainer listItemObj;

	public SpriteText runScoreText;
	public UIButton closeButton;
	public UIButton connectButton;
	public SpriteText connectText;

	[HideInInspector]
	public bool isShowing = false;

	private const string CONNECT_TEXT = "Connect to Facebook to see your friends' scores!";

	private long? shownRunScore;
	private bool delegatesAdded = false;

	void Awake()
	{
		AddDelegates();
	}

	void AddDelegates()
	{
		if (delegatesAdded)
		{
			return;
		}
		delegatesAdded = true;
		closeButton.AddInputDelegate(CloseDelegate);
		connectButton.AddInputDelegate(ConnectDelegate);
	}

	/// <summary>
	/// Shows the given scores; without them, the friends' scores with the run's score (or the best
	/// kept on the device) as the player's own. runScore is set when opened from game over.
	/// </summary>
	public void Activate(List<FBScore> scores, long? runScore)
	{
		AddDelegates();
		shownRunScore = runScore;

		FBScoreManager scoreManager = SocialManager.instance.scoreManager;
		if (scores == null)
		{
			scores = scoreManager.BuildPresentableScoreList(runScore.HasValue ? runScore.Value : scoreManager.BestScore);
		}

		list.ClearList(true);
		if (listItemObj.GetComponent<FBLeaderboardListItem>() == null)
		{
			// Every row relies on the FBLeaderboardListItem of the row template.
			UtilScript.LogError("[FBLeaderboard] The row template has no FBLeaderboardListItem, no rows shown");
			scores = new List<FBScore>();
		}
		int place = 0;
		foreach (FBScore score in scores)
		{
			// Only rows with a score get a place, so 1 to 3 mark the top three scores.
			if (score.score.HasValue)
			{
				place++;
			}
			UIListItemContainer row = (UIListItemContainer)Object.Instantiate(listItemObj);
			row.gameObject.SetActive(true);
			FBLeaderboardListItem item = row.GetComponent<FBLeaderboardListItem>();
			item.PopulateFields(score, score.score.HasValue ? place : 0);
			list.AddItem(row);
		}

		runScoreText.gameObject.SetActive(runScore.HasValue);
		if (runScore.HasValue)
		{
			runScoreText.Text = runScore.Value.ToString();
		}

		bool connected = SocialManager.instance.IsConnectedToFB();
		connectButton.gameObject.SetActive(!connected);
		connectText.gameObject.SetActive(!connected);
		connectText.Text = CONNECT_TEXT;

		gameObject.SetActive(true);
		isShowing = true;
	}

	void ConnectDelegate(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			GameHud.GetInstance.PlayButtonSound();
			// A successful connect shows the board again, now with the friends' scores.
			SocialManager.instance.PromptFbConnect(ShowAgain);
		}
	}

	void ShowAgain()
	{
		Activate(null, shownRunScore);
	}

	void CloseDelegate(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			GameHud.GetInstance.PlayButtonSound();
			Close();
		}
	}

	void Close()
	{
		list.ClearList(true);
		gameObject.SetActive(false);
		isShowing = false;

		// Game over's Home opened the board in place of the main menu, so closing goes on to it.
		if (shownRunScore.HasValue)
		{
			GameHud.GetInstance.GoToMainMenu(true);
		}
	}
}
