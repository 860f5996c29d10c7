using UnityEngine;

/// <summary>
/// The game's side of SessionM (rewards for in-game actions). There is no SessionM service here: actions are logged.
/// Instance is null when the scene holds no handler.
/// </summary>
public class SessionMHandler : MonoBehaviour
{
	private static SessionMHandler instance;

	public static SessionMHandler Instance
	{
		get { return instance; }
	}

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this) {
			instance = null;
		}
	}

	public void LogAction(string action)
	{
		Debug.Log("SessionM action: " + action);
	}
}
