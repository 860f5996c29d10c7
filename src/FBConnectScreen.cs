/*
 * Runs the Facebook connect panel. Awake registers the four button handlers. Activate fills in the
 * texts and shows the connect button when logged out, or the share and invite buttons when logged
 * in. Each handler plays the button sound, calls the social manager if needed, and hides the
 * panel.
 */
using UnityEngine;

public class FBConnectScreen : MonoBehaviour
{
	public UIButton closeButton;
	public UIButton connectButton;
	public UIButton shareButton;
	public UIButton inviteButton;

	public SpriteText titleText;
	public SpriteText rewardsText;

	// Use this for initialization
	void Awake ()
	{		
		closeButton.AddInputDelegate (CloseDelegate);
		connectButton.AddInputDelegate (ConnectDelegate);
		shareButton.AddInputDelegate (ShareDelegate);
		inviteButton.AddInputDelegate (InviteDelegate);
	}
	
	public void Activate (string msg, bool isLoggedIn)
	{
		titleText.Text = isLoggedIn?"CONNECTED TO" :"CONNECT TO";
		rewardsText.Text = msg;
		gameObject.SetActive (true);
		connectButton.gameObject.SetActive (!isLoggedIn);
		shareButton.gameObject.SetActive (isLoggedIn);
		inviteButton.gameObject.SetActive (isLoggedIn);
		}
	
	
	public void ConnectDelegate (ref POINTER_INFO pointer)
	{
		// Acts on PRESS, while the close button waits for TAP, so the login or post starts when
		// the finger goes down.
		if(pointer.evt == POINTER_INFO.INPUT_EVENT.PRESS){
			GameHud.GetInstance.PlayButtonSound ();
			SocialManager.instance.DoFacebookLoginOrPost ();
			gameObject.SetActive (false);
		}
	}

	public void ShareDelegate (ref POINTER_INFO pointer)
	{
		if(pointer.evt == POINTER_INFO.INPUT_EVENT.PRESS){
			GameHud.GetInstance.PlayButtonSound ();
			// Makes the same call as the connect button; only which button is visible depends on
			// the login state.
			SocialManager.instance.DoFacebookLoginOrPost ();
			gameObject.SetActive (false);
		}
	}

	public void InviteDelegate(ref POINTER_INFO pointer){
		if(pointer.evt == POINTER_INFO.INPUT_EVENT.PRESS){
			GameHud.GetInstance.PlayButtonSound ();
			SocialManager.instance.DoFacebookInvite ();
			gameObject.SetActive (false);
		}
	}

	public void CloseDelegate(ref POINTER_INFO ptr){
	if (ptr.evt== POINTER_INFO.INPUT_EVENT.TAP) {
			
			GameHud.GetInstance.PlayButtonSound ();
			gameObject.SetActive (false);
		}

		}
}
