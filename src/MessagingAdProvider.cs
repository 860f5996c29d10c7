/*
 * Game-over ad provider that runs pull messaging. RunAd marks the status Running, starts the
 * RunMessaging coroutine and returns true; the status turns Success once YerdyHandler's
 * RunPullMessaging coroutine completes. A timeout is read from the MessagingTimeout setting at
 * Start and again on each settings change, defaulting to 3 seconds.
 */
using UnityEngine;
using System.Collections;

public class MessagingAdProvider : GameOverAdProvider
{	
	private AdStatus currentStatus;
	private bool serviceResponded;
	
	private const float DEFAULT_TIMEOUT = 3f;
	private float timeout = DEFAULT_TIMEOUT;
	public const string LAUNCH_PLACEMENT = "launch";
	public const string GAME_OVER_PLACEMENT = "game_over";
	private string placement = LAUNCH_PLACEMENT;
	
	public string Placement {
		get { return placement; }
		set { placement = value; }
	}
	
	void Start()
	{
		FetchSettings.SettingsChangedEvent += SettingsChanged;
		timeout = DEFAULT_TIMEOUT;
		if (FetchSettings.GetInstance != null) {
			timeout = FetchSettings.GetInstance.GetSetting<float>(DEFAULT_TIMEOUT, "MessagingTimeout");
		}
	}
	
	void OnDestroy()
	{
		FetchSettings.SettingsChangedEvent -= SettingsChanged;
	}
	
	public override string GetAdTag()
	{
		return "Messaging";
	}
	
	public override AdStatus GetAdStatus()
	{
		return currentStatus;
	}
	
	public override bool RunAd()
	{
		currentStatus = AdStatus.Running;
		serviceResponded = false;
		
		StartCoroutine("RunMessaging");
		
		return true;
	}
	
	// Each time we get new settings, set timeout if we have timeout setting present
	private void SettingsChanged()
	{
		timeout = DEFAULT_TIMEOUT;
		if (FetchSettings.GetInstance != null) {
			timeout = FetchSettings.GetInstance.GetSetting<float>(DEFAULT_TIMEOUT, "MessagingTimeout");
		}
	}
	
	private void MessagingServiceFinished(bool hasMessage, bool error, string receivedPlacement)
	{
		serviceResponded = true;
	}
	
	private void MessageShown(string placement)
	{
		// Don't care about placement since we only have one, and it is pretty flexible
		
		if (currentStatus != AdStatus.Running)
			return;
	}
	
	private void MessageClosed(bool confirmed)
	{
		if (currentStatus != AdStatus.Running)
			return;
		
		// Only moves the status from Running to Success; calls that arrive after a run has
		// finished leave it alone.
		currentStatus = AdStatus.Success;
	}
	
	private IEnumerator RunMessaging()
	{
		currentStatus = AdStatus.Running;
		// Nested coroutine: execution resumes here only after RunPullMessaging has finished.
		yield return StartCoroutine(YerdyHandler.Instance.RunPullMessaging());
		currentStatus = AdStatus.Success;

	}
}
