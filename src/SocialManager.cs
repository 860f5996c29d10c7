using UnityEngine;
using System;

/// <summary>
/// The game's social layer over Facebook and Twitter: the connect prompt, login, posting, invites,
/// tweets and the friends' scores (scoreManager). Both are sign-in services and this build has no
/// SDK for either, so every login, post and tweet ends as cancelled and the game stays not
/// connected.
/// </summary>
public class SocialManager : MonoBehaviour
{
	public delegate void FbConnectSuccess();

	public static SocialManager instance;

	/// <summary>
	/// The connect screen the prompt shows; without one the prompt is a yes/no dialog.
	/// </summary>
	public FBConnectScreen connectScreen;

	public FBScoreManager scoreManager;

	private const string CONNECT_MESSAGE = "Connect to see how far your friends ran, on the track and on the leaderboard!";
	private const string SHARE_MESSAGE = "Share your run and invite your friends!";

	private bool fbConnected = false;
	private FbConnectSuccess pendingConnectSuccess;

	void Awake()
	{
		instance = this;
		scoreManager = new FBScoreManager(this);
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	public bool IsConnectedToFB()
	{
		return fbConnected;
	}

	/// <summary>
	/// Asks the player to connect (connected: offers sharing and invites); onSuccess runs once a
	/// login or post from that prompt succeeds.
	/// </summary>
	public void PromptFbConnect(FbConnectSuccess onSuccess)
	{
		pendingConnectSuccess = onSuccess;

		if (connectScreen != null)
		{
			connectScreen.Activate(fbConnected ? SHARE_MESSAGE : CONNECT_MESSAGE, fbConnected);
			return;
		}

		GenericDialog dialog = GetDialog();
		if (dialog == null)
		{
			UtilScript.LogError("[SocialManager] No connect screen or dialog to prompt with");
			return;
		}
		if (fbConnected)
		{
			dialog.ShowYesNo("Facebook", SHARE_MESSAGE, "Share", "Later", DoFacebookLoginOrPost, CancelPrompt);
		}
		else
		{
			dialog.ShowYesNo("Connect to Facebook", CONNECT_MESSAGE, "Connect", "Later", DoFacebookLoginOrPost, CancelPrompt);
		}
	}

	/// <summary>
	/// Posts the player's run when connected, otherwise logs in.
	/// </summary>
	public void DoFacebookLoginOrPost()
	{
		if (fbConnected)
		{
			FacebookPost();
		}
		else
		{
			FacebookLogin();
		}
	}

	public void DoFacebookInvite()
	{
		if (!fbConnected)
		{
			UtilScript.Log("[SocialManager] Facebook invite needs a login first");
			FacebookLogin();
			return;
		}
		UtilScript.Log("[SocialManager] Facebook invite cancelled: no Facebook SDK in this build");
	}

	public void DoFacebookLogout(Action onComplete)
	{
		fbConnected = false;
		pendingConnectSuccess = null;
		UtilScript.Log("[SocialManager] Logged out of Facebook");
		if (onComplete != null)
		{
			onComplete();
		}
	}

	/// <summary>
	/// onPosted runs only when the tweet was posted; with no Twitter sign-in it never is.
	/// </summary>
	public void DoTweet(Action onPosted)
	{
		UtilScript.Log("[SocialManager] Tweet cancelled: no Twitter sign-in in this build, not posted");
	}

	// Facebook sign-in: there is no Facebook SDK in this build, so every login ends as cancelled.
	private void FacebookLogin()
	{
		UtilScript.Log("[SocialManager] Facebook login cancelled: no Facebook SDK in this build, not connected");
		FacebookRequestDone(false);
	}

	private void FacebookPost()
	{
		UtilScript.Log("[SocialManager] Facebook post cancelled: no Facebook SDK in this build");
		FacebookRequestDone(false);
	}

	/// <summary>
	/// The end of a login or post: the callback of the prompt runs on success only, and is dropped
	/// either way.
	/// </summary>
	private void FacebookRequestDone(bool success)
	{
		FbConnectSuccess onSuccess = pendingConnectSuccess;
		pendingConnectSuccess = null;
		if (success && onSuccess != null)
		{
			onSuccess();
		}
	}

	private void CancelPrompt()
	{
		pendingConnectSuccess = null;
	}

	private GenericDialog GetDialog()
	{
		if (GameHud.GetInstance != null && GameHud.GetInstance.dialog != null)
		{
			return GameHud.GetInstance.dialog;
		}
		return GenericDialog.instance;
	}
}
