/*
 * Decides how the player reacts to each physical contact, based on the tag of the object touched.
 * Ramps and pool guys set the vertical launch speed. Powerups are either collected as bucks or
 * spins, or kept in currPowerup or currMount and started as coroutines. Every other hazard either
 * starts a stumble coroutine or starts a death. A death sets isPlayingDeath and dying, cross-fades
 * a death animation, records currentDeathType and schedules GameOverTimeOut from that animation's
 * length. The guard at the top then ignores later contacts. While boosting, only a short list of
 * pass-through reactions runs. At the end, any held powerup or mount is detached once dying is
 * set.
 */
using UnityEngine;

public partial class PlayerController : MonoBehaviour
{
	// Where all the magic happens
	void OnCollisionEnter(Collision hit)
	{
        // The tile is read once per contact, and every tile-based choice below uses this snapshot.
        // The wall checks read tileGenerator.currentTileSet separately.
        Tile tile = tileGenerator.currentTile;
		GameObject go = hit.gameObject;

		// A StumbleCar contact still gets through while only dying is set. Nothing gets through
		// once isPlayingDeath or dead is true.
		if (isPlayingDeath || dead || (dying && !go.CompareTag("StumbleCar")))
		{
			return;
		}
		
		// Ramps and pool guys share this branch, which always returns, so these two tags never
		// reach the hazard checks further down.
		if (go.CompareTag("Ramp") || go.CompareTag("PoolGuy")) {
			// On a ToRoof tile the player is flagged as on a ramp instead of being given launch
			// speed. While boosting, nothing in this branch changes.
			if(tile.myType == Tile.TileType.ToRoof) {
					// Jump onto a roof
					if(!boosting){
					// The model is pitched -32.2 degrees to match the ramp only while mounted and
					// not yet flagged ramp. Because ramp is set just after, later contacts skip
					// the pitch while it stays true.
					if( myTransform.rotation.eulerAngles.x != 32.2f && currMount != null && !ramp ){
						modelOffset.rotation *= Quaternion.Euler( -32.2f, 0f, 0f );
					}
					
						jumping = false;
						ramp = true;
					}
					
			} else if(tile.myType == Tile.TileType.JumpSlideAvoidDeath && sliding > 0){
				//We just slid under a ramp
				verticalSpeed = 0f;
				
			} else {
				// The launch speed is the tangent of the ramp's 32.2 degrees times 45% of runSpeed,
				// and a boost scales the base down to 75% first.
				verticalSpeed = Mathf.Tan(32.2f * Mathf.Deg2Rad) * ( boosting ? (runSpeed * 0.75f * 0.45f) : (runSpeed * 0.45f) );
			}
			//ignore pool guys while sliding
			if( sliding > 0 && tile.myTileSet != TileGenerator.TileSet.Yard && go.CompareTag("PoolGuy") ){
				// Outside the Yard tile set, sliding past a pool guy skips the knock-down. Any
				// vertical speed set above still applies.
				return;
			}
			
			// A pool guy knocks the player down through StumbleAnimation(true) only when the
			// player is neither shadowing nor boosting.
			if( go.CompareTag("PoolGuy") && !shadowing && !boosting ){
				//if the player slides beneath a pool guy he won't get knocked down.
				if( !(sliding > 0 && tile.myTileSet != TileGenerator.TileSet.Yard) ){
					StartCoroutine(StumbleAnimation(true));
				}
			}

			return;
		} else if(go.CompareTag("Powerup")){

			// The pickup's PowerupControl supplies its powerupType, which picks the branch, plus
			// the particle settings used when it is collected.
			PowerupControl pw = go.GetComponent<PowerupControl>();
			
			// Rings are taken off the current tile and handed to the RingPower coroutine. The
			// return keeps the contact out of the boost and hazard checks.
			if(pw.powerupType == PowerupManager.PowerupType.Rings){
				
				pw.RemoveFromScene(tileGenerator.currentTile);
				
				StartCoroutine(RingPower(pw));
				return;

			} else if(pw.powerupType == PowerupManager.PowerupType.BucketOCash){
				pw.RemoveFromScene(tileGenerator.currentTile);
				// The bucket pays buckValues[1] and the wad pays buckValues[0]. Each amount is
				// added to the run total, to StatsTracking, to the stored lifetime total and to
				// the HUD. These cash branches don't return, so the contact continues through the
				// tag checks below, where no test matches the Powerup tag.
				bucksCollected += buckValues[1];
                StatsTracking.buckCount += buckValues[ 1 ];
				soundManager.PlaySoundNoSource(bucketOfBucksSound, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);

				// The stored lifetime total is read with a default of 0, increased and written
				// back, so the first pickup ever stores just this amount.
				KeychainPrefs.SetInt("totalBucksCollected", KeychainPrefs.GetInt("totalBucksCollected", 0) + buckValues[1]);
				
				gameHud.DisplayBucks(buckValues[1]);
				
				// The pickup's own particle, its transform, its offset and its follow-jump flag
				// are passed on, so each powerup controls how its collection effect is placed.
				StartCoroutine( PlayParticlesFollowingStreaker( pw.particleOnActivate, go.gameObject.transform, pw.activatedParticleOffset, pw.particlesFollowJump ));
				
			} else if(pw.powerupType == PowerupManager.PowerupType.WadOCash){
				
				pw.RemoveFromScene(tileGenerator.currentTile);
		
				bucksCollected += buckValues[0];
                StatsTracking.buckCount += buckValues[ 0 ];
                soundManager.PlaySoundNoSource(bucksSound, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);
				
				KeychainPrefs.SetInt("totalBucksCollected", KeychainPrefs.GetInt("totalBucksCollected", 0) + buckValues[0]);
				
				gameHud.DisplayBucks(buckValues[0]);
				
				StartCoroutine( PlayParticlesFollowingStreaker( pw.particleOnActivate, go.gameObject.transform, pw.activatedParticleOffset, pw.particlesFollowJump ));
				
			} else if(pw.powerupType == PowerupManager.PowerupType.FreeSpin){
				//Collected a free spin
				pw.RemoveFromScene(tileGenerator.currentTile);
				
				// A free spin is counted in four places: the run counter, StatsTracking, the
				// inventory as an Earned consumable, and the stored lifetime total.
				spinsCollected++;
                StatsTracking.spinCount++;
                soundManager.PlaySoundNoSource(freeSpinSound, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);

                InventoryManager.instance.AddItemCount(InventoryManager.ComsumableType.Spins, 1, InventoryManager.TransactionType.Earned );
				
				KeychainPrefs.SetInt("totalSpinsCollected", KeychainPrefs.GetInt("totalSpinsCollected", 0) + 1);
				
				gameHud.DisplaySpins();
				
				StartCoroutine( PlayParticlesFollowingStreaker( pw.particleOnActivate, go.gameObject.transform, pw.activatedParticleOffset, pw.particlesFollowJump ));
			} else if(!anyPowerUpActive || ( currMount != null && currPowerup == null && pw.powerupType == PowerupManager.PowerupType.Shadow ) || ( (currPowerup.powerupType ==  PowerupManager.PowerupType.Shadow || currPowerup.powerupType ==  PowerupManager.PowerupType.Vacuum) && pw.isMount )){ //if one is already in place, don't bother!
				
				FlameButtOff(); //Turn off flame if it's on
				
				// Mounts and timed powers are kept in separate fields, so the player can hold one
				// of each at once, as the condition above allows.
				if(pw.isMount){
					currMount = pw;
				} else {
					currPowerup = pw;
				}
				
				pw.RemoveFromScene(tileGenerator.currentTile);
				
				// Pelican first drops any mount and attaches to the hand bone. The boost distance
				// is GameValues.PELICAN_DISTANCE, unless the Invulnerability upgrade value is
				// positive, in which case it replaces that distance. For example, an upgrade value
				// of 0 keeps the default, while 300 gives 300.
				if(pw.powerupType == PowerupManager.PowerupType.Pelican){
					if(currMount)
					{
						LoseMount("run");
					}
					
					pw.Activate1(handBoneForPelican);
					float boostDist = GameValues.PELICAN_DISTANCE;
					float upgradeValue = InventoryManager.instance.GetUpgradeValue( InventoryManager.UpgradeableType.Invulnerability );
					if( upgradeValue > 0f ){
						boostDist = upgradeValue;
					}
					StartCoroutine(BoostPower( runSpeed, Distance, boostDist, pw ));

				} else if(pw.powerupType == PowerupManager.PowerupType.Shadow){
					
					// Shadow removes the beehive and bra props from the head and stops the beehive
					// loop. It then returns to the current run animation before ShadowPower
					// starts.
					if(beehiveInstantiated != null)
					{
						Destroy(beehiveInstantiated.gameObject);
						beehiveInstantiated = null;
						if(beehiveLoop)
						{
							beehiveLoop.Stop();
						}
					}
					if(braInstantiated != null)
					{
						Destroy(braInstantiated.gameObject);
						braInstantiated = null;
					}
					
					_animation.CrossFade(GetCurrentRunAnim());

					StartCoroutine(ShadowPower(pw));

				} else if(pw.powerupType == PowerupManager.PowerupType.Vacuum){				
					// Vacuum attaches to the lower spine rather than to modelOffset like the ride
					// mounts.
					pw.Activate1(spineBottom);
					StartCoroutine(VacuumPower(pw));
					
				} else if(pw.powerupType == PowerupManager.PowerupType.Tricycle){

					// Each ride mount attaches to modelOffset and starts its ride only if that
					// same ride isn't already running. The pickup has already been stored in
					// currMount and removed from the tile either way.
					if(!tricycling){
						
						pw.Activate1(modelOffset);
					
						StartCoroutine(RideTricycle(pw));
					}
	
				} else if(pw.powerupType == PowerupManager.PowerupType.Mower){

					if(!mowing){
						
						pw.Activate1(modelOffset);
					
						StartCoroutine(RideMower(pw));
					}
	
				} else if(pw.powerupType == PowerupManager.PowerupType.Pogo){

					if(!pogoing){
						
						pw.Activate1(modelOffset);
					
						StartCoroutine(RidePogo(pw));
					}
	
				} else if(pw.powerupType == PowerupManager.PowerupType.Skateboard){
					
					if(!skateboarding){
						
						pw.Activate1(modelOffset);
					
						StartCoroutine(RideSkateboard(pw));
					}
	
				}
				
				// An activated pickup stops here and never reaches the boost or hazard handling.
				return;
			}
		}
		
		// While boosting, no obstacle starts a death or a stumble. Walls, stumbles and chasers are
		// passed through, moveables and power lines give a small hop, cars and trucks bounce the
		// player, and trees shed leaves. The rest of the hazard handling sits in the else.
		if(boosting){
			if(go.CompareTag("Walls") || go.CompareTag("Stumble") || go.CompareTag("Chaser")){
				// With this object's collider disabled, the player passes through it and it raises
				// no further contacts.
				hit.collider.enabled = false;
			}
			if(go.CompareTag("Moveable") || go.CompareTag("Powerline")){ //For streakers
				verticalSpeed = 2f;
				if( go.CompareTag("Moveable") ){
					// The moveable's rigidbody is pushed opposite the first contact's normal with
					// a force of 302.
					hit.rigidbody.AddForce( hit.contacts[0].normal * -302f );
				}
			}
			// The substring test catches every tag containing Car, so StumbleCar and CarDeath both
			// bounce the player.
			if(go.CompareTag("TruckSplat") || go.tag.Contains("Car")){
				StartCoroutine( BounceOffSomething() );
			}
			if(go.CompareTag("Tree")){
				StartCoroutine( PlayParticleAndDie(leaveParticle) );
			}
			
			PlaySoundForObject(go);
			
		} else {
			// Walls are matched by substring, so any tag containing Walls lands here.
			if(go.tag.Contains("Walls") && !isPlayingDeath){
				
				lastHit = hit.transform;
				
				//Prevent sliding into the fence all the time
				if(tileGenerator.currentTileSet != TileGenerator.TileSet.Roof)
                {
					// Off roof tiles, a wall touched side-on is ignored. When the player runs
					// along x and the contact normal lies mostly along z (absolute value above
					// 0.9), the wall is parallel to the run. For example, with moveDirection
					// (1,0,0), a normal of (0,0,-1) returns here, while (-1,0,0) carries on.
					if(Mathf.Abs(moveDirection.x) == 1 &&  Mathf.Abs(hit.contacts[ 0 ].normal.z) > .9f  )
					{
						return;
					}
					// This is the same side-on test for running along z, against the normal's x
					// component.
					if( Mathf.Abs( moveDirection.z ) == 1f && Mathf.Abs( hit.contacts[ 0 ].normal.x ) > .9f  )
					{
						return;
					}
				}
                
				// On tiles with a slide collider, a sliding player passes through the wall with
				// its collider disabled.
				if( tile.slideCollider != null && sliding > 0 ){ //We're sliding under these
					hit.collider.enabled = false;
                    return;
				}
				// The tile name is matched against Turn and T_ below to recognise turn tiles.
				string tname = tile.name;
                //Hitting a fence while sliding. Not allowed

				if(sliding > 0 && tileGenerator.currentTileSet != TileGenerator.TileSet.Yard)
				{
						// Any wall hit while sliding outside the Yard set is a death. The shadow
						// material is restored, running stops, butt sparks stop and the
						// slide-into-wall animation plays. Game over follows 1.5 s after that
						// animation ends.
						if(shadowing){
							playerRenderer.material = origMaterial;
						}
						Running(false);
						_animation.CrossFade("slideIntoWallDeath");
						isPlayingDeath = true;
						dying = true;
						buttSparks.emit = false;
						
						currentDeathType = GameOverScript.DeathType.SlideIntoWall;
						// Random.Range with integers excludes its maximum, so any element of
						// fenceImpact can be picked.
						soundManager.PlaySoundNoSource(fenceImpact[Random.Range(0, fenceImpact.Length)], soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);
						UtilScript.Log("We don't have a sound for slideIntoWallDeath");
						StartCoroutine(GameOverTimeOut( _animation["slideIntoWallDeath"].length+1.5f, false ) );
				} else if((jumping || tileGenerator.currentTileSet == TileGenerator.TileSet.Yard) && (tname.Contains("Turn") || tname.Contains("T_"))){ //hitting them on the ground running
									if(shadowing){
										playerRenderer.material = origMaterial;
									}
									
									Running(false);
									_animation.CrossFade("hedgeDeath");
									isPlayingDeath = true;
									currentDeathType = GameOverScript.DeathType.Hedge;
									dying = true;
									if(Random.value < .5f){
										soundManager.PlaySoundNoSource(hedge1, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);
									} else {
										soundManager.PlaySoundNoSource(hedge2, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);
									}
									StartCoroutine(GameOverTimeOut( _animation["hedgeDeath"].length + .5f, false ) );
									StartCoroutine(FallIntoHedges( _animation["hedgeDeath"].length, true ) );
									StartCoroutine(PlayParticleAndDie(leaveParticle));
				#region kill fence
				} else if(tileGenerator.currentTileSet == TileGenerator.TileSet.Normal && (tname.Contains("Turn") || tname.Contains("T_")))
                {
                            //Running into fence
                            if(shadowing)
                            {
                                playerRenderer.material = origMaterial;
                            }
                            
                            // This branch handles running into a fence on a turn tile in the
                            // Normal set. Stars and wood splinters play, and HeadStuckInFence is
                            // given the animation length plus 1.5 s. No GameOverTimeOut is started
                            // in this branch.
                            Running(false);
                            isPlayingDeath = true;

                            _animation.CrossFade("runIntoWall");
                            dying = true;
                            StartCoroutine(PlayParticleAndDie(starParticle));
                            if(tileGenerator.currentTileSet == TileGenerator.TileSet.Yard)
                            {
                                if(Random.value < .5f)
                                {
                                    soundManager.PlaySoundNoSource(hedge1, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);
                                } else {
                                    soundManager.PlaySoundNoSource(hedge2, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);
                                }
                            }
                            // The player is snapped 1.4 units from the tile centre along the run
                            // axis, keeping the other coordinates. For example, with a centre x of
                            // 10 and moveDirection.x of -1, x becomes 8.6.
                            if(Mathf.Abs(moveDirection.x) == 1)
                            {
                                myTransform.position = new Vector3(tileGenerator.currentTileCenter.x + moveDirection.x * 1.4f, myTransform.position.y, myTransform.position.z);
                            } else {
                                myTransform.position = new Vector3(myTransform.position.x, myTransform.position.y, tileGenerator.currentTileCenter.z + moveDirection.z * 1.4f);
                            }
                            soundManager.PlaySoundNoSource(fenceImpact[Random.Range(0, fenceImpact.Length)], soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);

                            StartCoroutine(PlayParticleAndDie(woodParticle));
                            StartCoroutine(HeadStuckInFence(_animation["runIntoWall"].length + 1.5f));
							currentDeathType = GameOverScript.DeathType.Fence;
				#endregion
				} else if(tile.turn){
							//This should have had a sound/animation
							StartCoroutine( GameOverTimeOut(0f, false) );
							// On any other turn tile, a wall hit ends the game with no delay and
							// no death animation, and the tag and tile name are logged. A wall hit
							// on a non-turn tile that isn't sliding matches none of these cases
							// and causes no death.
							UtilScript.Log("We don't have a death sound/animation for " + go.tag + " on tile " + tile.name );
				}
			}
			//Streaker script stuff
			if(go.CompareTag("RoofSide")){
				// A roof side is handled by HandleRoofDeath whether or not a wall branch ran
				// above.
				HandleRoofDeath();
			}
		
		// While shadowing, the contact only plays the object's sound and stops here. Only
		// ToRoofSplat and pits on roof turn tiles still run the hazard chain below.
		if((shadowing && !go.CompareTag("ToRoofSplat")) && !(go.CompareTag("Pit") && tile.myTileSet == TileGenerator.TileSet.Roof && tile.turn)){
			PlaySoundForObject(go);
			return;
		}

			// Because && binds tighter than ||, this reads as a TruckSplat hit while not sliding,
			// or any ToRoofSplat hit. So ToRoofSplat kills even while the player is sliding.
			if( go.CompareTag("TruckSplat") && sliding == 0 || go.CompareTag("ToRoofSplat") ){
				if(shadowing){
					playerRenderer.material = origMaterial;
				}
				_animation.Stop();
				isPlayingDeath = true;
				_animation.CrossFade("runSplat");
				dying = true;
				StartCoroutine( PlayParticleAndDie(starParticle) );
				
				soundManager.PlaySoundNoSource(flatbedStumble2, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1.0f, 0f);

				StartCoroutine(GameOverTimeOut(_animation["runSplat"].length  + 1.5f, false));
				// Falling into hedges starts at 75% of runSplat, and game over comes 1.5 s after
				// it ends. For example, a 2 s clip gives the hedges at 1.5 s and game over at 3.5
				// s.
				StartCoroutine(FallIntoHedges(_animation["runSplat"].length * .75f, false));	
				
				// Both splat tags share one sequence, and only the recorded death type differs.
				if(go.CompareTag("TruckSplat")){
					currentDeathType = GameOverScript.DeathType.MovingTruck;
				} else {
					currentDeathType = GameOverScript.DeathType.ToRoofSplat;
				}
				
			} else if(go.CompareTag("Flatbed") && sliding == 0)
			{
				// A flatbed hit while not sliding is a death, with FallIntoHedges started
				// immediately.
				Running(false);
				isPlayingDeath = true;
				
				_animation.CrossFade("flatbedDeath");
				dying = true;
				
				soundManager.PlaySoundNoSource(flatbedStumble1, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1.0f, 0f);
				
				StartCoroutine(GameOverTimeOut( _animation["flatbedDeath"].length + 1f, false));
				StartCoroutine(PlayParticleAndDie(starParticle));
				currentDeathType = GameOverScript.DeathType.Flatbed;
				StartCoroutine(FallIntoHedges(0f, false));
			} else if(go.CompareTag("Manhole")){
				
				Running(false);
				
				// The scale zeroes y and flips x and z, so the player is placed 1.4 units behind
				// the manhole along the run, at the manhole's height. For example, running +z with
				// the manhole at (5,0,20) puts the player at (5,0,18.6).
				Vector3 tmp = Vector3.Scale(moveDirection, new Vector3(-1.4f, 0f, -1.4f));
				myTransform.position = go.transform.position + tmp;

				isPlayingDeath = true;
				
				pauseShift = true;
				
				dying = true;
				_animation.CrossFade("manholeDeath");
				// The blob shadow is hidden for the drop, and DropStreaker is then run with the
				// same animation name.
				blobShadowProjector.renderer.enabled = false;
				
				StartCoroutine(GameOverTimeOut( _animation["manholeDeath"].length+ 1f, true ));
				
				StartCoroutine( DropStreaker("manholeDeath") );

				// The voice line is timed to 90% of the manhole animation.
				StartCoroutine(PlaySoundDelayed(manholeVO, _animation["manholeDeath"].length * 0.9f, SoundManager.SoundType.VO));
				
				currentDeathType = GameOverScript.DeathType.Manhole;
				
			}else {

				// Jumping into a pit, trench or pool uses the jump variant of the death. A plain
				// run into them is handled in the else further down.
				if(jumping && ( go.CompareTag("Pit") || go.CompareTag("Trench") || go.CompareTag("Pool"))){
					if(shadowing){
						playerRenderer.material = origMaterial;
					}
					pauseShift = true;
					
					// StartRunningAgain is stopped by name. Unity's string form of StopCoroutine
					// only affects coroutines that were started with that same string.
					StopCoroutine("StartRunningAgain");
					// The impact particles are delayed by 1 s, with the first water child at 0.5
					// s. The splash sound below is delayed by waterParticle.startDelay, so it
					// follows whatever that value ends up as.
					dustParticle.startDelay = 1f;
					
					waterParticle.startDelay = 1f;
					foreach(ParticleSystem ps in waterParticle.GetComponentsInChildren<ParticleSystem>()){
							ps.startDelay = 1f;
					}
					waterParticle.transform.GetChild(0).GetComponent<ParticleSystem>().startDelay = .5f;
					
					_animation.Stop();
					isPlayingDeath = true;
					
					_animation.CrossFade("jumpIntoPitDeath");
					dying = true;
					
					StartCoroutine(GameOverTimeOut( _animation["jumpIntoPitDeath"].length + 1f, true ));
					
					// On roof tiles the player falls off the house over the animation's length.
					// Elsewhere PullBackToCenter runs for the same time.
					if(tile.myTileSet == TileGenerator.TileSet.Roof)
					{
						StartCoroutine( FallOffHouse( _animation ["jumpIntoPitDeath"].length ) );
					} else {
						StartCoroutine( PullBackToCenter( _animation["jumpIntoPitDeath"].length, true ) );
					}
					if( go.CompareTag("Pool") ){
						StartCoroutine(PlayParticleAndDie(waterParticle));
						StartCoroutine(PlaySoundDelayed(poolSplashSound, waterParticle.startDelay, SoundManager.SoundType.GameSounds));
						// A pool whose tile accessory has Koi in its name is recorded as a koi
						// pond death instead of a plain pool death.
						if(tile.accessory != null && tile.accessory.name.Contains("Koi") ){
							currentDeathType = GameOverScript.DeathType.KoiPond;
						} else {
							currentDeathType = GameOverScript.DeathType.Pool;
						}
					} else if( go.CompareTag("Pit") && tile.myTileSet != TileGenerator.TileSet.Roof ){
						currentDeathType = GameOverScript.DeathType.Pit;
						StartCoroutine(PlayParticleAndDie(dustParticle));
						StartCoroutine(PlaySoundDelayed(pitImpact[Random.Range(0, pitImpact.Length)], dustParticle.startDelay, SoundManager.SoundType.GameSounds));
					} else {
						// Trenches anywhere and pits on roof tiles both end up here and are
						// recorded as FallOffRoof. The impact sound waits for the whole animation.
						currentDeathType = GameOverScript.DeathType.FallOffRoof;
						StartCoroutine(PlaySoundDelayed(pitImpact[Random.Range(0, pitImpact.Length)], _animation["jumpIntoPitDeath"].length, SoundManager.SoundType.GameSounds));
					}
				} else {			
					
					// Running into a pit, pool or trench delays the impact effects to 1.6 s and
					// gives game over 1.5 s after the animation.
					if(go.CompareTag("Pit") || go.CompareTag("Pool") || go.CompareTag("Trench")){
						dustParticle.startDelay = 1.6f;
						
						waterParticle.startDelay = 1.6f;
						foreach(ParticleSystem ps in waterParticle.GetComponentsInChildren<ParticleSystem>()){
								ps.startDelay = 1.6f;
						}
						
						Running(false);
						isPlayingDeath = true;
						
						_animation.CrossFade("runIntoPitDeath");
						dying = true;
						
						StartCoroutine(GameOverTimeOut( _animation["runIntoPitDeath"].length + 1.5f, true ));
						if( go.CompareTag("Pool") ){
							StartCoroutine( DropStreaker("runIntoPitDeath") );
							StartCoroutine(PlayParticleAndDie(waterParticle));
							StartCoroutine(PlaySoundDelayed(poolSplashSound, waterParticle.startDelay, SoundManager.SoundType.GameSounds));
							if(tile.accessory != null && tile.accessory.name.Contains("Koi") ){
								currentDeathType = GameOverScript.DeathType.KoiPond;
							} else {
								currentDeathType = GameOverScript.DeathType.Pool;
							}
						} else {
							// For trenches and roof pits no death type is set here, so
							// currentDeathType keeps whatever value it already held.
							if(go.CompareTag("Pit") && tile.myTileSet != TileGenerator.TileSet.Roof){
								currentDeathType = GameOverScript.DeathType.Pit;
							}
							StartCoroutine( DropStreaker("runIntoPitDeath") );
							StartCoroutine(PlayParticleAndDie(dustParticle));
							StartCoroutine(PlaySoundDelayed(pitImpact[Random.Range(0, pitImpact.Length)], dustParticle.startDelay, SoundManager.SoundType.GameSounds));
						}
					} else if( go.CompareTag("TrenchSide") || go.CompareTag("PoolSide") ){
						// The sign of dotProd shows which side of the tile centre the hit object
						// lies on, relative to the run. Running +z with the side at x 12 and the
						// centre at x 10 gives 2, which means right. Running +x with the side at z
						// 8 and the centre at z 10 gives -1·1·(-2) = 2, also right.
						float dotProd = 0f;
						if(Mathf.Abs(moveDirection.x) == 1f)
						{
							dotProd = -1f * moveDirection.x * (hit.transform.position.z - tileGenerator.currentTileCenter.z);
							
						} else {
							dotProd = moveDirection.z * (hit.transform.position.x - tileGenerator.currentTileCenter.x);
						}

						dustParticle.startDelay = 0.3f;
						
						waterParticle.startDelay = 0.3f;
						// The children's delay is set after the root's, and
						// GetComponentsInChildren includes the root's own system. The first child
						// is then set last, to 0.5 s.
						foreach(ParticleSystem ps in waterParticle.GetComponentsInChildren<ParticleSystem>()){
								ps.startDelay = 1f;
						}
						waterParticle.transform.GetChild(0).GetComponent<ParticleSystem>().startDelay = .5f;
						
						string anim = string.Empty;
						// A plain side that is neither a trench nor a pool side is a roof slip,
						// with its direction taken from dotProd.
						if(!tile.trench && !go.CompareTag("PoolSide")){
							anim = dotProd > 0f ? "slipOffRoofRight" : "slipOffRoofLeft";
							currentDeathType = GameOverScript.DeathType.FallOffRoof;
							
						} else if(go.CompareTag("PoolSide")){
							
							StartCoroutine(PlayParticleAndDie(waterParticle));
							
							StartCoroutine(PlaySoundDelayed(poolSplashSound, waterParticle.startDelay, SoundManager.SoundType.GameSounds));
							anim = "slipOffRoofLeft";
							currentDeathType = GameOverScript.DeathType.Pool;
						} else if(tile.directionReference != null){
								// For trenches the side comes from the tile's direction reference
								// in the player's local space. A negative x means the reference is
								// to the player's left. For example, a diff.x of -0.5 gives
								// slipOffRoofLeft.
								Vector3 diff = myTransform.InverseTransformPoint(tile.directionReference.position);
								if(diff.x < 0f){
									anim = "slipOffRoofLeft";
								} else {
									anim = "slipOffRoofRight";
								}
							StartCoroutine(PlayParticleAndDie(dustParticle));
							
							StartCoroutine(PlaySoundDelayed(pitImpact[Random.Range(0, pitImpact.Length)], dustParticle.startDelay, SoundManager.SoundType.GameSounds));
							currentDeathType = GameOverScript.DeathType.SlideIntoTrench;
						} else {
							UtilScript.LogError("Something has gone terribly wrong deciding which direction to fall in");
						}

						// Clearing targetShift before the slip stops any pending lane shift toward
						// a target.
						targetShift = 0f;
						Running(false);
						isPlayingDeath = true;
						
						_animation.CrossFade(anim);
						dying = true;
						
						UtilScript.Log("We don't have a death sound for slipping sideways into a trench");
						StartCoroutine(GameOverTimeOut( _animation[anim].length+ .5f, true ));
						
					} else if( go.CompareTag("RoofPit") ){
						// A roof pit is handled by HandleRoofDeath, like a roof side.
						HandleRoofDeath();
					} else if(go.CompareTag("Powerline") && sliding == 0){
						// A power line hit while not sliding is a death. The player turns black
						// over the animation's length, and FallIntoHedges starts after half a
						// second.
						soundManager.PlaySoundNoSource(powerlinesSound, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1.0f, 0f);
						
						Running(false);
						isPlayingDeath = true;
						
						_animation.CrossFade("powerLineDeath");
						dying = true;
						
						StartCoroutine(GameOverTimeOut( _animation["powerLineDeath"].length + 1f, false));
						
						StartCoroutine(FallIntoHedges(.5f, false));
						
						StartCoroutine( TurnBlack(_animation["powerLineDeath"].length) );
						StartCoroutine(PlayParticleAndDie(lightningParticle));
						currentDeathType = GameOverScript.DeathType.Powerline;
					} else if(go.CompareTag("Tree") && sliding == 0){
						// A tree branch hit while not sliding is a death, with the hedge sound,
						// stars and leaves.
						soundManager.PlaySoundNoSource(hedge1, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1.0f, 0f);
						
						Running(false);
						isPlayingDeath = true;
						
						_animation.CrossFade("treeDeath");
						dying = true;
						
						StartCoroutine(GameOverTimeOut( _animation["treeDeath"].length + .5f, false ));
						StartCoroutine(FallIntoHedges(.5f, false));
						StartCoroutine(PlayParticleAndDie(starParticle));
						StartCoroutine(PlayParticleAndDie(leaveParticle));
						currentDeathType = GameOverScript.DeathType.TreeBranch;
					} else if( go.CompareTag("ClothesLine") && sliding == 0 ){

						// The clothesline sets no death flags and only starts a timed stumble. Any
						// previous bra is replaced, though currentDeathType is still set to
						// ClothesLine.
						if(braInstantiated != null){
							Destroy(braInstantiated.gameObject);
						}
						
						myCam.ScreenShake(false);
						
						braInstantiated = (Transform)Instantiate(braPrefab, headEndJoint.position, Quaternion.identity);
						braInstantiated.localScale = headJoint.localScale;
						braInstantiated.parent = headEndJoint;	
						// The bra is parented to the head end joint. Its y offset is divided by
						// the head joint's y scale, and its scale is copied from that joint.
						braInstantiated.localPosition = new Vector3(0f, GetHeadBraOffset() / headJoint.localScale.y, 0f);
						braInstantiated.localRotation = Quaternion.identity;

						
						Running(false);
						// Comparing currMount to false uses Unity's object-to-bool conversion, so
						// the stumble animation plays only with no mount. The timer always uses
						// the beehive stumble length.
						if( currMount == false )
						{
							_animation.CrossFade("beehiveStumble");
						}
						StartCoroutine(ClothesLineTimer( braInstantiated, _animation["beehiveStumble"].length));
						currentDeathType = GameOverScript.DeathType.ClothesLine;
					} else if( jumping && go.CompareTag("CarDeath") ){
						
						// The player is moved to the nearest car-top point. Starting minDist at
						// 1000 means a point only wins if it is closer than 1000 units. If none
						// is, the player stays where it is.
						float minDist = 1000f;
						Transform closest = myTransform;
						foreach(Transform tr in tile.accessory.carTopPositions){
							float temp = Vector3.Distance(myTransform.position, tr.position);
							if(temp < minDist){
								minDist = temp;	
								closest = tr;
							}
						}
						
						myTransform.position = closest.position;
						
						pauseShift = true;
						string anim = "carDeathJump";
						Running(false);
						isPlayingDeath = true;
						
						_animation.CrossFade(anim);
						dying = true;
						
						soundManager.PlaySoundNoSource(carStumble1, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1.0f, 0f);
						
						StartCoroutine(GameOverTimeOut( _animation[anim].length+ 1f, false ));
						StartCoroutine(PlayParticleAndDie(starParticle));
						
						currentDeathType = GameOverScript.DeathType.Car;
					} else if( !jumping && go.CompareTag("CarDeath") ){
						// A car hit while not jumping pushes the model sideways based on the side
						// the player is on. On a CarRow accessory the right side shifts by -2.5
						// and the left by -1. On other accessories these values are swapped.
						// startGame is also cleared.
						targetShift = OnRightSide() ? 1 : -1;
						tileGenerator.startGame = false;
						float xshift = 0f;
						if( tile.accessory.name.Contains("CarRow") ){
							xshift = OnRightSide() ? - 2.5f : -1f;
						} else {
							xshift = OnRightSide() ? -1f : -2.5f;
						}
						// Transform.Translate defaults to local space, so the model offset moves
						// 0.5 up and xshift along its own z.
						modelOffset.Translate(0f, .5f, xshift );
						
						string anim = "carCollide";
						Running(false);
						isPlayingDeath = true;
						
						_animation.CrossFade(anim);
						dying = true;
						
						soundManager.PlaySoundNoSource(carStumble2, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1.0f, 0f);
						
						StartCoroutine(GameOverTimeOut( _animation[anim].length+ 1f, false ));
						StartCoroutine(PlayParticleAndDie(starParticle));
						
						currentDeathType = GameOverScript.DeathType.Car;
					} else if( go.CompareTag("Beehive") && sliding == 0){
						// Any earlier beehive is replaced, and the new one sits at a fixed offset
						// under the head's parent. The hit sound plays at double volume.
						if(beehiveInstantiated){
							Destroy(beehiveInstantiated.gameObject);
						}
						beehiveInstantiated = (Transform)Instantiate( beehivePrefab );
						beehiveInstantiated.parent = headJoint.parent;
						beehiveInstantiated.localPosition = new Vector3(0f, -0.3225f, 0f);
						myCam.ScreenShake(false);
						
						soundManager.PlaySoundNoSource(beehiveHitSound, soundManager.GetSoundVol()*2f, SoundManager.SoundType.VO, 1.0f, 0f);
						
						// Only a player on foot stops running and loops the beehive stumble.
						// BeehiveTimer runs either way.
						if(!currMount)
						{
							Running(false);
							_animation["beehiveStumble"].wrapMode = WrapMode.Loop;
							
							_animation.CrossFade("beehiveStumble");
						}
						
						StartCoroutine(BeehiveTimer(hit.transform, _animation["beehiveStumble"].length));
					} else if( go.CompareTag("Banana") ){
						
						 // The mower ignores banana peels entirely.
						 if(mowing){
						 	return;
						}

						
						// A banana clears any earlier peel and paint bucket, stops the Slide
						// coroutine, resets sliding and the butt effects, turns off the flame and
						// counts the hit.
						if(bananaPeel){
							Destroy(bananaPeel.gameObject);
						}
						if(paintBucket){
							paintBucketing = false;
							Destroy(paintBucket.gameObject);
						}
						StopCoroutine("Slide");
						sliding = 0;
						buttSparks.emit = false;
						buttSmoke.emit = false;
						FlameButtOff();
						hitBanana++;
							// A mounted player loses the mount instead of slipping. On foot, a
							// peel is attached to the foot, the chaser trips and BananaStumble
							// runs.
							if(currMount){
								StartCoroutine(StumbleAndLoseMount());
								return;
							} else {
								
								Transform bp = (Transform)Instantiate( bananaPrefab );
								bp.transform.parent = footJoint;
								bp.transform.localPosition = Vector3.zero;
								bp.transform.localRotation = Quaternion.identity;
								bananaPeel = bp;
								
								Running(false);
								_animation.CrossFade("bananaPeelEnter");
								originalChaser.Trip(false);
								soundManager.PlaySoundNoSource(bananaVO, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);
								StartCoroutine(BananaStumble(bp, hit.transform, true));	
							}
					} else if( go.CompareTag("Hydrant") ){
						
						// A mower with the upgrade at level 2 or more ploughs through hydrants,
						// but they are still counted.
						if(mowing && InventoryManager.instance.GetUpgradeValue(InventoryManager.UpgradeableType.MowerUpgrade) >= 2.0f ){
							hitHydrant++;
							return;
						}
							
						if(currMount){
							LoseMount(null);
						}
						
						
						FlameButtOff();
						
						hitHydrant++;
						// The hydrant's local x sign picks the stumble side. If x is exactly 0,
						// only an error is logged, although tripping has already been set.
						Vector3 localPos = myTransform.InverseTransformPoint(hit.transform.position);
						
						originalChaser.Trip(false);
						tripping = true;
						if( localPos.x < 0f ){
							StartCoroutine(HydrantStumble(true));
						} else if( localPos.x > 0f ){
							StartCoroutine(HydrantStumble(false));
						} else {
							UtilScript.LogError("Strange direction returned from InverseTransformPoint in Hydrant script");
						}
					} else if( go.CompareTag("PaintBucket")){
						
						// While a bucket is already attached, further buckets are ignored. On the
						// mower they only make a sound.
						if(paintBucket){
							return;
						}
						if(mowing){
							soundManager.PlaySoundNoSource(paintCanMountHit, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1.0f, 0f);
							return;
						}
						
						
						if(bananaPeel){
							Destroy(bananaPeel.gameObject);
						}
						StopCoroutine("Slide");
						sliding = 0;
						buttSparks.emit = false;
						buttSmoke.emit = false;
						FlameButtOff();
						soundManager.PlaySoundNoSource(paintCanHit, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);
						
						if(currMount){
							StartCoroutine(StumbleAndLoseMount());
							return;
						} else {
							paintBucketing = true;
							// The bucket is attached to the knee at a fixed local offset, pitched
							// -20 degrees.
							Transform tr = (Transform)Instantiate( paintBucketPrefab );
							tr.transform.parent = kneeJoint;
							tr.transform.localPosition = new Vector3(-0.0755038f, -0.4886838f, 0.2359197f);
							Quaternion rot = Quaternion.identity;
							rot.eulerAngles = new Vector3(-20f, 0f, 0f);
							tr.transform.localRotation = rot;
							paintBucket = tr;
							Running(false);
							_animation.CrossFade("paintBucketInitialHit");
							StartCoroutine(BucketStumble(tr, hit.transform, _animation["paintBucketInitialHit"].length, true));
						}
					} else if( go.CompareTag("FlowerPots") ){
						// Flower pots are knocked away opposite the contact normal with a force of
						// 52. The gnome sound only starts if it isn't already playing.
						lastHit = hit.transform;
						
						hit.rigidbody.AddForce( hit.contacts[0].normal * -52f);
						if(!soundManager.IsPlaying(gnomeExplode))
						{
							soundManager.PlaySoundNoSource(gnomeExplode, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);
						}
						StartCoroutine( StumbleAnimation(false) );
						
							
					} else if( go.CompareTag("Barricade")) {
						
						lastHit = hit.transform;
						// Barricades, garbage cans and moveables use the gentler stumble only on
						// StumbleCenter tiles.
						if(tile.currentType != Tile.TileType.StumbleCenter){
							StartCoroutine( StumbleAnimation(true) );
						} else {
							StartCoroutine( StumbleAnimation(false) );
						}
						// A new fence sound starts only when neither fence clip is playing, so
						// sounds don't stack.
						if(go.CompareTag("Barricade") && !soundManager.IsPlaying(fenceImpact[0]) && !soundManager.IsPlaying(fenceImpact[1])){
							float f1 = Random.value;
							if(f1 < .5f){
								soundManager.PlaySoundNoSource(fenceImpact[0], soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);
							} else {
								soundManager.PlaySoundNoSource(fenceImpact[1], soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);
							}
						}
					} else if( go.CompareTag("GarbageCans") ){
						
						lastHit = hit.transform;
						
						if(tile.currentType != Tile.TileType.StumbleCenter){
							StartCoroutine( StumbleAnimation(true) );
						} else {
							StartCoroutine( StumbleAnimation(false) );
						}
						if(!soundManager.IsPlaying(garbage1) && !soundManager.IsPlaying(garbage2) && !soundManager.IsPlaying(garbage3)){
							float f2 = Random.value;
							// Random.value is split into thirds below 0.33, below 0.67 and above,
							// to pick one of three garbage sounds.
							if(f2 < .33f){
								soundManager.PlaySoundNoSource(garbage1, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);
							} else if(f2 < .67f){
								soundManager.PlaySoundNoSource(garbage2, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);
							} else {
								soundManager.PlaySoundNoSource(garbage3, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);
							}
						}
						
					} else if( go.CompareTag("GarbageBag")){
						
						lastHit = hit.transform;
						
						// Garbage bags and boxes reverse the test and use the gentler stumble only
						// on StumbleSide tiles.
						if(tile.currentType == Tile.TileType.StumbleSide){
							StartCoroutine( StumbleAnimation(false) );
						} else {
							StartCoroutine( StumbleAnimation(true) );
						}
						
						if( !soundManager.IsPlaying(cardboard1) && !soundManager.IsPlaying(cardboard2) && !soundManager.IsPlaying(cardboard3)){
							float f2 = Random.value;
							if(f2 < .33f){
								soundManager.PlaySoundNoSource(cardboard1, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);
							} else if(f2 < .67f){
								soundManager.PlaySoundNoSource(cardboard2, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);
							} else {
								soundManager.PlaySoundNoSource(cardboard3, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);
							}
						}
					}
				}
			}
				// This block runs only if no death started above.
				if(!isPlayingDeath){
					//This guy is to return for alternate deaths
					// A barricade has had its stumble and sound in the chain above.
					if( go.CompareTag("Moveable")){
		
						lastHit = hit.transform;
				
						if(tile.currentType != Tile.TileType.StumbleCenter){
							StartCoroutine( StumbleAnimation(true) );
						} else {
							StartCoroutine( StumbleAnimation(false) );
						}
						

						if( go.CompareTag("Barricade")){
							if(!soundManager.IsPlaying(fenceImpact[0]) && !soundManager.IsPlaying(fenceImpact[1])){
								float f1 = Random.value;
								if(f1 < .5f){
									soundManager.PlaySoundNoSource(fenceImpact[0], soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);
								} else {
									soundManager.PlaySoundNoSource(fenceImpact[1], soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);	
								}
							}
						} else if( !soundManager.IsPlaying(garbage1) && !soundManager.IsPlaying(garbage2) && !soundManager.IsPlaying(garbage3)){
							float f2 = Random.value;
							if(f2 < .33f){
								soundManager.PlaySoundNoSource(garbage1, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);
							} else if(f2 < .67f){
								soundManager.PlaySoundNoSource(garbage2, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);
							} else {
								soundManager.PlaySoundNoSource(garbage3, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);
							}
						}
					}
					// These tags only ever cause a stumble.
					if(	go.CompareTag("StumbleBox") || go.CompareTag("StumbleFlatbed") || go.CompareTag("Stumble") || go.CompareTag("StumbleCar") || go.CompareTag("Satellite") || go.CompareTag("ShortFence") || go.CompareTag("StumbleEdge") || go.CompareTag("StumbleMower") ){

                        // On tiles with a slide collider, sliding passes through any of these
                        // stumbles.
                        if( tile.slideCollider != null && sliding > 0 ){ //We're sliding under these
							hit.collider.enabled = false;
							return;
						}
						
						// A car stumble only shifts lanes when the tile has an accessory.
						// Otherwise both flags stay false and only the sound plays.
						if(go.CompareTag("StumbleCar") )
						{
							//Car hit!
							bool turnAway = false;
							bool fastAway = false;
							if( tile.accessory ){
								Vector3 me = myTransform.position;
								Vector3 them = go.transform.position;
								// Each test asks whether the car is on the player's right for the
								// current heading. That is +x when running +z, -x when running -z,
								// +z when running -x, and -z when running +x. If so, fastAway is
								// set. Otherwise turnAway is set.
								if( moveDirection.z == 1f && them.x > me.x ) {
									fastAway = true;
								}
								if( moveDirection.z == -1f && them.x < me.x ) {
									fastAway = true;
								}
								if( moveDirection.x == -1f && them.z > me.z ) {
									fastAway = true;
								}
								if( moveDirection.x == 1f && them.z < me.z) {
									fastAway = true;
								}
								turnAway = !fastAway;
							}
							lastHit = hit.transform;

							if( turnAway ){
								// The flag picks the shift routine's side: turning away from the
								// car shifts right, speeding past it shifts left.
								shiftToRight = true;
							
								// doingCarStumble is set before TargetShiftRoutine(true) starts,
								// so the shift runs as a car stumble.
								doingCarStumble = true;
								StartCoroutine( TargetShiftRoutine(true) );
								StartCoroutine( StumbleAnimation(true) );
							} else if( fastAway ) {
								shiftToRight = false;
								doingCarStumble = true;
								StartCoroutine( TargetShiftRoutine(true) );
								StartCoroutine( StumbleAnimation(true) );
							}
							if(!soundManager.IsPlaying(carStumble1) && !soundManager.IsPlaying(carStumble2))
							{
								float f1 = Random.value;
								if(f1 < .5f){
									soundManager.PlaySoundNoSource(carStumble1, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);
								} else {
									soundManager.PlaySoundNoSource(carStumble2, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);	
								}
							}
							
							
						} else if(go.CompareTag("StumbleBox")){
							if(tile.currentType == Tile.TileType.StumbleSide){
								StartCoroutine( StumbleAnimation(false) );
							} else {
								StartCoroutine( StumbleAnimation(true) );
							}
							
							if(!soundManager.IsPlaying(cardboard1) && !soundManager.IsPlaying(cardboard2) && !soundManager.IsPlaying(cardboard3)){
								float f2 = Random.value;
								if(f2 < .33f){
									soundManager.PlaySoundNoSource(cardboard1, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);
								} else if(f2 < .67f){
									soundManager.PlaySoundNoSource(cardboard2, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);
								} else {
									soundManager.PlaySoundNoSource(cardboard3, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);
								}
							}
						} else if(go.CompareTag("StumbleFlatbed")){
							StartCoroutine( StumbleAnimation(true) );
							// A flatbed stumble also gives a hop of 2.
							verticalSpeed = 2f;
							
							float f1 = Random.value;
							if(f1 < .5f){
								soundManager.PlaySoundNoSource(flatbedStumble1, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);
							} else {
								soundManager.PlaySoundNoSource(flatbedStumble2, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);	
							}
						} else if(go.CompareTag("Satellite")){
							StartCoroutine( StumbleAnimation(true) );
							soundManager.PlaySoundNoSource(satelliteSound, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);
						} else if(go.CompareTag("StumbleEdge")){
							StartCoroutine( StumbleAnimation(false) );
							verticalSpeed = 1f; //Make stumble go faster
		
						} else if(go.CompareTag("ShortFence")){
							StartCoroutine( StumbleAnimation(true) );
							
							//Fence noise
							if(!soundManager.IsPlaying(fenceImpact[0]) && !soundManager.IsPlaying(fenceImpact[1])){
							float f1 = Random.value;
								if(f1 < .5f){
									soundManager.PlaySoundNoSource(fenceImpact[0], soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);
								} else {
									soundManager.PlaySoundNoSource(fenceImpact[1], soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);	
								}
							}

							//To make the mower tag fly off, we're kinda faking it with some forces to "throw it"
							Vector3 toss = moveDirection;
							// The fence is thrown forward at 40 times the run direction and upward
							// at 15. It also gets a random sideways push of up to ±35 on the axis
							// the player isn't running along. For example, running (0,0,1) gives
							// (±0..35, 15, 40).
							toss *= 40f;
							toss.y += 15f;
							if(toss.x == 0f){
								if(Random.value > .5f){
									toss.x = 35f * Random.value;
								} else {
									toss.x = -35f * Random.value;
								}
							} else {
								if(Random.value > .5f){
									toss.z = 35f * Random.value;
								} else {
									toss.z = -35f * Random.value;
								}
							}
							hit.rigidbody.AddForce( toss );
						} else if(go.CompareTag("StumbleMower")){
							
							StartCoroutine( StumbleAnimation(false) );
							// The mower sound only starts if that clip isn't already playing.
							if(!soundManager.IsPlaying(carStumble1)){
								soundManager.PlaySoundNoSource(carStumble1, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);
							}
		
						} else if(go.CompareTag("StumblePylon")){
							
							StartCoroutine( StumbleAnimation(false) );
							if(!soundManager.IsPlaying(pylonStumbleSound)){
								soundManager.PlaySoundNoSource(pylonStumbleSound, soundManager.GetSoundVol() * 1.25f, SoundManager.SoundType.GameSounds, 1f, 0f);
							}
		
						} else {
							// Of the listed tags, only plain Stumble reaches this point: a gentle
							// stumble with no sound.
							StartCoroutine( StumbleAnimation(false) );
							
						}
					} 
				}

				// Once dying, the held power and the mount are each detached from the player in
				// turn, so both are dropped if both are held.
				if(dying && currPowerup != null){
					UtilScript.Log ("detach powerup from player");
					currPowerup.DetachFromStreaker( myTransform );
				}
				if(dying && currMount)
				{
					UtilScript.Log ("detach powerup from player");
					currMount.DetachFromStreaker( myTransform );
				}
		}
    }
}
