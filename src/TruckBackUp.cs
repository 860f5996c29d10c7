using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Moves the truck backwards along its local z for a fixed time after each Reset, spinning the
/// wheels and playing a sound that follows the game's pause state.
/// </summary>
public class TruckBackUp : MonoBehaviour {
	
	float startTime = 0f;
	Vector3 startPosition;
	public float distanceToMove = 3.5f;
	private Transform myTransform = null;
	public List<Transform> wheels;
	
	private Transform tileTransform = null;
	
	bool soundCanPlay = false;
	bool checkForPause = false;
	
	private Renderer wheelRenderer;
	
	private bool paused = false;
	
	void Awake()
	{
		this.tileTransform = transform.parent;
		this.myTransform = transform;
		startPosition = myTransform.localPosition;
		Reset();
        soundCanPlay = true;
		
		// Throws if wheels is empty.
		wheelRenderer = wheels[0].renderer;
	}
	
	void FixedUpdate () 
	{
		// Will rotate the wheels while the truck goes back, and stop them during the rest of the time.
		if(Time.time - startTime < distanceToMove/2f)
		{
			for(int i=0; i<wheels.Count; i++)
			{
				// Rotates the wheels by a fixed angle per physics step, independent of speed.
				wheels[i].Rotate(1f, 0f, 0f);
			}
			myTransform.Translate(0f, 0f, (-2f)*Time.deltaTime);

		}
	}
	
	public void Reset()
	{
		// soundCanPlay is still false during the Reset called from Awake, so the sound never plays
		// on creation.
		if (audio != null && soundCanPlay) {
			// Environment volume times master volume, tripled. This value can go past 1, where
			// AudioSource clamps it.
			audio.volume = (SoundManager.GetInstance.GetSoundVol()*SoundManager.GetInstance.GetVolumeByType(SoundManager.SoundType.Environment))*3f;
			audio.Play ();
			checkForPause = true;
		}
		
		startTime = Time.time;
		myTransform.localPosition = startPosition;
		// wheels keep their rotation
		foreach (Transform wheel in wheels) {
			Quaternion wheelRotation = wheel.rotation;
			// Wheels get a yaw from the tile's yaw, +270 or -270 depending on its quadrant, and
			// lose any roll from spinning.
			if (tileTransform.rotation.eulerAngles.y % 180 == 0)
                wheelRotation.eulerAngles = new Vector3(0f, this.tileTransform.rotation.eulerAngles.y + 270f, 0);
			else 
                wheelRotation.eulerAngles = new Vector3(0f, this.tileTransform.rotation.eulerAngles.y - 270f, 0);
			wheel.rotation = wheelRotation;
		}
		
	}
	
	void Update()
	{
		// Skipped until a sound has started, so silent trucks never touch PauseHandler.
		if (!checkForPause) return;
		
		// the photographer can escape to pause before truck comes driving with flash
		// => so we must be able to pause after that
		if (PauseHandler.GetInstance.IsPaused) {
			this.paused = true;
			this.audio.Pause();
		} else if (this.paused) {
			this.paused = false;
			// Play resumes from the paused position after a Pause.
			this.audio.Play();
		}
	}
	
}
