/*
 * Awarding stores the multiplier under a fixed prefs key, then shows the prize as the trial base
 * class does.
 */
using UnityEngine;

class SpinPrizeGemMultiplier : SpinPrizeTrial
{
	public const string MULTIPLIER_KEY = "SpinPrizeGemMultiplier.multiplier";
	
	public int multiplier = 2;
	
	public override void SpecificallyAward()
	{
		KeychainPrefs.SetInt(MULTIPLIER_KEY, multiplier);
		
		ShowPrize();
	}
	
	public override bool SpecificallyUnavailable()
	{	
		return false;		
	}

}
