using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The game's build configuration: the store platform, the beta expiry switch, where remote content lives, the starting
/// balances and the gem regeneration rules.
/// </summary>
public static class GameConstants
{
	// "Google" or "Amazon": picks the billing, achievements and leaderboard services.
	public const string app_platform = "Google";

	// The beta expiry check (TimeBomb) is in force.
	public const bool timeBombEnabled = true;

	// Remote content sits under <host>/<bucketFolder>/<app_platform>/<versionNumber>/<AB_TAG>/.
	public const string bucketFolder = "streaker";
	public const string versionNumber = "1.0.0";
	public const string AB_TAG = "A";

	// Store content downloaded as asset bundles; the built-in catalogue is used when off.
	public const bool downloadContentEnabled = false;

	// Asset bundles loaded from the content folder, by file path (a bundle can only be loaded once).
	public static readonly Dictionary<string, AssetBundle> bundles = new Dictionary<string, AssetBundle>();

	// Balances a new player starts with.
	public const int START_COINS_AMOUNT = 10;
	public const int START_SPINS_AMOUNT = 1;
	public const int START_BUCKS_AMOUNT = 0;

	// Gems regenerate one at a time up to this count: one per REGEN_TIME_OFFLINE seconds away from the game,
	// one per REGEN_TIME_PLAYING seconds while it runs.
	public const int CONSUMABLE_REGEN_MAX = 10;
	public const float REGEN_TIME_OFFLINE = 600f;
	public const float REGEN_TIME_PLAYING = 300f;

	// KeychainPrefs keys of the regeneration clock.
	public const string bombRegenLastTimePlayed = "bombRegenLastTimePlayed";
	public const string bombRegenSecondsTillNext = "bombRegenSecondsTillNext";

	// A player away for more than daysTillComebackBombs1 days gets bombsForComingBack gems, and as many again past
	// daysTillComebackBombs2 days (0 turns a bonus off).
	public const int daysTillComebackBombs1 = 1;
	public const int daysTillComebackBombs2 = 3;
	public const int bombsForComingBack = 5;

	// Service keys: placeholders, there is no account behind them.
	public const string FLURRY_KEY = "YOUR_FLURRY_API_KEY";
	public const string googlePublicKey = "YOUR_GOOGLE_PLAY_LICENSE_PUBLIC_KEY";
	public const bool GOOGLE_STORE_IS_SANDBOXED = false;
}
