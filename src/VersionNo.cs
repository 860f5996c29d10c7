/*
 * Shows the app version with a "v" prefix in this object's SpriteText when SetText is called.
 */
using UnityEngine;

public class VersionNo : MonoBehaviour 
{
	private FetchTileWeights fetchWeights;
	private SpriteText text;
	
	private static VersionNo myInstance;
	
	public static VersionNo GetInstance
	{
		get 
		{
			return myInstance;
		}
	}
	
	void Awake() 
	{
		myInstance = this;
	}
	
	void Start() 
	{
		fetchWeights = FetchTileWeights.GetInstance;
	}
	
	public void SetText()
	{
		string versionString = "v" + FLU.Platform.getAppVersion();
		
		GetComponent<SpriteText>().Text = versionString;
	}
}
