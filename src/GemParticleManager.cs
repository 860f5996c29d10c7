using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Adds the glints to what the runner can collect: ring groups and power-ups register their
/// transforms here while they are out on the track, and every sparkleInterval seconds one of each
/// near the runner gets a sparkle; mounts also get a sunburst.
/// </summary>
public class GemParticleManager : MonoBehaviour
{
	public static GemParticleManager instance;

	public List<Transform> gemsToSparkle = new List<Transform>();
	public List<Transform> powerupsToSparkle = new List<Transform>();
	public List<Transform> powerupsToSunburst = new List<Transform>();

	public ParticleSystem gemSparkle;
	public ParticleSystem powerupSparkle;
	public ParticleSystem sunburst;

	public float sparkleInterval = 0.25f;
	/// <summary>
	/// Only items closer to the runner than this glint.
	/// </summary>
	public float sparkleRange = 40f;

	private float nextSparkle;

	void Awake()
	{
		instance = this;
	}

	void Update()
	{
		if (Time.time < nextSparkle)
		{
			return;
		}
		nextSparkle = Time.time + sparkleInterval;

		Sparkle(gemsToSparkle, gemSparkle);
		Sparkle(powerupsToSparkle, powerupSparkle);
		Sparkle(powerupsToSunburst, sunburst);
	}

	void Sparkle(List<Transform> targets, ParticleSystem effect)
	{
		// Transforms destroyed while registered are dropped here.
		targets.RemoveAll(t => t == null);
		if (effect == null || targets.Count == 0)
		{
			return;
		}

		PlayerController player = PlayerController.GetInstance;
		List<Transform> near = new List<Transform>();
		foreach (Transform target in targets)
		{
			if (player == null || Vector3.Distance(target.position, player.transform.position) < sparkleRange)
			{
				near.Add(target);
			}
		}
		if (near.Count == 0)
		{
			return;
		}

		effect.transform.position = near[Random.Range(0, near.Count)].position;
		effect.Emit(1);
	}

	/// <summary>
	/// Clears the glints on show and restarts the timer; the lists stay, since ring groups and
	/// power-ups take themselves out when they leave the track.
	/// </summary>
	public void Reset()
	{
		foreach (ParticleSystem effect in new ParticleSystem[] { gemSparkle, powerupSparkle, sunburst })
		{
			if (effect != null)
			{
				effect.Stop();
				effect.Clear();
			}
		}
		gemsToSparkle.RemoveAll(t => t == null);
		powerupsToSparkle.RemoveAll(t => t == null);
		powerupsToSunburst.RemoveAll(t => t == null);
		nextSparkle = Time.time + sparkleInterval;
	}
}
