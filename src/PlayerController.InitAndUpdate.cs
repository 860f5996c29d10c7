/*
 * Sets up the runner character and moves it through a run. LoadVO picks a voice folder from the
 * current character name and fills clip lists from Resources. Init resets run state and reloads
 * saved bests from KeychainPrefs, and BeforeIntro, IntroAnimation, RunAfterIntro and SetStartVars
 * take the character through its intro. During play, Update turns input into turns or side
 * stumbles through UpdateSmoothedMovementDirection, and FixedUpdate handles speed, distance,
 * rewards, tombstones, trophy flags and the actual translation. LateUpdate places the blob shadow
 * and rescales the head, while the loops share flags such as dying, isPlayingDeath,
 * turningLeft/turningRight and tileGenerator.startGame. In the main menu FixedUpdate only runs
 * LoopingUpdate.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

public partial class PlayerController : MonoBehaviour
{
	/// <summary>
	/// Builds new clip lists on every call, so calling it again does not pile up clips. The folder
	/// comes from substring checks on currStreaker, in this order: a name containing AfroStreaker
	/// gets its own folder, one containing HotBlonde uses Female and also swaps the yell and
	/// beehive-hit sounds to the female clips, and any other name uses Male with the male sounds
	/// set first as defaults. Reads currStreaker and originalChaser, so both must be set before
	/// this runs.
	/// </summary>
	public void LoadVO()
	{
		damageVO = new List<AudioClip>();
		endSlideVO = new List<AudioClip>();
		jumpVO = new List<AudioClip>();
		pelicanGrabVO = new List<AudioClip>();
		runAwayVO = new List<AudioClip>();
		shadowGrabVO = new List<AudioClip>();
		vacuumGrabVO = new List<AudioClip>();

		yellSound = yellSoundMale;
		beehiveHitSound = beehiveHitSoundMale;

		string folder = string.Empty;

		if (currStreaker.Contains("AfroStreaker"))
		{
			folder = "AfroStreaker";
		}
		else if (currStreaker.Contains("HotBlonde"))
		{
			folder = "Female";

			yellSound = yellSoundFemale;
			beehiveHitSound = beehiveHitSoundFemale;
		}
		else
		{
			folder = "Male";
		}

		//load vo needed for streaker style
		var audioClipArray = Resources.LoadAll("Sounds/VO/Player/" + folder + "/Damage", typeof(AudioClip));
		// Resources.LoadAll returns an empty array when the folder holds no matching clips, so a
		// missing category leaves its list empty rather than failing.
		for (int i = 0; i < audioClipArray.Length; i++)
		{
			damageVO.Add((AudioClip)audioClipArray[i]);
		}

		audioClipArray = Resources.LoadAll("Sounds/VO/Player/" + folder + "/Jump", typeof(AudioClip));
		for (int i = 0; i < audioClipArray.Length; i++)
		{
			jumpVO.Add((AudioClip)audioClipArray[i]);
		}

		audioClipArray = Resources.LoadAll("Sounds/VO/Player/" + folder + "/EndSlide", typeof(AudioClip));
		for (int i = 0; i < audioClipArray.Length; i++)
		{
			endSlideVO.Add((AudioClip)audioClipArray[i]);
		}

		// The Innuendo subfolders add extra lines to EndSlide, PelicanGrab, RunAway, ShadowGrab
		// and VacuumGrab only when the chaser is not a zombie chaser; Damage and Jump never get
		// this extra set.
		if (!originalChaser.zombieChaser)
		{
			audioClipArray = Resources.LoadAll("Sounds/VO/Player/" + folder + "/Innuendo/EndSlide", typeof(AudioClip));
			for (int i = 0; i < audioClipArray.Length; i++)
			{
				endSlideVO.Add((AudioClip)audioClipArray[i]);
			}
		}

		audioClipArray = Resources.LoadAll("Sounds/VO/Player/" + folder + "/PelicanGrab", typeof(AudioClip));
		for (int i = 0; i < audioClipArray.Length; i++)
		{
			pelicanGrabVO.Add((AudioClip)audioClipArray[i]);
		}

		if (!originalChaser.zombieChaser)
		{
			audioClipArray = Resources.LoadAll("Sounds/VO/Player/" + folder + "/Innuendo/PelicanGrab", typeof(AudioClip));
			for (int i = 0; i < audioClipArray.Length; i++)
			{
				pelicanGrabVO.Add((AudioClip)audioClipArray[i]);
			}
		}


		audioClipArray = Resources.LoadAll("Sounds/VO/Player/" + folder + "/RunAway", typeof(AudioClip));
		for (int i = 0; i < audioClipArray.Length; i++)
		{
			runAwayVO.Add((AudioClip)audioClipArray[i]);
		}

		if (!originalChaser.zombieChaser)
		{
			audioClipArray = Resources.LoadAll("Sounds/VO/Player/" + folder + "/Innuendo/RunAway", typeof(AudioClip));
			for (int i = 0; i < audioClipArray.Length; i++)
			{
				runAwayVO.Add((AudioClip)audioClipArray[i]);
			}
		}


		audioClipArray = Resources.LoadAll("Sounds/VO/Player/" + folder + "/ShadowGrab", typeof(AudioClip));
		for (int i = 0; i < audioClipArray.Length; i++)
		{
			shadowGrabVO.Add((AudioClip)audioClipArray[i]);
		}

		if (!originalChaser.zombieChaser)
		{
			audioClipArray = Resources.LoadAll("Sounds/VO/Player/" + folder + "/Innuendo/ShadowGrab", typeof(AudioClip));
			for (int i = 0; i < audioClipArray.Length; i++)
			{
				shadowGrabVO.Add((AudioClip)audioClipArray[i]);
			}
		}



		audioClipArray = Resources.LoadAll("Sounds/VO/Player/" + folder + "/VacuumGrab", typeof(AudioClip));
		for (int i = 0; i < audioClipArray.Length; i++)
		{
			vacuumGrabVO.Add((AudioClip)audioClipArray[i]);
		}

		if (!originalChaser.zombieChaser)
		{
			audioClipArray = Resources.LoadAll("Sounds/VO/Player/" + folder + "/Innuendo/VacuumGrab", typeof(AudioClip));
			for (int i = 0; i < audioClipArray.Length; i++)
			{
				vacuumGrabVO.Add((AudioClip)audioClipArray[i]);
			}
		}


		// Single clips rather than lists; Resources.Load returns null when the asset is absent, so
		// any of these three fields can end up null for a style that lacks the file.
		bananaVO = (AudioClip)Resources.Load("Sounds/VO/Player/" + folder + "/Banana", typeof(AudioClip));
		manholeVO = (AudioClip)Resources.Load("Sounds/VO/Player/" + folder + "/Manhole", typeof(AudioClip));

		buttFireVO = (AudioClip)Resources.Load("Sounds/VO/Player/" + folder + "/Buttfire", typeof(AudioClip));
	}



	/// <summary>
	/// Puts the controller into a fresh-run state. It clears per-run counters, trophy flags and
	/// powerup and mount flags, reloads saved distances and score, and zeros the stored current
	/// score and ring. It also destroys any leftover beehive, banana peel, bra and paint bucket
	/// objects and restarts GradualShift. Start speed, max speed and speed step all come from the
	/// equipped game mode, so InventoryManager must already have one equipped.
	/// </summary>
	public void Init()
	{
		shiftRoutineCounter = 0;

		highScoreText.renderer.enabled = false;
		highScoreText.Color = new Color(1, 1, 1, 1);

		showFreeSpins = true;

		// Starting the tracker at 1 keeps the 10-unit reward in FixedUpdate from firing at
		// distance 0: 0 % 10 is 0, but 0 is not greater than 1.
		dailyDistanceTracker = 1f;
		GetDailyDistance();

		// Falls back to 10 and 100 when the fetched setting is empty, so the list is never left
		// without values.
		buckValues = FetchSettings.GetInstance.GetListSetting<int>(new List<int>(), "BucksValues");
		if (buckValues.Count == 0)
		{
			UtilScript.LogError("Error fetching buck values, loading default values of 10 and 100");
			buckValues.Add(10);
			buckValues.Add(100);
		}

		spinsCollected = 0;
		lastRunDist = KeychainPrefs.GetInt("lastrundistance");
		bestRunDist = KeychainPrefs.GetInt("bestDistance");
		// The saved best score is a float truncated to int here. FixedUpdate compares the live
		// score to it and sets it to -1 once the banner has been shown.
		highScore = (int)KeychainPrefs.GetFloat("bestScore");

		//  player can't stumble at the beginning
		var myCollider = myTransform.GetComponent<BoxCollider>();
		// Resets the box collider to fixed standing dimensions for the start of the run.
		myCollider.size = new Vector3(0.6f, 1.54f, 0.76f);

		doingCarStumble = false;

		// A character with the beehive head starts in the small-head state that LateUpdate acts
		// on.
		smallHead = beehiveHead;

		// The equipped game mode supplies the per-step speed increase here and the start and max
		// speed further down.
		gameMode = (GameModeItem)InventoryManager.instance.GetCurrentlyEquipped(StoreManager.EquipType.GameMode);
		runSpeedIncrease = gameMode.GetSpeedIncrease();
		lookBackTimer = 0.0f;
		maxSpeedReported = false;
		fenceHole.enabled = false;
		pauseShift = false;
		modelOffset.localPosition = Vector3.zero;
		modelOffset.localRotation = Quaternion.identity;

		blobShadowProjector.renderer.enabled = false;
		hitBanana = 0;
		hitBeehive = 0;
		hitGnomes = 0;
		hitHydrant = 0;
		buttFireNum = 0;
		tripped = false;

		run500NoGems = false;
		run2500NoTrip = false;
		run5000NoTrip = false;
		run1000NoGems = false;
		usedPowerup = false;
		resurrectionsUsed = 0;

		ResetLoopingSounds();

		// Cancels every coroutine left from the previous run, including GradualShift, which is
		// restarted by name further down once the shift state has been reset.
		StopAllCoroutines();

		HideParticles();

		bestDist = KeychainPrefs.GetInt("bestDistance");
		totalDist = KeychainPrefs.GetInt("totalDistance");

		// Zeros the stored current score and ring so values from the previous run are not carried
		// over.
		KeychainPrefs.SetFloat("currentScore", 0);
		KeychainPrefs.SetInt("currentRing", 0);

		//  make sure powerups don't get reset
		KillPowerup(currMount);
		KillPowerup(currPowerup);

		//  clear the ground and startup
		myTransform = transform;
		// Records the model's starting z position.
		originalPosition = playerModel.transform.position.z;

		if (_animation)
			_animation.Stop();

		// With rotation back to identity, moveDirection becomes world forward (+z). The turn code
		// and FixedUpdate treat it as the run axis.
		myTransform.rotation = Quaternion.identity;
		moveDirection = transform.TransformDirection(Vector3.forward);
		gameHud.inGameHud.pauseButton.gameObject.SetActive(true);
		collider.enabled = true;
		tileGenerator.startGame = false;

		tripping = false;

		boosting = false;
		shadowing = false;
		showShadowBridge = false;

		vacuuming = false;

		anyPowerUpActive = false;
		
		paintBucketing = false;

		tricycling = false;

		mowing = false;

		skateboarding = false;

		pogoing = false;

		usedTricycle = false;
		usedPogo = false;
		usedSkateboard = false;

		if (chaseMeter != null)
			chaseMeter.gameOver = false;

		grounded = true;

		dying = false;

		ramp = false;

		isPlayingDeath = false;

		alreadySlowed = false;

		dead = false;

		// Clears any turn queued or remembered from the previous run so it cannot fire on the
		// first turn tile.
		queuedAction = Action.None;
		lastTurn = Action.None;
		lastHit = null;

		tiltVelocity = Vector3.zero;
		targetShift = 0.0f;

		runSpeed = gameMode.GetStartSpeed();
		maxSpeed = gameMode.GetSpeedMax();

		verticalSpeed = 0.0f;
		runDistance = 0.0f;
		sliding = 0;
		slideCount = 0;

		floor = GameValues.roadYardFloor;
		playerRenderer.material = origMaterial;
		lastFloorTouched = GameValues.roadYardFloor;

		// Stopping by name before starting keeps exactly one GradualShift running.
		StopCoroutine("GradualShift");
		StartCoroutine("GradualShift");

		stretchNeck = false;

		if (beehiveInstantiated)
		{
			Destroy(beehiveInstantiated.gameObject);
		}
		if (bananaPeel)
		{
			Destroy(bananaPeel.gameObject);
		}
		if (braInstantiated)
		{
			Destroy(braInstantiated.gameObject);
		}

		if (paintBucket)
		{
			Destroy(paintBucket.gameObject);
		}

		// With no social manager the tracker is null, and FixedUpdate then skips friend tombstones
		// and goes straight to the leaderboard and last/best-run checks.
		if (SocialManager.instance != null)
		{
			fbTombstoneTracker = SocialManager.instance.scoreManager.BuildTombstoneTracker();
		}
		else
		{
			fbTombstoneTracker = null;
		}



		return;
	}


	/// <summary>
	/// Prepares the intro: clears buck counters, sets playingIntro so LateUpdate stops moving the
	/// blob shadow, hides the fig leaf and loads the character. The beehive mesh and particles go
	/// on layer 11 here and are moved to layer 12 when IntroAnimation starts.
	/// </summary>
	public void BeforeIntro()
	{
		bucksCollected = 0;
		bucksRedeemed = 0;
		playingIntro = true;

		figLeaf.renderer.enabled = false;
		LoadStreaker(true, false);

		if (beehiveHead)
		{
			permanentBeehive.GetComponentInChildren<SkinnedMeshRenderer>().gameObject.layer = 11;
			permanentBeehive.GetComponentInChildren<ParticleSystem>().gameObject.layer = 11;
		}
  
		// Gold gnomes are switched on only for an exact "LeprechaunStreaker" match, unlike the
		// substring checks used in LoadVO.
		ToggleGoldGnomes((currStreaker == "LeprechaunStreaker"));
	}

	/// <summary>
	/// Uses the equipped character, or a random store character when useRandom is set. If neither
	/// yields one, currStreaker keeps its previous value. playEnvelope is then set from that name:
	/// it is true only for an exact "MailManStreaker" match and gates the envelope particle in
	/// FixedUpdate.
	/// </summary>
	private void InitStreaker(bool useRandom)
	{
		StreakerItem streaker = null;
		if (!useRandom)
			streaker = (StreakerItem)InventoryManager.instance.GetCurrentlyEquipped(StoreManager.EquipType.Streaker);
		else
			streaker = (StreakerItem)StoreManager.instance.GetRandomProduct(StoreManager.EquipType.Streaker);

		if (streaker != null)
		{
			currStreaker = streaker.streakerName;
		}

		playEnvelope = currStreaker == "MailManStreaker";
	}

	/// <summary>
	/// Returns the intro's real duration in seconds: clip length divided by playback speed. For
	/// example, a 2.1 s clip at speed 0.7 lasts 3 s, so a caller can wait that long before calling
	/// RunAfterIntro.
	/// </summary>
	public float IntroAnimation()
	{
		if (currStreaker.Contains("HotBlonde"))
		{
			censorBar.gameObject.active = false;
		}
        
		if (beehiveHead)
		{
			permanentBeehive.GetComponentInChildren<SkinnedMeshRenderer>().gameObject.layer = 12;
			permanentBeehive.GetComponentInChildren<ParticleSystem>().gameObject.layer = 12;
		}
		figLeaf.renderer.enabled = true;

		_animation["intro"].speed = 0.7f;
		_animation.Play("intro");

		slideTimer = 0;

		return _animation["intro"].length / _animation["intro"].speed;
	}

	/// <summary>
	/// Clears playingIntro, which lets LateUpdate position the shadow again. It stops the intro and
	/// starts the run clip at normal speed.
	/// </summary>
	public void RunAfterIntro()
	{
		playingIntro = false;
		_animation["run"].speed = 1;
		_animation.Stop();
		_animation.Play("run");
	}

	/// <summary>
	/// Sets run playback to 1.25. If RunAfterIntro is called after this, it puts the speed back to
	/// 1, so the order of the two calls matters.
	/// </summary>
	public void SetStartVars()
	{
		_animation["run"].speed = 1.25f;

		originalChaser.SetStartVars();

	}

	/// <summary>
	/// Called from FixedUpdate on every physics step. Turn flags are cleared whenever neither the
	/// current nor the next tile is a turn, so a swipe saved near one turn cannot carry over to a
	/// later one. This clearing runs even while paused or dying; the rest runs only otherwise. The
	/// rest restarts the run cycle when no clip is playing and handles landing.
	/// </summary>
	void FormerlyKnownAsUpdate()
	{

		if (tileGenerator.nextTile)
		{
			if (!tileGenerator.currentTile.turn && !tileGenerator.nextTile.turn)
			{
				turningLeft = turningRight = false;
			}
		}

		if (pauseHandler.IsPaused || dying)
			return;

		if (tileGenerator == null)
			tileGenerator = TileGenerator.GetInstance;

		if (tileGenerator.currentTile == null)
		{
			UtilScript.Log("Current tile is null\n" + tileGenerator.PrintTileMap());
		}

		// Resumes running once no clip is playing, but not during the death animation.
		if (!_animation.isPlaying && tileGenerator.startGame && !isPlayingDeath)
		{
			Running(true);
		}

		//  first check if we are landing
		if (Mathf.RoundToInt(myTransform.position.y * 10) <= (GetCurrentFloor() - 1.5f) * 10)
		{
			// The landing test works in tenths of a unit. If GetCurrentFloor returns 0, the feet
			// line is -1.5: a y of -1.46 rounds to -15 and counts as touching, while -1.44 rounds
			// to -14 and counts as airborne. Only a downward vertical speed ends a jump, so the
			// step a jump leaves the floor is not snapped back.
			if (verticalSpeed < 0)
			{
				//  stop the gravity
				verticalSpeed = 0.0f;
				jumping = false;

				// Records the floor level actually landed on.
				lastFloorTouched = GetCurrentFloor();

				//  snap to the floor
				myTransform.position = new Vector3(myTransform.position.x, -1.5f + GetCurrentFloor(), myTransform.position.z);

				grounded = true;

				// On landing, plays the skateboard pickup sound and restarts the skateboard or
				// tricycle loop if that mount is active.
				if (skateboarding && skateboardLoop != null)
				{
					soundManager.PlaySoundNoSource(skateboardPickupSound,
												   soundManager.GetSoundVol(),
												   SoundManager.SoundType.GameSounds);
					skateboardLoop.Play();
				}
					

				if (tricycling && tricycleLoop != null)
					tricycleLoop.Play();
			}
		}
		else
		{
			// Any position above the floor line marks the character as airborne.
			grounded = false;
		}
		if (!tileGenerator.startGame)
		{
			return;
		}
	}

    /// <summary>
    /// Polls input once per rendered frame rather than per physics step. It is skipped during the
    /// opening animation, before the game starts, while paused and while dying.
    /// </summary>
    void Update() {
        if (playingOpenAnim)
            return;

        if (!tileGenerator.startGame || pauseHandler.IsPaused || dying)
            return;

        // Calculate actual motion
        UpdateSmoothedMovementDirection();
    }

    /// <summary>
    /// For use when the game is not running, as a kind of demo mode
    /// </summary>
    void LoopingUpdate() {
        // Demo movement: faces moveDirection and moves along it at runSpeed with verticalSpeed
        // applied, with no floor checks, distance counting or speed changes.
        myTransform.rotation = Quaternion.LookRotation(moveDirection);
        Vector3 loopMovement = new Vector3(0, verticalSpeed, runSpeed);
        loopMovement *= Time.deltaTime;
        myTransform.Translate(loopMovement);
    }

    /// <summary>
    /// Runs after animation is applied each frame, so the head and neck scales written here
    /// override the animated pose.
    /// </summary>
    void LateUpdate() {
        if (!playingIntro) {
			// On roof tiles the shadow sits at the roof floor, and at the road/yard floor
			// everywhere else. It is placed 1.45 below that floor, just above the -1.5 feet
			// offset, under the master joint's x and z.
			float floor = tileGenerator.currentTile.myTileSet == TileGenerator.TileSet.Roof ? GameValues.roofFloor : GameValues.roadYardFloor;
			blobShadowProjector.transform.position = new Vector3(masterJoint.position.x, floor - 1.45f, masterJoint.position.z);
        }

        if (!gameHud.inMainMenu) {
            // The small head holds only while a beehive object exists. Once it is gone the flag is
            // dropped and the later branches take over: the restore below runs while the beehive
            // falls off, or once if it was destroyed while the head was still shrunk.
            if (smallHead && !dead) {
                if (!beehiveLoop)
                {
                    // Starts the beehive buzz loop once and keeps its reference, so the restore
                    // branch can stop and remove it.
                    beehiveLoop = soundManager.PlaySoundLoopingNoSource(beehiveLoopSound, SoundManager.SoundType.GameSounds);
                }
                
                if (beehiveInstantiated != null) {
                    headJoint.localScale = new Vector3(.1f, .1f, .1f);
                }
                else {
                    smallHead = false;
                }
            }
            else if (stretchNeck) {
                // The parent is stretched ×10 on y and the head squashed to 0.1 on y, so the head
                // itself ends up at 10 × 0.1 = 1.
                headJoint.parent.localScale = new Vector3(1, 10, 1);

                headJoint.localScale = new Vector3(1, 0.1f, 1);
            }
            else if (beehiveInstantiated || headJoint.localScale == new Vector3(.1f, .1f, .1f)) {

                if (beehiveLoop)
                {
                    beehiveLoop.Stop();
                    soundManager.RemoveAndDestroyLoopingSound(beehiveLoop);
                }
                headJoint.localScale = new Vector3(1, 1, 1);

                headJoint.localScale = new Vector3(1f, 1f, 1f);

                if (braInstantiated != null)
                {
                    // Also returns a spawned bra to full scale when the head is restored.
                    braInstantiated.localScale = new Vector3(1f, 1f, 1f);
                }
            }
            else if (bigHead) {
                // Scale the head with a geometric mean of scale values that
                // aren't altered by streaker head pieces.
                if (afroHead) {
                    headJoint.localScale = new Vector3(2, 2, 2);
                }
                else {
                    headJoint.localScale = new Vector3(2.5f, 2, 2);
                }
            }
        }
    }

    /// <summary>
    /// Runs the physics-rate work of a run in a fixed order. The order is: high-score banner,
    /// envelope, look-back reaction, landing check in FormerlyKnownAsUpdate, speed ramp, distance
    /// rewards and callouts, tombstones, trophy flags, tilt, skateboard idle animation, gravity,
    /// translation, distance, floor clamp and powerup drift. Landing is checked before ApplyGravity
    /// and the translation, so it uses the position left by the previous step.
    /// </summary>
    void FixedUpdate() {
        if (gameHud.inMainMenu) {
            LoopingUpdate();
            return;
        }

        if (playingOpenAnim || !tileGenerator.startGame
            || pauseHandler.IsPaused || dying) {
            return;
        }

        // Shows the banner once: setting highScore to -1 makes the highScore > 0 test fail
        // afterwards. With no saved best (0), it never shows.
        if (gameHud.currScore > highScore && highScore > 0 && !tileGenerator.tutorial) {
            StartCoroutine(ShowHighScore());
            highScore = -1;
        }

        //Envelope Check
        if (Time.time > envelopeTimer && playEnvelope)
        {
			// After each envelope burst, the next one is scheduled a random 5 to 15 seconds later.
			StartCoroutine(PlayParticleAndDie(envelopeParticle));
            envelopeTimer = Time.time + UnityEngine.Random.Range(5f,15f);
        }

        //  update some state details
        if (lookBackTimer < -101) {
            if (_animation.IsPlaying("run")) {
                StartCoroutine(LookBackAnimation());

                if (lookBackTimer < -101) {
                    
					if (lookBackTimer < -500)
					{
                        // The index chosen is stored and handed back to GetRandomVO on the next
                        // pick.
                        lastRunAwayVO = GetRandomVO(runAwayVO.Count, lastRunAwayVO);

						soundManager.PlaySoundNoSource(runAwayVO[lastRunAwayVO],
													   soundManager.GetSoundVol(),
													   SoundManager.SoundType.VO);
					} else 
					{
						soundManager.PlaySoundNoSource(yellSound,
													   soundManager.GetSoundVol(),
													   SoundManager.SoundType.VO);
					}
                }
            }

            lookBackTimer = 0;
        }

        FormerlyKnownAsUpdate();

        // Speed rises by runSpeedIncrease on each step only past 500 units and outside the
        // tutorial. The check comes before the add, so speed can pass maxSpeed by at most one
        // increment. maxSpeedReported keeps the max-speed log to a single time.
        if (runSpeed < maxSpeed && Distance > 500 && !tileGenerator.tutorial) {
            runSpeed += runSpeedIncrease;
        }
        else if (runSpeed >= maxSpeed && !maxSpeedReported) {
            maxSpeedReported = true;
            UtilScript.LogError("Hit max speed!");
        }

        //  display a distance update
        if (((int)Distance % 10 == 0) && Distance > dailyDistanceTracker && !tileGenerator.tutorial) {

            // Fires when the truncated distance is a multiple of 10 and has passed the tracker.
            // Moving the tracker to Distance + 1 stops repeats within the same mark: at 120.3 the
            // tracker becomes 121.3, so 120.8 is skipped and 130.0 fires next.
            dailyDistanceTracker = Distance + 1;

            // With a skateboard used this run, the upgrade value acts as a percentage bonus. A
            // value of 20 gives 10 + 10 × 0.2 = 12 bucks, and 12 spins while showFreeSpins is set,
            // per 10 units; the distance total always gets a flat 10. Values at or below 0.1 fall
            // back to the store item's defaultBoost.
            float boostBars = 0;
            if (usedSkateboard)
            {
                boostBars = InventoryManager.instance.GetUpgradeValue(InventoryManager.UpgradeableType.SkateboardUpgrade);
                if (boostBars <= 0.1f)
                {
                    boostBars = ((UpgradeItem)StoreManager.instance.GetProduct("SkateboardUpgrade")).defaultBoost;
                }
            }

            DailyDistanceTotal += 10;
            DailyDistanceBux += 10 + (10 * (boostBars / 100));

            if (showFreeSpins)
            {
                DailyDistanceSpins += 10 + (10 * (boostBars / 100));
            }
        }

        // Distance callouts come every 250 units below 1000 (250, 500, 750) and every 500 from
        // 1000 on.
        if ((int)Distance % 250 == 0 && Distance > 1 && Distance < 1000 && !tileGenerator.tutorial)
        {
            gameHud.DisplayDistance((int)Distance);
        }
        else if ((int)Distance % 500 == 0 && Distance > 1 && !tileGenerator.tutorial)
        {
            gameHud.DisplayDistance((int)Distance);
        }

        // Tombstones are checked once every 46 steps: the post-increment compares the old value,
        // so the count runs 0 to 45 and resets on the step it reads 45. A Facebook friend's score
        // comes first, then a global leaderboard friend, then the last run, then the best run.
        if (distanceUpdateCount++ >= 45) {
            gameHud.friendNameOnTombstone = false;

            distanceUpdateCount = 0;
            if (!tileGenerator.TombstonePending()) {
                // Try facebook friends tombstones first.
                string fbFriendName;
                if (fbTombstoneTracker != null && fbTombstoneTracker.CheckTombstone((long)gameHud.currScore, out fbFriendName)) {
                    gameHud.friendNameOnTombstone = true;
                    tileGenerator.ShowTombstone(fbFriendName);
                }
                else {
                    // If there's nobody to maybe pass on the facebook friend leaderboad,
                    // try the multi-player global leaderboard.
                    string friendName;
                    if (LeaderboardManager.instance != null
                        && (friendName = LeaderboardManager.instance.CheckForFriendsScore(Distance)) != null) {
                        gameHud.friendNameOnTombstone = true;
                        tileGenerator.ShowTombstone(friendName);
                    }
                    else {
                        // if there's no facebook friend to maybe pass either, record the last run tombstone
                        if (!lastRunShown && Distance > lastRunDist && lastRunDist > 50
                            && lastRunDist != bestRunDist) {
                            // The shown flags are set only when ShowTombstone reports success;
                            // once set, they keep that tombstone from being offered again.
                            if (tileGenerator.ShowTombstone("Last Run"))
                                lastRunShown = true;
                        }
                        else if (!bestRunShown && Distance > bestDist && bestRunDist > 50) {
                            if (tileGenerator.ShowTombstone("Best Run"))
                                bestRunShown = true;
                        }
                    }
                }
            }
        }

        //  check special trophies
        if (!tileGenerator.tutorial && Distance >= 500)
        {
            // Each trophy flag latches true on the first step its condition holds, and stays true
            // even if gems are collected or the player trips afterwards; Init clears them.
            if (ringCollector.currRings == 0)
                run500NoGems = true;
        }
        if (!tileGenerator.tutorial && Distance >= 1000)
        {
			if (ringCollector.currRings == 0)
				run1000NoGems = true;
        }
        if (!tileGenerator.tutorial && Distance >= 2500 && !tripped)
            run2500NoTrip = true;
        if (!tileGenerator.tutorial && Distance >= 5000 && !tripped)
            run5000NoTrip = true;

        // Saved before the translation, so distanceMoved below measures only this step's motion.
        prevPosition = myTransform.position;

        if (!isPlayingDeath)
            CheckTilt();

        // The skateboard flourish plays after a random 5–10 s. If the player is jumping or sliding
        // when the timer runs out, it tries again 2–4 s later.
        if (skateboarding)
        {
            skateboardStepTimer -= Time.deltaTime;

            if (skateboardStepTimer < 0)
            {
                if (!jumping && sliding == 0)
                {
                    StartCoroutine("SkateboardStepAnimation");
                    skateboardStepTimer = UnityEngine.Random.Range(5f, 10f);
                }
                else
                {
                    skateboardStepTimer = UnityEngine.Random.Range(2f, 4f);
                }
            }
        }

        // apply gravity and gravity movement
        ApplyGravity();

        // Keeps facing locked to moveDirection, so the local z axis used by Translate below is the
        // run direction.
        if (myTransform.rotation != Quaternion.LookRotation(moveDirection)) {
            myTransform.rotation = Quaternion.LookRotation(moveDirection);
        }

        // Movement is in local space: y comes from verticalSpeed, z from runSpeed. On a ramp, y
        // gains tan(32.2°) × runSpeed, about 0.63 × runSpeed, which climbs a 32.2° slope at the
        // same forward speed.
        Vector3 movement = new Vector3(0, verticalSpeed, runSpeed);

        if (ramp)
        {
            movement += new Vector3(0,Mathf.Tan(32.2f * Mathf.Deg2Rad) * runSpeed, 0);
        }
        
        movement *= Time.deltaTime;

        // Vector3.Min works per component, capping each axis of this step's movement at
        // maxMovement while on or just before a turn tile.
        if (tileGenerator.currentTile.turn || (tileGenerator.nextTile != null && tileGenerator.nextTile.turn)) {
            movement = Vector3.Min(movement, maxMovement);
        }
        // Keeps the last three step vectors, with the oldest shifted out.
        lastMovement3 = lastMovement2;
        lastMovement2 = lastMovement1;
        lastMovement1 = movement;

        if (!dying && !pauseHandler.IsPaused) {
            myTransform.Translate(movement);
        }

        float distanceMoved = 0;
        // Counts distance only along the run axis: a moveDirection x of exactly ±1 means running
        // along x, otherwise z is used. Sideways shifts and vertical motion add nothing.
        if (Mathf.Abs(moveDirection.x) == 1) {
            distanceMoved = Mathf.Abs(myTransform.position.x - prevPosition.x);
        }
        else {
            distanceMoved = Mathf.Abs(myTransform.position.z - prevPosition.z);
        }
        if (!gameHud.inMainMenu) {
            runDistance += distanceMoved;
        }

        // Clamps the feet to 1.5 below the floor value after the move, except while resurrecting.
        // Only when boosting is vertical speed also zeroed here; otherwise the landing check
        // zeroes it on the next step.
        if (myTransform.position.y < -1.5f + GetCurrentFloor() && !resurrecting) {

            myTransform.position = new Vector3(myTransform.position.x, -1.5f + GetCurrentFloor(), myTransform.position.z);

            if (boosting)
            {
                lastFloorTouched = GetCurrentFloor();
                verticalSpeed = 0;
            }
            
        }

		// A non-mount powerup on the current tile drifts along the character's forward axis at 35%
		// of run speed.
		var pu = tileGenerator.currentTile.currentPowerUp;
		if (pu != null && !pu.isMount) 
		{
			pu.transform.Translate(new Vector3(0, 0, runSpeed * 0.35f * Time.deltaTime), myTransform);
		}
    }

    /// <summary>
    /// Reads one input event per frame and turns it into speed changes, turn requests or a side
    /// shift. While boosting, a swipe makes the method return before even the speed handling.
    /// Nothing is done during the death animation.
    /// </summary>
    void UpdateSmoothedMovementDirection() {

        InputHandler.InputEvent inputEvent = inputHandler.GetInputEvent();

        if (inputEvent == InputHandler.InputEvent.SwipeLeft ||
			inputEvent == InputHandler.InputEvent.SwipeRight )
        {
            if (boosting)
                return;
        }

        if (isPlayingDeath)
            return;

        // handle speeding up and slowing down
        UpdateCurrentSpeed(inputEvent);

        //  auto turn
        float turnDistanceThreshold = 500;

        // latency auto-turn
        if (tileGenerator.nextTile && tileGenerator.nextTile.turn) {
            // The gap to the next turn tile is measured along the run axis; within 15 units a
            // swipe is saved in turningLeft/turningRight for when that tile becomes current. With
            // no turn ahead the threshold stays 500, which lets the side-shift test below pass.
            if (Mathf.Abs(moveDirection.x) == 1) {
                turnDistanceThreshold = Mathf.Abs((myTransform.position.x - tileGenerator.nextTile.transform.position.x) * moveDirection.x);
            }
            else {
                turnDistanceThreshold = Mathf.Abs((myTransform.position.z - tileGenerator.nextTile.transform.position.z) * moveDirection.z);
            }

            if (turnDistanceThreshold < 15) {
                if (inputEvent == InputHandler.InputEvent.SwipeLeft) {
                    turningLeft = true;
                }
                if (inputEvent == InputHandler.InputEvent.SwipeRight) {
                    turningRight = true;
                }
            }
        }

        // turn with input
        if (tileGenerator.currentTile.turn && !tileGenerator.currentTile.playerAlreadyTurned) // you get one turn per turn tile, capisce?
        {
            if (inputEvent.Equals(InputHandler.InputEvent.SwipeLeft)) {
                turningLeft = true;
            }
            else if (inputEvent.Equals(InputHandler.InputEvent.SwipeRight)) {
                turningRight = true;
            }

            // left queue action
            if (turningLeft || queuedAction == Action.TurnLeft) {

                // A turn happens only when the camera is not already turning and a 6-unit ray to
                // that side, cast from 0.2 above and 0.2 behind the character, hits nothing.
                // Otherwise the flag or queued action stays set and is tried again on later
                // frames.
                if (!myCam.turning) {

                    Vector3 origin = new Vector3(myTransform.position.x,myTransform.position.y + .2f,myTransform.position.z);
                    origin += myTransform.forward * -.2f;

                    RaycastHit hit;
                    if (!Physics.Raycast(origin,
                        -myTransform.right,
                        out hit,
                        6)) {
                        if (tileGenerator.currentTile.turn) {
                            TurnStreaker(-1);
                        }

                        turningLeft = false;
						turningRight = false;
                    }
                }
            }

            // right queue action
            if (turningRight || queuedAction == Action.TurnRight) {
                if (!myCam.turning) {

                    Vector3 origin = new Vector3(myTransform.position.x, myTransform.position.y + .2f, myTransform.position.z);
                    origin += myTransform.forward * -.2f;


                    RaycastHit hit;
                    if (!Physics.Raycast(origin,
                        myTransform.right,
                        out hit,
                        6)) {

                        if (tileGenerator.currentTile.turn)
                            TurnStreaker(1);

                        turningLeft = false;
						turningRight = false;
                    }
                }
            }
        }
        else if (inputEvent == InputHandler.InputEvent.SwipeLeft
            || inputEvent == InputHandler.InputEvent.SwipeRight) {
            // Away from turn tiles, and more than 10 units before the next one, a swipe shifts the
            // character sideways with a stumble. A left swipe on a yard tile with a
            // RunThroughWalls collider within 10 units to the left starts the backyard side death
            // instead.
            if (!dying && !tileGenerator.currentTile.turn
                && turnDistanceThreshold > 10) {


                RaycastHit hit;
                if (inputEvent == InputHandler.InputEvent.SwipeLeft &&
                    tileGenerator.currentTile.myTileSet.Equals(TileGenerator.TileSet.Yard) &&
                    Physics.Raycast(myTransform.position, -1 * myTransform.right, out hit,10) &&
                    hit.collider.CompareTag("RunThroughWalls")) {

                    StartCoroutine("BackyardSideDeath");
                }

                else {
                    

                    // -1.5 for a left swipe, 1.5 for a right swipe.
                    targetShift = inputEvent == InputHandler.InputEvent.SwipeLeft ? -1.5f : 1.5f;

                    if (tileGenerator.currentTile.myTileSet.Equals(TileGenerator.TileSet.Yard)) {
                        soundManager.PlaySoundNoSource(hedge2,
                                                       soundManager.GetSoundVol(),
                                                       SoundManager.SoundType.GameSounds);
                    }
                    else
					{
						soundManager.PlaySoundNoSource(fence, 
						                               soundManager.GetSoundVol(),
						                               SoundManager.SoundType.GameSounds);
                    }

					StartCoroutine(StumbleAnimation(true));
                }
            }
        }
    }



    /// <summary>
    /// Scripted yard-wall death. It faces the character left and sets the death flags, so Update
    /// and FixedUpdate stop moving it, then slides the model 13 × 0.3 = 3.9 units forward over
    /// about 0.65 s. Leaf, wood and star bursts play halfway between body and model, and the
    /// game-over timer and impact sound start. After 1.25 s it restores the particle positions,
    /// drops the model 10 units, and faces right of the new heading, which is the original run
    /// direction again.
    /// </summary>
    IEnumerator BackyardSideDeath() {
        moveDirection = -1 * myTransform.right;
        myTransform.rotation = Quaternion.LookRotation(moveDirection);

        isPlayingDeath = true;
        dying = true;

        int i = 0;
        while (i < 13) {
            modelOffset.Translate(0, 0, .3f);
            yield return new WaitForSeconds(0.05f);
            i++;
        }

        //  save some transforms
        Vector3 originalLeafPos = leaveParticle.transform.position;
        Vector3 originalWoodPos = woodParticle.transform.position;
        Vector3 originalStarPos = starParticle.transform.position;

        //  move the blob by the collision point
        leaveParticle.transform.position = myTransform.position + new Vector3(0, .5f, 0) + (modelOffset.position - myTransform.position) * .5f;
        woodParticle.transform.position = myTransform.position + new Vector3(0, .5f, 0) + (modelOffset.position - myTransform.position) * .5f;

        starParticle.transform.position = myTransform.position + new Vector3(0, .5f, 0) + (modelOffset.position - myTransform.position) * .5f;

		StartCoroutine(PlayParticleAndDie(leaveParticle));
		StartCoroutine(PlayParticleAndDie(woodParticle));
		StartCoroutine(PlayParticleAndDie(starParticle));


        StartCoroutine(GameOverTimeOut(1.5f, true));
        soundManager.PlaySoundNoSource(fenceImpact[UnityEngine.Random.Range(0, fenceImpact.Length)],
									   soundManager.GetSoundVol(),
									   SoundManager.SoundType.GameSounds);

        yield return new WaitForSeconds(1.25f);

        //  reset the particle positions to original
        leaveParticle.transform.position = originalLeafPos;
        woodParticle.transform.position = originalWoodPos;
        starParticle.transform.position = originalStarPos;

        modelOffset.Translate(0, -10, 0);
        moveDirection = 1 * myTransform.right;
        myTransform.rotation = Quaternion.LookRotation(moveDirection);
    }

    /// <summary>
    /// A direction of 1 turns right; any other value turns left. It refuses while the death
    /// animation plays. It turns the camera, clears the matching flag, records the turn through
    /// LastTurn and marks the turn tile so it allows no second turn. The new moveDirection is the
    /// character's side vector taken before any rotation change; FixedUpdate then aligns the
    /// rotation to it.
    /// </summary>
    void TurnStreaker(float direction) {
        if (isPlayingDeath) {
            UtilScript.LogError("HERP DERP BUG");
            return;
        }

        turnDirection = direction;
        myCam.Turn(direction);//goes into camcontroller

        if (turnDirection == 1)  //right
        {
            turningRight = false;
            StartCoroutine(LastTurn(Action.TurnRight));
        }
        else {
            turningLeft = false;
            StartCoroutine(LastTurn(Action.TurnLeft));
        }

        if (tileGenerator.currentTile.turn)
            tileGenerator.currentTile.playerAlreadyTurned = true;

        //  find if we're supposed to move this frame
        Vector3 movement = turnDirection * myTransform.right;

        // movement is zero only for a direction of 0, which leaves moveDirection unchanged.
        if (movement != Vector3.zero) {
            moveDirection = movement.normalized;
        }

    }
}
