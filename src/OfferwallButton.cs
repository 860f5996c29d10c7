using UnityEngine;

public class OfferwallButton : MonoBehaviour
{
	private UIButton button;
	
	private void Awake()
	{
		// Hidden from the start. It shows only once RefreshVisibility finds something to offer.
		gameObject.SetActiveRecursively(false);
		
		button = GetComponent<UIButton>();
		button.AddInputDelegate(ButtonDelegate);
		// Subscribed here, since Start does not run while the button is hidden.
		OfferwallManager.AvailabilityChanged += OfferwallAvailabilityChanged;
		
		// Rechecks after 1.5 s, for availability that arrives after Start.
		Invoke("RefreshVisibility", 1.5f);
	}
		
	private void Start()
	{
		RefreshVisibility();
	}
	
	private void OnApplicationPause(bool paused)
	{
		RefreshVisibility();
	}
	
	private void OnDestroy()
	{
		OfferwallManager.AvailabilityChanged -= OfferwallAvailabilityChanged;
	}
	
	// For when game over script goes inactive and then re-activated
	private void OnEnable()
	{
		RefreshVisibility();	
	}

	private void OfferwallAvailabilityChanged(OfferwallManager.Availability availability)
	{
		RefreshVisibility();
	}
	
	private void RefreshVisibility()
	{
		bool show = false;
		
		// Shown only on the Google platform, and only when an offerwall or a video is available.
		if(GameConstants.app_platform == "Google"){
			show = BrinerexAdsManager.Instance.HasOfferwall() || BrinerexAdsManager.Instance.IsVideoAvailable();
		}
		
		gameObject.SetActiveRecursively(show);
		
		UtilScript.Log("[OfferwallButton] ON? " + show);
		
		// ugly: need to keep the UI in sync since includes the offerwall button
		if (GameOverScript.instance) {
			GameOverScript.instance.UpdateUpsellButtonPos();
		}
	}
	
	private void ButtonDelegate(ref POINTER_INFO pointer)
	{
		// Opens on tap, unlike the dialog buttons, which act on press.
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP) {
			GameHud.GetInstance.offerwallDialog.Show();
		}
	}
}
