/*
 * Gathers game-wide constants and tunable statics: tile entrance angles, coin tier colors and
 * values, power-up timings, floor heights, an ads placement choice and a Unix-time helper.
 */
using UnityEngine;
using System;

public static class GameValues {
	
	/// <summary>
	/// Entrance sides as degree angles; PowerupControl.AddToScene compares an entrance against
	/// tileBottom and tileTop to pick the axis of its side offset.
	/// </summary>
	public const int tileBottom = 0;
	public const int tileRight = 90;
	public const int tileTop = 180;
	public const int tileLeft = 270;

	public static Color bronze = new Color(.7f, .4f, .2f);
	public static Color silver = new Color(.9f, .9f, 1);
	public static Color gold = new Color(1, .8f, 0);

	public static int BRONZE_VALUE = 1;
	public static int SILVER_VALUE = 2;
	public static int GOLD_VALUE = 3;

	public static int BONUS_RING_COUNT = 15;
	public static float VACUUM_DURATION = 10;
	public static float TRICYCLE_DURATION = 15;
	public static float SHADOW_DURATION = 10;
	public static float PELICAN_DISTANCE = 150;
	public static int INITIAL_DIST_TO_DOUBLE = 1000;
	public static int INITIAL_DIST_TO_TRIPLE = 1500;
	public static int MIN_DIST_TO_DOUBLE = 1000;

	public static float roofFloor = 4.9f;
	public static float roadYardFloor = 0;

	public static float timeStepMultiplier = 1f;
	
	public enum GameOverAdsPlacement {Never = 0, Before = 1, After = 2};
	public static string isHackedDeviceKey = "SXk223";
	public static bool isHackedDevice = false;
	public static GameOverAdsPlacement adsPlacement = GameOverAdsPlacement.Never;

	/// <summary>
	/// Returns the seconds elapsed since the Unix epoch in UTC, computed as a double and narrowed
	/// to float.
	/// </summary>
	public static float CurrentUnixTime()
	{
		DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
		
		return (float) (System.DateTime.UtcNow - epochStart).TotalSeconds;
	}
}
