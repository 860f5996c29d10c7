using UnityEngine;

/// <summary>
/// Equipable difficulty: how far and how fast a run starts, how the speed climbs to its cap, how hard a
/// stumble slows the runner and how fast it recovers, and the score multiplier.
/// </summary>
public class GameModeItem : EquipableItem {

	public float startDistance;
	public float startSpeed;
	public float speedIncrease;		// added to the run speed each physics step once past 500 m
	public float speedMax;
	public float multiplier;		// score multiplier
	public float stumbleReduction;	// run speed right after a stumble
	public float stumbleRecovery;	// hundredths of a second between recovery steps (100 steps back to speed)

	public override StoreManager.EquipType equipType()
	{
		return StoreManager.EquipType.GameMode;
	}

	public float GetStartDistance()
	{
		return startDistance;
	}

	public float GetStartSpeed()
	{
		return startSpeed;
	}

	public float GetSpeedIncrease()
	{
		return speedIncrease;
	}

	public float GetSpeedMax()
	{
		return speedMax;
	}

	public float GetMultiplier()
	{
		return multiplier;
	}

	public float GetStumbleReduction()
	{
		return stumbleReduction;
	}

	public float GetStumbleRecovery()
	{
		return stumbleRecovery;
	}
}
