/*
 * Popup listing the available offer types, offerwall and video, each on its own button. Show opens
 * the dialog only when at least one type is available. It then clears and hides every option
 * button and binds the available types to buttons in order. Pressing an option opens it through
 * BrinerexAdsManager, and Hide closes the dialog and brings the main menu back.
 */
using UnityEngine;

public class OfferwallDialog : MonoBehaviour
{
	/// <summary>
	/// TYPES and LABELS are parallel arrays: LABELS[i] names TYPES[i].
	/// </summary>
	public static readonly OfferwallManager.OfferType[] TYPES = new OfferwallManager.OfferType[] { OfferwallManager.OfferType.Offerwall, OfferwallManager.OfferType.Video };
	public static readonly string[] LABELS = new string[] { "Offers", "Videos" };
	
	
	public UIButton[] optionButtons;
	public SpriteText[] optionLabels;
	public UIButton cancelButton;
	
	private void Awake()
	{
		cancelButton.AddInputDelegate(CancelDelegate);
	}
	
	public void Show()
	{
		if(BrinerexAdsManager.Instance.IsVideoAvailable() || BrinerexAdsManager.Instance.HasOfferwall()){
			gameObject.SetActive(true);			
		}
		else{
			gameObject.SetActive(false);
			return;	
		}
		foreach (UIButton b in optionButtons) {
			// Removing both handlers first keeps repeated Show calls from stacking delegates on a
			// button.
			b.RemoveInputDelegate(OfferwallDelegate);
			b.RemoveInputDelegate(VideoDelegate);
			b.gameObject.SetActive(false);
		}
		
		// Available types are packed from button 0 with no gaps. Example: if only video is
		// available, button 0 gets VideoDelegate and the label Videos, and button 1 stays hidden.
		// If both are available, buttons 0 and 1 are used, so optionButtons and optionLabels need
		// at least two entries each.
		int currIndex = 0; // The index of the button we're actually going to use
		for(int i = 0; i < TYPES.Length; i++) {
			OfferwallManager.OfferType currType = TYPES[i];
			Debug.Log("[OFFERS] i = " + i + " type = " + currType);
			if ((currType == OfferwallManager.OfferType.Offerwall && BrinerexAdsManager.Instance.HasOfferwall()) || (currType == OfferwallManager.OfferType.Video && BrinerexAdsManager.Instance.IsVideoAvailable())) {
				if (currType == OfferwallManager.OfferType.Offerwall) {
					optionButtons[currIndex].AddInputDelegate(OfferwallDelegate);
				}
				else if (currType == OfferwallManager.OfferType.Video) {
					optionButtons[currIndex].AddInputDelegate(VideoDelegate);
				}
				
				optionButtons[currIndex].gameObject.SetActive(true);
				optionLabels[currIndex].Text = LABELS[i];
				currIndex += 1;
				Debug.Log("[OFFERS] button added");
			}
			else {
				Debug.Log("[OFFERS] button " + TYPES[i] + " NOT added");
			}
		}
		
		if (FetchSettings.GetInstance != null && FetchSettings.GetInstance.GetSetting<bool>(false, "hideOfferwallCloseButton")) {
			cancelButton.gameObject.SetActive(false);	
		}
	}
	
	
	private void OfferwallDelegate(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.PRESS) {
			GameHud.GetInstance.PlayButtonSound();
			BrinerexAdsManager.Instance.ShowOffers();
			this.Hide();
		}
	}
	
	private void VideoDelegate(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.PRESS) {
			BrinerexAdsManager.Instance.ShowVideo();
			this.Hide();
		}
	}
	
	private void CancelDelegate(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.PRESS) {
			GameHud.GetInstance.PlayButtonSound();
			this.Hide();
		}
	}
	
	public void Hide()
	{
		GameHud.GetInstance.BringMainMenuBackIn();
		gameObject.SetActive(false);
	}
}
