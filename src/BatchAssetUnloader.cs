using UnityEngine;

/// <summary>
/// Gathers requests to free unused assets into one Resources.UnloadUnusedAssets: a request made while another waits
/// moves the single unload to the later of the two times.
/// </summary>
public class BatchAssetUnloader : SelfMadeSingleton<BatchAssetUnloader>
{
	private float unloadAt = -1f;

	public void UnloadUnusedAssets(float delay)
	{
		// Real time, so the unload also happens while the game is paused.
		float at = Time.realtimeSinceStartup + Mathf.Max(0f, delay);
		unloadAt = unloadAt < 0f ? at : Mathf.Max(unloadAt, at);
	}

	void Update()
	{
		if (unloadAt >= 0f && Time.realtimeSinceStartup >= unloadAt) {
			unloadAt = -1f;
			Resources.UnloadUnusedAssets();
		}
	}
}
