/*
 * Regenerates the Coins consumable over time. On the first Start, and on each resume,
 * UpdateBombRegen credits coins for the time since the saved timestamp, capped at
 * CONSUMABLE_REGEN_MAX, plus comeback bonuses. It then restarts a coroutine that counts down one
 * second at a time toward the next in-game award. On pause, the timestamp and remaining countdown
 * go to KeychainPrefs, which is then saved. Every award goes through IncrementBombs, which adds to
 * the inventory and notifies ConsumableDisplay.instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// This class regenerates consumables over time
public class ConsumableRecharge : MonoBehaviour {
	
	// ===============================================================================================================================
	// Public Properties
	// ===============================================================================================================================	
	
	public bool hasCheckedBombRegenThisStartup = false;
	
	// ===============================================================================================================================
	// Private Properties
	// ===============================================================================================================================	
	
	private float secondsTillNextBomb = -1.0f;
	
	// ===============================================================================================================================
	// Base Unity Methods
	// ===============================================================================================================================	
	
	void Start ()
	{
		UtilScript.Log("ConsumableRecharge.Start()");
		
		if(!this.hasCheckedBombRegenThisStartup)
		{
			UtilScript.Log("ConsumableRecharge.UpdateBombRegen()");
			UpdateBombRegen(true);
			this.hasCheckedBombRegenThisStartup = true;
		}
	}
	
	void OnApplicationPause(bool pause)
	{
		// Pause and resume events that arrive before Start has run the launch check are ignored
		// for regeneration, so the launch credit happens once through Start.
		if(this.hasCheckedBombRegenThisStartup)
		{
			UpdateBombRegen(!pause);
			UpdateLocalNotifications(pause);
		}
		
		if(pause)
		{
			try
			{
				// A failed save is logged and the pause goes on.
				KeychainPrefs.Save();
			}
			catch(Exception e)
			{
				UtilScript.LogError("Couldn't save player prefs " + e);
			}
		}
	}
	
	// ===============================================================================================================================
	// Public Methods
	// ===============================================================================================================================
	
	public void UpdateBombRegen(bool launch)
	{
		if(launch)
		{
			float timeLastPlayed = KeychainPrefs.GetFloat(GameConstants.bombRegenLastTimePlayed);
			float timeNow = UtilScript.CurrentUnixTime();
			int totalAmountRegenerated = 0;
			
			// Offline credit needs a stored timestamp, a clock that has moved forward, and a count
			// below the cap.
			if((InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Coins) < GameConstants.CONSUMABLE_REGEN_MAX) && KeychainPrefs.HasKey(GameConstants.bombRegenLastTimePlayed) && timeNow > timeLastPlayed)
			{
				// Whole intervals only, then clamped to the room left under the cap. For example,
				// with a 300 s interval and 1000 s away, 3 coins are earned; a count of 8 with a
				// cap of 10 cuts that to 2.
				int regeneratedBombs = (int)((timeNow - timeLastPlayed) / (GameConstants.REGEN_TIME_OFFLINE));
				regeneratedBombs = (InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Coins) + regeneratedBombs > GameConstants.CONSUMABLE_REGEN_MAX) ? GameConstants.CONSUMABLE_REGEN_MAX - InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Coins) : regeneratedBombs;
				
				this.IncrementBombs(regeneratedBombs);
				totalAmountRegenerated += regeneratedBombs;
			}
			
			// A zero timestamp skips the comeback bonuses. Each threshold is checked on its own,
			// so a long enough absence pays both, and the cap does not limit them.
			if(timeLastPlayed != 0)
			{
				float unixSecondInADay = 86400.0f;
				if(GameConstants.daysTillComebackBombs1 > 0 && timeNow > timeLastPlayed + (unixSecondInADay * GameConstants.daysTillComebackBombs1))
				{
					totalAmountRegenerated += GameConstants.bombsForComingBack;
					this.IncrementBombs(GameConstants.bombsForComingBack);
				}
				
				if(GameConstants.daysTillComebackBombs2 > 0 && timeNow > timeLastPlayed + (unixSecondInADay * GameConstants.daysTillComebackBombs2))
				{
					totalAmountRegenerated += GameConstants.bombsForComingBack;
					this.IncrementBombs(GameConstants.bombsForComingBack);
				}
			}
			
			// The coroutine is stopped by name before restarting, so repeated resumes keep a
			// single countdown.
			this.StopCoroutine("BombRegenInGame");
			this.StartCoroutine("BombRegenInGame");
		}
		
		// The timestamp is written on both launch and pause, so offline time always counts from
		// the latest transition.
		KeychainPrefs.SetFloat(GameConstants.bombRegenLastTimePlayed, UtilScript.CurrentUnixTime());
		if(!launch)
		{
			// The countdown is saved only on pause. On launch it is read back only while the
			// in-memory value is still negative.
			KeychainPrefs.SetFloat(GameConstants.bombRegenSecondsTillNext, this.secondsTillNextBomb);
		}
	}
	
	// ===============================================================================================================================
	// Private Methods
	// ===============================================================================================================================
	
	public int IncrementBombs(int count)
	{
		// Returns whatever AddItemCount returns for the addition.
		int currentBombs = InventoryManager.instance.AddItemCount(InventoryManager.ComsumableType.Coins, count, InventoryManager.TransactionType.Earned);
		
		ConsumableDisplay.instance.ConsumableAwarded();
		
		return currentBombs;
	}
	
	// ===============================================================================================================================
	// Coroutines
	// ===============================================================================================================================
	
	private IEnumerator BombRegenInGame()
	{
		// A negative value means no countdown is held yet in this run; otherwise the value in
		// memory continues.
		if(this.secondsTillNextBomb < 0)
		{
			if(KeychainPrefs.HasKey(GameConstants.bombRegenSecondsTillNext))
			{
				this.secondsTillNextBomb = KeychainPrefs.GetFloat(GameConstants.bombRegenSecondsTillNext);
			}
			else
			{
				this.secondsTillNextBomb = GameConstants.REGEN_TIME_PLAYING;	
			}
		}
		
		while(true)
		{
			// The countdown resets even when the count is at the cap, but a coin is added only
			// below it.
			if(this.secondsTillNextBomb <= 0)
			{
				// Time to award a bomb!
				this.secondsTillNextBomb = GameConstants.REGEN_TIME_PLAYING;
				if(InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Coins) < GameConstants.CONSUMABLE_REGEN_MAX)
					this.IncrementBombs(1);
			}
			if(ConsumableDisplay.instance)
			{
				ConsumableDisplay.instance.UpdateSecondsTillNextBomb(false, this.secondsTillNextBomb);
			}
			yield return new WaitForSeconds(1.0f);
			
			// The countdown advances only while the display exists and the count is below the cap.
			// For example, at the cap the value stays frozen until coins are spent.
			if(ConsumableDisplay.instance && InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Coins) < GameConstants.CONSUMABLE_REGEN_MAX)
				this.secondsTillNextBomb -= 1;
		}
	}

	public void UpdateLocalNotifications(bool closing)
	{

	}
}
