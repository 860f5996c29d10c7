/*
 * Drives a character that idles until the player comes within 7 units on the ground plane. It then
 * plays a startled animation and may bark a random voice clip loaded from Resources. Enable
 * switches it on or off, swapping its collider with the manhole collider, and always returns it to
 * the idle pose. The reset flag stops Update from restarting idle on every frame. Rooftop and
 * Manhole types use their own roof clips. A Manhole type also has its leg joints scaled to zero.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FatGuyScript : MonoBehaviour {

	public enum FatGuyType { Backyard, Rooftop, Manhole, Truck, Alley }
	public FatGuyType myType;
	
	bool _active;
	bool reset;
	float soundTimer;
	
	Animation _animation;
	Renderer[] myRenderers;
	public Transform leftLegJoint;
	public Transform rightLegJoint;
	
	public Collider myCollider;
	public Collider manholeCollider;
	
	PlayerController player;
	
	List<AudioClip> barkSounds;
	
	public bool oneAnimationOnly;
	
	void Awake() {
		_animation = GetComponent<Animation>();
		myRenderers = GetComponentsInChildren<Renderer>();
		
		barkSounds = new List<AudioClip>();
		// Every AudioClip under this Resources path becomes a possible bark.
		Object[] clips = Resources.LoadAll("Sounds/VO/Environment/FatGuy", typeof(AudioClip));
		for(int i = 0; i < clips.Length; i++) {
			barkSounds.Add((AudioClip)clips[i]);
		}
		
		StartCoroutine(ResetAnimation());
	}
	
	void Start() {
		player = PlayerController.myInstance;
	}
	
	void Update () {
		// A character without myCollider runs its logic even when not enabled through Enable.
		if( !_active && myCollider != null) { return; }
		
		// Nothing new starts while a clip is playing or the player is dying or dead.
		if(_animation.isPlaying || player.isPlayingDeath || player.dead || player.dying) {
			return;
		}
		
		if(PlayerDistanceCheck() && TileGenerator.GetInstance.startGame) {
			if(myType == FatGuyType.Rooftop || myType == FatGuyType.Manhole) {
				StartCoroutine(PlayAnimation("roofStartled"));
			}
			else {
				StartCoroutine(PlayAnimation("startled"));
			}
		}
		else {
			// Idle is restarted only once after each startle, because ResetAnimation sets reset.
			if(!reset && !_animation.isPlaying) {
				StartCoroutine(ResetAnimation());
			}
		}
	}
	
	void LateUpdate() {
		if(myType == FatGuyType.Manhole) {
			// This runs after animation each frame, so the animated leg scale is overwritten and
			// the legs stay hidden.
			leftLegJoint.localScale = rightLegJoint.localScale = Vector3.zero;
		}
	}
	
	bool PlayerDistanceCheck() {
		if(oneAnimationOnly) { return false; }
		
		// Only x and z count, so height differences are ignored.
		if(Vector2.Distance(new Vector2(player.transform.position.x, player.transform.position.z), new Vector2(transform.position.x, transform.position.z)) < 7)
		{
			return true;
		}
		return false;
	}
	
	IEnumerator PlayAnimation(string clip) {
		if(!_active) {
			yield break;
		}
		if(audio) {
			// A bark plays only when over 2 s have passed since the last try. The timer resets on
			// every try, so startles that keep coming less than 2 s apart stay silent.
			if(Time.time > soundTimer) {
				audio.volume = SoundManager.GetInstance.GetSoundVol() * SoundManager.GetInstance.GetVolumeByType(SoundManager.SoundType.Environment);
				audio.clip = barkSounds[Random.Range(0, barkSounds.Count)];
				audio.Play();
			}
			soundTimer = Time.time + 2;
		}
		reset = false;
		_animation.CrossFade(clip);
		yield return new WaitForSeconds(_animation[clip].length);
	}
	
	public IEnumerator ResetAnimation() {
		if(_animation == null) yield break;
		
		// With oneAnimationOnly the default clip plays, and PlayerDistanceCheck never fires.
		if(oneAnimationOnly) {
			_animation.Play();
		}
		else if(myType == FatGuyType.Rooftop || myType == FatGuyType.Manhole) {
			_animation.Play("roofTopIdle");
		}
		else {
			_animation.Play("idle");
		}
		reset = true;
	}
	
	/// <summary>
	/// The manhole collider is set to the opposite of myCollider, and only when myCollider exists.
	/// </summary>
	public void Enable(bool turnOn) {
		if(myCollider != null) {
			myCollider.enabled = turnOn;
			if(manholeCollider != null) {
				manholeCollider.enabled = !turnOn;
			}
		}
		_active = turnOn;
		StartCoroutine(ResetAnimation());
	}
	
	/// <summary>
	/// Renderers are fetched here if this is called before Awake has cached them.
	/// </summary>
	public void Renderers(bool enabled) {
		if(myRenderers == null) {
			myRenderers = GetComponentsInChildren<Renderer>();
		}
		foreach(Renderer rend in myRenderers) {
			rend.enabled = enabled;
		}
	}
}
