/*
 * Shows billboard sprites on a tile, mirroring each at random when switched on. While the parent
 * Tile is not available it turns to face the camera. Nearby, it may play one random voice line per
 * On call. A Granny sprite hides itself once it has turned past a set angle. On and Off share the
 * spoke flag: Off also blocks speech until the next On.
 */
using UnityEngine;
using System.Collections.Generic;

public class BillboardSprite : MonoBehaviour {
	// some tiles have varying levels of billboards, which is determined at the start
	// ideally, this would all be ONE script, but the object has multiple smaller mesh renderers...
	SoundManager soundManager;
	Transform myTransform;
	
	public List<Renderer> myRenderers;
	
	bool spoke;
	[HideInInspector]
	public bool granny;
	
	public List<AudioClip> lines;
	Tile myTile;
	PlayerController player;
	
	void Start() {
		player = PlayerController.GetInstance;
		// The parent must hold a Tile; without one only a log entry is written, and the facing
		// step in Update is skipped.
		myTile = transform.parent.GetComponent<Tile>();
		if(myTile == null) {
			UtilScript.Log("I don't play nice and my name is " + transform.parent.name);
		}
		myTransform = transform;
		soundManager = SoundManager.GetInstance;
		if(gameObject.name.Contains("Granny")) { granny = true; }
	}
	
	
	public void On() {
		foreach(Renderer rend in myRenderers) {
			rend.enabled = true;
			// The integer Random.Range excludes its upper bound, so x is 0 or 1, and 0 becomes -1;
			// each renderer gets a random horizontal flip.
			rend.transform.localScale = new Vector3(Random.Range(0, 2), 1, 1);
			if(rend.transform.localScale.x == 0) {
				rend.transform.localScale = new Vector3(-1, 1, 1);
			}
		}
		spoke = false;
	}
	
	public void Off() {
		foreach(Renderer rend in myRenderers) {
			rend.enabled = false;
		}
		spoke = true;
	}
	
	void Update() {
		UtilScript.Log("I am on " + transform.parent.name);
		if(myTile != null && !myTile.available) {
			transform.LookAt(Camera.main.transform);
			// Only the yaw from LookAt is kept, so the sprite stays upright.
			Quaternion rot = Quaternion.identity;
			rot.eulerAngles = new Vector3(0, transform.rotation.eulerAngles.y, 0);
			transform.rotation = rot;
		}
		
		if(granny) {
			// A Granny sprite whose local yaw passes 200 degrees is switched off and does nothing
			// else this frame.
			if(myTransform.localRotation.eulerAngles.y > 200) {
				Off();
				return;
			}
		}
		
		// Speech is tried each frame while within 12.5 units, with a 25% chance per frame, and
		// happens at most once until On runs again.
		if(lines.Count > 0 && !spoke && Vector3.Distance(player.transform.position, myTransform.position) <= 12.5f && Random.value > 0.75f) {
			soundManager.PlaySoundNoSource(lines[Random.Range(0, lines.Count)], soundManager.GetSoundVol(), SoundManager.SoundType.VO, 1, 0);
			spoke = true;
		}
	}
}
