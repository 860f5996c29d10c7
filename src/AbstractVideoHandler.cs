using UnityEngine;

/// <summary>
/// Base for the rewarded-video networks: a handler is used only on a platform its network supports
/// and when its API keys are set.
/// </summary>
public abstract class AbstractVideoHandler : MonoBehaviour
{
	private string lastAvailability;

	public abstract bool SupportedOnCurrentPlatform { get; }
	public abstract bool ApiKeysConfigured { get; }

	public bool CanBeUsed
	{
		get { return SupportedOnCurrentPlatform && ApiKeysConfigured; }
	}

	public abstract void RequestVideo();
	public abstract bool HasVideos();
	public abstract void ShowVideo();

	/// <summary>
	/// Logs the availability message under the handler's name, only when it differs from the last
	/// one, so repeated polling does not flood the log.
	/// </summary>
	protected void LogAvailability(string message)
	{
		if (message == lastAvailability)
		{
			return;
		}
		lastAvailability = message;
		UtilScript.Log("[" + GetType().Name + "] " + message);
	}
}
