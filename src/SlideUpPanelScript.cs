using UnityEngine;

/// <summary>
/// A popup panel that slides in over the game. SetPanelActive shows panelParentRoot (and its clippingCamera), slides it
/// in from offscreenX to where it sits, routes the Android back button to BackButtonClicked, then runs the
/// subclass hooks and onFinishedLoading. Deactivate (or the back button) closes it and gives the back button back.
/// </summary>
public class SlideUpPanelScript : MonoBehaviour
{
	public delegate void PanelDelegate();

	public GameObject panelParentRoot;
	public GameObject clippingCamera;
	public GenericDialog dialog;
	// The panel's own close button, if it has one.
	public UIButton backButton;
	public float slideTime = 0.25f;

	// Called after the panel closes through its back button.
	public PanelDelegate backClickedDel;
	public PanelDelegate onFinishedLoading;
	public PanelDelegate playButtonSoundDel;

	public bool popupIsActive = false;

	private AndroidBackButtonSupport.BackButtonDelegate previousBackHandler;
	private Vector3 restPosition;
	private bool restPositionKnown;
	private bool backButtonHooked;
	private Vector3 slideFrom;
	private float slideStart;
	private bool sliding;

	void Start()
	{
		if (!popupIsActive && panelParentRoot != null) {
			panelParentRoot.SetActive(false);
		}
		DoStart();
	}

	void Update()
	{
		if (!sliding) {
			return;
		}
		// Real time, so a panel opened while the game is paused slides as well.
		float t = slideTime > 0f ? Mathf.Clamp01((Time.realtimeSinceStartup - slideStart) / slideTime) : 1f;
		panelParentRoot.transform.localPosition = Vector3.Lerp(slideFrom, restPosition, t);
		sliding = t < 1f;
	}

	/// <summary>
	/// Set-up after the panel has been hidden on its first frame.
	/// </summary>
	protected void DoStart()
	{
		RememberRestPosition();
		if (!popupIsActive && clippingCamera != null) {
			clippingCamera.SetActive(false);
		}
		if (backButton != null && !backButtonHooked) {
			backButton.AddInputDelegate(BackButtonDelegate);
			backButtonHooked = true;
		}
	}

	public void SetPanelActive(float offscreenX)
	{
		RememberRestPosition();

		AndroidBackButtonSupport.BackButtonDelegate ownHandler = BackButtonClicked;
		if (AndroidBackButtonSupport.BackButtonPressed != ownHandler) {
			previousBackHandler = AndroidBackButtonSupport.BackButtonPressed;
		}
		AndroidBackButtonSupport.BackButtonPressed = ownHandler;
		popupIsActive = true;

		if (clippingCamera != null) {
			clippingCamera.SetActive(true);
		}
		if (panelParentRoot != null) {
			panelParentRoot.SetActive(true);
			slideFrom = restPosition + new Vector3(offscreenX, 0f, 0f);
			panelParentRoot.transform.localPosition = slideFrom;
			slideStart = Time.realtimeSinceStartup;
			sliding = true;
		}

		CheckButtonsForAvailability();
		PostActivateHook();
		if (onFinishedLoading != null) {
			onFinishedLoading();
		}
	}

	public void Deactivate()
	{
		if (!popupIsActive) {
			return;
		}
		CleanupOnClose();
		popupIsActive = false;

		// The back button goes back to whoever had it, unless someone has taken it since.
		AndroidBackButtonSupport.BackButtonDelegate ownHandler = BackButtonClicked;
		if (AndroidBackButtonSupport.BackButtonPressed == ownHandler) {
			AndroidBackButtonSupport.BackButtonPressed = previousBackHandler;
		}
		previousBackHandler = null;

		if (panelParentRoot != null) {
			sliding = false;
			panelParentRoot.transform.localPosition = restPosition;
			panelParentRoot.SetActive(false);
		}
		if (clippingCamera != null) {
			clippingCamera.SetActive(false);
		}
	}

	public void BackButtonClicked()
	{
		if (!popupIsActive) {
			return;
		}
		if (playButtonSoundDel != null) {
			playButtonSoundDel();
		}
		PanelDelegate afterClose = backClickedDel;
		Deactivate();
		if (afterClose != null) {
			afterClose();
		}
	}

	// Hooks for subclasses: the first two run as the panel opens, CleanupOnClose as it closes.
	protected virtual void PostActivateHook()
	{
	}

	protected virtual void CheckButtonsForAvailability()
	{
	}

	protected virtual void CleanupOnClose()
	{
	}

	private void BackButtonDelegate(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE) {
			BackButtonClicked();
		}
	}

	private void RememberRestPosition()
	{
		if (!restPositionKnown && panelParentRoot != null) {
			restPosition = panelParentRoot.transform.localPosition;
			restPositionKnown = true;
		}
	}
}
