using UnityEngine;

/// <summary>
/// Base class for all ad types that we can run
/// </summary>
public abstract class GameOverAdProvider : MonoBehaviour
{
	
	// Abstract Functions
	public abstract string GetAdTag();
	/// <summary>
	/// Returns whether the ad was started. Progress is then read through GetAdStatus.
	/// </summary>
	public abstract bool RunAd();
	public abstract AdStatus GetAdStatus();
}
