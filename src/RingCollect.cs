/*
 * Counts collected rings and moves them on screen, as a single instance. Touched rings and those
 * caught by VacuumCollector go into collectingToHud. Rings pulled by the vacuum go into collecting
 * while they fly toward the suction point. Update moves both lists each frame. A ring is credited
 * through FinalRingCollection once its movedToHud flag is set, either by RingCollector or after
 * RingTimeout's 0.15 s. The credit goes to the ring count and the HUD, and the ring is hidden.
 * Each pickup plays a ring sound whose pitch climbs during quick runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RingCollect : MonoBehaviour {

	float earnedRings = 0;
	float spentRings = 0;
	float bestSoFar;
	public float totalCollected = 0;
	public float currentTotal = 0;
	
	/// <summary>
	/// The current count is earned minus spent; setting it changes only earned. E.g. earned 50 and
	/// spent 20 give 30, and setting 35 makes earned 55.
	/// </summary>
	public float currRings { get { return (EarnedRings - SpentRings); } set { EarnedRings = value + SpentRings; } }
	public float EarnedRings { get { return earnedRings; } set { earnedRings = value; } }
	public float SpentRings { get { return spentRings; } set { spentRings = value; } }
	
	[HideInInspector]
	public List<Ring> collecting = new List<Ring>();
	
	[HideInInspector]
	public List<Ring> collectingToHud = new List<Ring>();
	
	public AudioClip ring;
	
	GameHud gameHud;
	SoundManager soundManager;
	
	float pitch;
	float sinceLastRing;
	
	float ringFlyingSpeed = 1;
	float ringFlyingSpeedToHud = 1;
	
	float ringDetectDistance = 3.5f;
	
	/// <summary>
	/// Rings finished during the HUD loop are removed afterwards, so the list is not changed while
	/// it is being walked.
	/// </summary>
	List<Ring> finishedCollecting = new List<Ring>();		// I DON'T ALWAYS MAKE LOCAL VARIABLES, BUT WHEN I DO, I MAKE THEM FOR HTE UPDATE
	
	TileGenerator tileGenerator;
	PlayerController player;
	Transform suckTowards;
	public GameObject ringDest;
	
	public static RingCollect myInstance;
	public static RingCollect GetInstance { get { return myInstance; } }
	
	void Awake() {
		// A second instance destroys its whole GameObject and keeps the first.
		if(myInstance != null) {
			Destroy(this.gameObject);
			return;
		}
		
		myInstance = this;
	}

	void Start () {
		soundManager = SoundManager.GetInstance;
		gameHud = GameHud.GetInstance;
		tileGenerator = TileGenerator.GetInstance;
		player = PlayerController.GetInstance;
		ringDest = ObjectFinder.mapping[ObjectFinder.ObjectName.RingDestination];
		Init();
	}
	
	public void SetSuctionPoint(Transform vacuumObj) {
		suckTowards = vacuumObj;
	}
	
	void Update() {
		// For each of the current and next tiles, only the first group that is on is vacuumed: the
		// ground ring group before the jump ring group.
		if(player.vacuuming) {
			if(tileGenerator.currentTile.ringGroup != null && tileGenerator.currentTile.ringGroup.on) {
				VacuumRings(tileGenerator.currentTile.ringGroup);
			}
			else {
				if(tileGenerator.currentTile.jumpRingGroup != null && tileGenerator.currentTile.jumpRingGroup.on) {
					VacuumRings(tileGenerator.currentTile.jumpRingGroup);
				}
			}
			
			if(tileGenerator.nextTile && tileGenerator.nextTile.ringGroup != null && tileGenerator.nextTile.ringGroup.on) {
				VacuumRings(tileGenerator.nextTile.ringGroup);
			}
			else {
				if(tileGenerator.nextTile && tileGenerator.nextTile.jumpRingGroup != null && tileGenerator.nextTile.jumpRingGroup.on) {
					VacuumRings(tileGenerator.nextTile.jumpRingGroup);
				}
			}
			
			// move 'em
			Vector3 moveTowards = suckTowards.position + player.moveDirection * 0.5f;
			
			for(int i = 0; i < collecting.Count; i++) {
				Ring ring = collecting[i];
				// Each frame a ring covers a share of its remaining gap. With speed 1 the factor
				// is 10, about 0.17 of the gap at 60 fps, so rings ease in. suckTowards must be
				// set by SetSuctionPoint before vacuuming.
				ring.transform.Translate((moveTowards - ring.transform.position) * (Time.deltaTime * Mathf.Clamp(ringFlyingSpeed * 10, 6, 400)), Space.World);
			}
		}
		
		for(int i = 0; i < collectingToHud.Count; i++) {
			Ring ring = collectingToHud[i];
			Vector3 moveTowards = ((ringDest.transform.position - ring.transform.position) * (Time.deltaTime * Mathf.Clamp(ringFlyingSpeedToHud * 10, 5, 400)));
			ring.transform.Translate(moveTowards, Space.World);
			
			// movedToHud is set from outside this loop, by RingTimeout or RingCollector.
			if(ring.movedToHud) {
				finishedCollecting.Add(ring);
				FinalRingCollection(ring);
			}
		}
		
		for(int i = 0; i < finishedCollecting.Count; i++) {
			collectingToHud.Remove(finishedCollecting[i]);
		}
		finishedCollecting.Clear();
	}
	
	void VacuumRings(RingGroup ringGroup) {
		for(int i = 0; i < ringGroup.rings.Count; i++) {
			Ring ring = ringGroup.rings[i];
			
			if(!ring.collected) {
				// carry on
				if(player.moveDirection.x == 1 && ring.transform.position.x < player.transform.position.x + ringDetectDistance) {
					if(ring.transform.position.z < player.transform.position.z + ringDetectDistance) {
						if(ring.transform.position.z > player.transform.position.z - ringDetectDistance) {
							VacuumCollectRing(ring);
						}
					}
				} else {
					if(player.moveDirection.x == -1 && ring.transform.position.x > player.transform.position.x - ringDetectDistance) {
						if(ring.transform.position.z < player.transform.position.z + ringDetectDistance) {
							if(ring.transform.position.z > player.transform.position.z - ringDetectDistance) {
								VacuumCollectRing(ring);
							}
						}
					} else {
						if(player.moveDirection.z == 1 && ring.transform.position.z < player.transform.position.z + ringDetectDistance) {
							if(ring.transform.position.x < player.transform.position.x + ringDetectDistance) {
								if(ring.transform.position.x > player.transform.position.x - ringDetectDistance) {
									VacuumCollectRing(ring);
								}
							}
						} else {
							if(player.moveDirection.z == -1 && ring.transform.position.z > player.transform.position.z - ringDetectDistance) {
								if(ring.transform.position.x < player.transform.position.x + ringDetectDistance) {
									if(ring.transform.position.x > player.transform.position.x - ringDetectDistance) {
										VacuumCollectRing(ring);
									}
								}
							}
						}
					}
				}
			}
		}
	}
	
	void VacuumCollectRing(Ring ring) {
		ring.collected = true;
		// collected is set even for a ring already in a list, but a ring is added and sounded only
		// once.
		if(!collecting.Contains(ring) && !collectingToHud.Contains(ring)) {
			collecting.Add(ring);
			
			// A ring within 0.5 s of the last one raises pitch by 0.01 up to 1.3, roughly 30 quick
			// rings; a longer gap resets it to 1.0.
			if(Time.time - sinceLastRing > 0.5f) {
				pitch = 1.0f;
				sinceLastRing = Time.time;
			}
			else {
				if(pitch >= 1.3f) {
					// yep
				}
				else {
					pitch += 0.01f;
				}
				sinceLastRing = Time.time;
			}
			soundManager.PlayRingSound(pitch);
		}
	}
	
	public void Init() {
		currRings = 0;
		// currentTotal is zeroed and then replaced with the saved total.
		currentTotal = 0;
		totalCollected = 0;
		bestSoFar = KeychainPrefs.GetFloat("bestScoreInt");
		currentTotal = KeychainPrefs.GetFloat("totalCollected");
		sinceLastRing = Time.time;
	}
	
	public void AddRings(int ringCount) {
		if(player.vacuuming) {
			// The multiplier scales the count, e.g. value 3 with multiplier 2 adds 6.
			ringCount *= player.vacuumMultiplier;	
		}
		currentTotal += (ringCount);
		
		// bestSoFar is compared with the count from before this call's rings are added.
		if(currRings > bestSoFar) {
			bestSoFar = currRings;
		}
		// Rings are added one at a time so the HUD gets one AddRing call per ring.
		for(int i = 0; i < ringCount; i++) {
			currRings++;
			gameHud.AddRing();
		}
	}
	
	void OnTriggerEnter(Collider collision) {
		if(collision.gameObject.collider.CompareTag("Ring")) {
		
			Ring ring = collision.GetComponent<Ring>();
			// While vacuuming, touched rings are left to the vacuum lists.
			if(!player.vacuuming && !collectingToHud.Contains(ring)) {
				if(ring.myCollider.enabled) {
					StartCoroutine(RingTimeout(ring));
					// The collider is disabled so the same ring cannot trigger again while the
					// timeout runs.
					ring.myCollider.enabled = false; 
				}
				
				if(collecting.Contains(ring)) {		// from the vacuum
					collecting.Remove(ring);
				}
				
				if(!collectingToHud.Contains(ring)) {
					collectingToHud.Add(ring);
				}
				
				if(Time.time - sinceLastRing > 0.5f) {
					pitch = 1.0f;
					sinceLastRing = Time.time;
				}
				else {
					if(pitch >= 1.3f) {
						// yep
					}
					else {
						pitch += 0.01f;
					}
					sinceLastRing = Time.time;
				}
				soundManager.PlayRingSound(pitch);
			}
		}
	}

	/// <summary>
	/// Credits all of the group's rings that are still in flight right away, taking them out of
	/// both lists.
	/// </summary>
	public void EarlyAbortRingGroupCollect(RingGroup ringGroup) {
		foreach(Ring ring in ringGroup.rings) {
			if(collecting.Contains(ring) || collectingToHud.Contains(ring)) {
				collecting.Remove(ring);
				collectingToHud.Remove(ring);
				FinalRingCollection(ring);
			}
		}
	}
	
	void FinalRingCollection(Ring aRing) {
		AddRings(aRing._value);
		// Flags are cleared so the ring can be collected again if reused; only the renderer is
		// hidden.
		aRing.collected = false;
		aRing.movedToHud = false;
		aRing.myRenderer.enabled = false;
	}
	
	bool Equals(Color arg1, Color arg2) {
		if(arg1.r == arg2.r && arg1.g == arg2.g  && arg1.b == arg2.b && arg1.a == arg2.a) { return true; }
		else { return false; }
	}

	public IEnumerator RingTimeout(Ring ring) {
		yield return new WaitForSeconds(0.15f);
		// Forcing movedToHud after 0.15 s makes Update credit the ring even if it never reaches
		// RingCollector.
		if(!ring.movedToHud) { // IN CASE THEY ALREADY COLLIDED WITH THE GOOD RIGID BODY, AND WENT TO FLYING
			ring.movedToHud = true;
		}
		
		GemParticleManager gemManager = GemParticleManager.instance;
		if(gemManager) {
			gemManager.gemsToSparkle.Remove(ring.transform);
		}
	}
}
