/*
 * Keeps a Game Center sign-in alive across scenes: the object survives scene loads, signs the
 * local user in again each time the app resumes, and sets up the leaderboard when that sign-in
 * succeeds.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms.GameCenter;


public class InitGameCenter : MonoBehaviour{
	
	void Awake(){
		GameObject.DontDestroyOnLoad(this.gameObject);
	}

	/// <summary>
	/// Automatically authenticate the user when returning to the game.
	/// </summary>
	/// <remarks>
	/// Will prevent the orange popup from coming up if they return from another
	/// app or if their screen turns off (auto-lock) while the game is active.
	/// </remarks>
	void OnApplicationPause(bool pausing){
		if (pausing == false){
			// Automatically authenticate only when the user returns to the game
			// This will prevent the orange popup when running on iOS
			UnityEngine.Social.localUser.Authenticate (ProcessAuthentication);
		}
	}

	
	void ProcessAuthentication (bool success){
		// Only a successful sign-in calls InitLeaderboard; a failure is ignored.
		if (success) {
			LeaderboardManager.instance.InitLeaderboard();
		}
	}
}
