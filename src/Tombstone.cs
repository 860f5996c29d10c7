using UnityEngine;
using System.Collections;

/// <summary>
/// The distance marker: a headstone by the track with a name on it (a friend's score, the last or
/// best run). The tile generator stands it on a tile ahead of the runner; it sinks back into the
/// pool once passed or when a new run starts.
/// </summary>
public class Tombstone : MonoBehaviour
{
	public SpriteText nameText;
	public float sinkDepth = 3f;
	public float sinkTime = 0.5f;

	private bool active;
	// Counts placements, so a sink still running from an earlier placement leaves a new one alone.
	private int placement;

	void Awake()
	{
		gameObject.SetActive(false);
	}

	public bool IsActive()
	{
		return active;
	}

	public void Place(Tile tile, Vector3 position, Quaternion rotation, string friendName)
	{
		placement++;
		active = true;
		gameObject.SetActive(true);
		transform.parent = tile.transform;
		transform.position = position;
		transform.rotation = rotation;
		if (nameText != null)
		{
			nameText.Text = friendName;
		}
		Renderers(true);
	}

	public IEnumerator BackToPool()
	{
		active = false;
		int myPlacement = placement;
		TileGenerator tileGenerator = TileGenerator.GetInstance;
		transform.parent = tileGenerator.poolGameObject;

		Vector3 start = transform.position;
		float startTime = Time.time;
		while (Time.time - startTime < sinkTime)
		{
			if (placement != myPlacement)
			{
				yield break;
			}
			transform.position = start + Vector3.down * (sinkDepth * (Time.time - startTime) / sinkTime);
			yield return null;
		}
		if (placement != myPlacement)
		{
			yield break;
		}

		Renderers(false);
		transform.position = tileGenerator.poolPosition;
		gameObject.SetActive(false);
	}

	void Renderers(bool enabled)
	{
		foreach (Renderer rend in GetComponentsInChildren<Renderer>(true))
		{
			rend.enabled = enabled;
		}
	}
}
