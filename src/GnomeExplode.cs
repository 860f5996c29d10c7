/*
 * Makes a roadside gnome cheer and hop as the player approaches, and burst into particles when the
 * player hits it. SlowUpdate polls distance every 0.1 s and starts the cheer once per approach.
 * SoundCheckTimer rearms the cheer after the player moves more than 20 units away. A player
 * collision knocks the gnome away, and WaitToExplode hides it and plays the smash effect half a
 * second later. Each gnome hit directly, or struck by a freshly hit gnome, adds one to
 * player.hitGnomes per cheer cycle.
 */
using UnityEngine;
using System.Collections;

public class GnomeExplode : MonoBehaviour {
	
	public ParticleSystem paritcleEffect;
	
	MeshRenderer myRenderer;
	Rigidbody myRigidbody;
	
	public AudioClip gnomeSmashSound;
	public AudioClip gnomeCheerSound;
	
	public bool hitByPlayer;
	/// <summary>
	/// While true, approaches don't retrigger the cheer.
	/// </summary>
	bool checkedForSound;
	/// <summary>
	/// Blocks a second explosion until KillParticles finishes.
	/// </summary>
	bool triggered;
	
	GnomeHop gnomeHopScript;
	
	bool countedForAchievement;
	PlayerController player;
	
	public GameObject goldGnome;
	int origGameLayer;
	
	void Awake ()
	{
		myRenderer = transform.GetComponent<MeshRenderer>();
		myRigidbody = transform.GetComponent<Rigidbody>();
		
		gnomeHopScript = transform.GetComponent<GnomeHop>();
		
		InvokeRepeating("SlowUpdate",0.1f,0.1f);
		
		origGameLayer = gameObject.layer;
	}
	
	void Start()
	{
		player = PlayerController.GetInstance;
	}
	
	//Handle sounds and animations only.
	void SlowUpdate ()
	{	
		//update us only if we're enabled and near player
		if(myRenderer.enabled)
		{
			// Beyond 20 units the gnome neither cheers nor changes state.
			if(Vector3.Distance(player.transform.position,transform.position) > 20 )
				return;
			
			//get forward or side movement
			
			//player direction:
			Vector3 playerMove = player.moveDirection;
			
			
			//if X is 1, then we're traveling left or right
			if(Mathf.Abs(playerMove.x) == 1)
			{
				//player is coming towards us
				if(player.transform.position.x * playerMove.x + 20 > transform.position.x * playerMove.x && !checkedForSound )
				{
					// Example: moving +x with the player at x=0 and the gnome at x=15 gives 0+20 >
					// 15, so the gnome cheers.
					checkedForSound = true;
					PlayCheerSound();
				}
			}
			else
			{
				//player is coming towards us
				if(player.transform.position.z  * playerMove.z + 20 > transform.position.z * playerMove.z && !checkedForSound )
				{
					checkedForSound = true;
					PlayCheerSound();
				}
			}
		}
		else
		{
			// A hidden (exploded) gnome stops any hop still running.
			if(gnomeHopScript._enabled)
			{
				gnomeHopScript.StopHopping();
			}
		}
	}
	
	void PlayCheerSound()
	{
		// Cleared each cheer cycle, so the gnome can count toward player.hitGnomes again.
		countedForAchievement = false;
		gnomeHopScript.StartHopping();
		
		// If any gnome under the same parent is in its half-second hit window, the cheer sound is
		// skipped, but the rearm timer still runs.
		foreach(GnomeExplode gnomeExplode in transform.parent.GetComponentsInChildren<GnomeExplode>())
		{
			if(gnomeExplode.hitByPlayer)
			{
				StartCoroutine("SoundCheckTimer");
				return;
			}
		}
		
		if(!SoundManager.GetInstance.IsPlaying( gnomeCheerSound ))
		{
			SoundManager.GetInstance.PlaySoundNoSource( gnomeCheerSound, SoundManager.GetInstance.GetSoundVol(), SoundManager.SoundType.GameSounds );
		}
		
		StartCoroutine("SoundCheckTimer");
	}
	
	IEnumerator SoundCheckTimer()
	{
		checkedForSound = true;
		// Keeps checkedForSound true until the player is at least 20 units away.
		while(Vector3.Distance(player.transform.position,transform.position) < 20)
		{
			yield return new WaitForSeconds(0.1f);
		}
		
		checkedForSound= false;
	}
	
	void OnCollisionEnter( Collision hit )
	{
		// Any collision stops hopping and puts the gnome back down.
		gnomeHopScript.StopHopping();
		
		//find out if we collided with the player
		if( hit.gameObject.CompareTag("Player") )
		{
			if(!paritcleEffect.isPlaying && myRenderer.enabled && !triggered)
			{
				// Guards against counting the same gnome twice, whether hit by the player or by
				// another gnome.
				if(!countedForAchievement)
				{
					countedForAchievement = true;
					player.hitGnomes++;
				}
				
				triggered = true;
				
				paritcleEffect.gameObject.SetActiveRecursively(true);
				
				//determine direction
				Vector3 direction = hit.contacts[0].normal * 130;
				// A contact normal of (1,0,0) gives a force of (130,50,0).
				direction.y += 50;
				
				//force gnome away
				myRigidbody.AddForce(direction);
				
				StartCoroutine(WaitToExplode());
				
			}
		}
		else if(hit.gameObject.CompareTag("Gnome"))
		{
			//we've been hit by a gnome who was hit, count for achievement
			if(!countedForAchievement && hit.gameObject.GetComponent<GnomeExplode>().hitByPlayer )
			{
				// Only counts while the other gnome's hitByPlayer is true, which is during the 0.5
				// s before it explodes.
				countedForAchievement = true;
				player.hitGnomes++;
			}
		}
	}
	
	IEnumerator WaitToExplode()
	{
		// Opens the window in which gnomes this one bumps into also count.
		hitByPlayer = true;
		
		yield return new WaitForSeconds(0.5f);
		hitByPlayer = false;
		
		// Hiding the mesh stops SlowUpdate's cheer logic and blocks further player-hit handling.
		myRenderer.enabled = false;
		
		
		paritcleEffect.Play();
		
		StartCoroutine( KillParticles() );
			
		SoundManager.GetInstance.PlaySoundNoSource( gnomeSmashSound, SoundManager.GetInstance.GetSoundVol(), SoundManager.SoundType.GameSounds );
	}
	
	IEnumerator KillParticles()
	{
		while(paritcleEffect != null && paritcleEffect.isPlaying)
		{
			yield return new WaitForSeconds(0.1f);
		}
		
		paritcleEffect.gameObject.SetActiveRecursively(false);
		// Lets a later player hit trigger again, though that also needs the renderer enabled.
		triggered = false;
	}
	
	public void ToggleGold( bool enabled )
	{
		// enable gold, so move gnome layer off, move gold layer on
		gameObject.layer = enabled ? 0 : origGameLayer;
		goldGnome.layer = enabled ? origGameLayer : 0;
		transform.parent.GetComponent<CharacterLookAt>().myRenderer = enabled ? goldGnome.renderer : renderer;
	}
}
