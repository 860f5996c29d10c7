/*
 * Turns swipe input into queued jumps, slides and turns, and runs the timed coroutines behind
 * movement and pickups. These cover sliding, tilt steering, gravity, sinking the model to the
 * ground and back, and the boost, shadow, vacuum, ring and tricycle powerups. A swipe only sets
 * queuedAction for 0.3 s through QueueAction, and UpdateCurrentSpeed carries it out once the
 * player is on the floor or a ramp. Shared flags such as boosting, sliding, slideTimer,
 * anyPowerUpActive and vacuuming let one coroutine's state steer the others. Most timing uses
 * WaitForSeconds, so it stretches or shrinks with Time.timeScale, which the boost code changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class PlayerController : MonoBehaviour 
{
   
	/// <summary>
	/// Handles one input event per call. Swipes only queue an action, and a queued jump or slide
	/// runs only while grounded at or below the floor height, or on a ramp. Otherwise queuedAction
	/// stays set until QueueAction's timer clears it. A tackle on originalChaser blocks all input,
	/// including actions already queued.
	/// </summary>
	private void UpdateCurrentSpeed(InputHandler.InputEvent inputEvent)
    {
        if (originalChaser.tackle){
            return;
        }

        // If we get a swipe up, queue a jump
        if (inputEvent == (InputHandler.InputEvent.SwipeUp) && !boosting) { 
            StartCoroutine(QueueAction(Action.Jump));
        }
        
        // If we get a swipe down, queue a power slide
        if (inputEvent == (InputHandler.InputEvent.SwipeDown)) {
            StartCoroutine(QueueAction(Action.Slide));
        }
        
        // If we get a left or right swipe, queue a turn
        if (inputEvent == (InputHandler.InputEvent.SwipeLeft)) {
            StartCoroutine(QueueAction(Action.TurnLeft));
        }
        if (inputEvent == (InputHandler.InputEvent.SwipeRight)) {
            StartCoroutine(QueueAction(Action.TurnRight));
        }
        
        // This elif checks if the character is supposed to take an action,
        // and that the $appropriate$ action is a valid action. If it is, we proceed
        // to clear the queued movement, and verticalSpeed and assign a verticalSpeed.
        // If the action is not valid, we just don't do the update at all, 
        // (which lets the queuedAction persist as a queued action).
        if ((grounded && myTransform.position.y <= 0 + floor) || ramp)
        {
            // If the player queued a jump, then initiate a jump
            if (queuedAction == Action.Jump) {
                // Zeroing slideTimer ends any slide loop still counting down, and clearing the
                // queue keeps the same swipe from firing twice.
                jumping = true;
                verticalSpeed = jumpSpeed;
                slideTimer = 0;
                queuedAction = Action.None;
                // Jumping out of a slide stops the slide coroutines and their particles.
                // StopCoroutine by name only reaches coroutines started by name, which is how
                // Slide is started in the branch below.
                if (sliding > 0)
                {
                    StopCoroutine("SkateboardStepAnimation");
                    StopCoroutine("Slide");
                    buttSparks.emit = false;
                    buttSmoke.emit = false;
                    sliding = 0;
                    // If the flame effect is on, the flame animation takes the place of the jump
                    // clip: clearing buttFireCheck makes the block below skip restarting the jump
                    // animation.
                    if (buttFire.emit)
                    {
                        StartCoroutine("FlameButtAnimation");
                        buttFireCheck = false;
                    }
                }
                // A jump resets the consecutive-slide count, so the flame effect needs three
                // slides with no jump between them.
                slideCount = 0;
                
                if (buttFireCheck)
                {
                    _animation.Stop();
                    GetCurrentJumpAnim(true);
                }
                
                // Random.Range with int bounds excludes the upper bound, so the index runs from 0
                // to Count-1; pitch varies between 0.9 and 1.1.
                soundManager.PlaySoundNoSource(jumpVO[UnityEngine.Random.Range(0,jumpVO.Count)], soundManager.GetSoundVol(), SoundManager.SoundType.VO, UnityEngine.Random.Range(0.9f, 1.1f), 0f);
                
                StartCoroutine("StartRunningAgain");
            }
            // If the player queued a slide, then initiate a slide
            else if (queuedAction == Action.Slide) {
                // While boosting the slide is dropped, though it is still taken off the queue.
                if (!boosting)
                {
                    // slideCount counts slides since the last jump; Slide turns on the flame
                    // effect from the third one.
                    slideCount++;
                    FlameButtOff();
                    StopCoroutine("SkateboardStepAnimation");
                    StartCoroutine("Slide");
                }
                queuedAction = Action.None;
            }
        }
    }


    /// <summary>
    /// Keeps an action queued for 0.3 s. numActionsQueued counts overlapping timers, and a timer
    /// clears queuedAction only if it is the last one still running, so an older timer never wipes
    /// a newer swipe. Example: a jump at 0 s and a left turn at 0.2 s. At 0.3 s the count is 2, so
    /// nothing is cleared and TurnLeft stays. At 0.5 s the count is 1 and it is cleared.
    /// </summary>
    IEnumerator QueueAction(Action actionToQueue) {
        numActionsQueued++;
        queuedAction = actionToQueue;
        yield return new WaitForSeconds(0.3f);
        if (numActionsQueued == 1)
            queuedAction = Action.None;
        numActionsQueued--;
    }

    /// <summary>
    /// Remembers the latest turn for one second of scaled time, then resets it to None.
    /// </summary>
    IEnumerator LastTurn(Action action) {
        lastTurn = action;
        yield return new WaitForSeconds(1.0f);
        lastTurn = Action.None;
    }

    /// <summary>
    /// When the current jump clip exists, waits its length divided by 1.25, so a 1.0 s clip gives a
    /// 0.8 s wait. Running then resumes only if no slide is active, the player is no longer rising,
    /// the flame animation hasn't taken over, and neither death nor small-head is active.
    /// </summary>
    IEnumerator StartRunningAgain() {
        if (_animation[GetCurrentJumpAnim (false)])
		{
			yield return new WaitForSeconds(_animation[GetCurrentJumpAnim(false)].length/1.25f);
        }
        if (sliding == 0 && verticalSpeed <= 0 && buttFireCheck && !isPlayingDeath && !smallHead)
        {
            verticalSpeed = 0.0f;
            Running(true);
        }
    }


    /// <summary>
    /// Plays the enter, stay and exit animations around a loop that runs slideTimer passes, each
    /// one slide-sound length long. slideTimer is set before the sliding check, so calling Slide
    /// again mid-slide refills the counter to 2 and returns, which stretches the current slide.
    /// Example: with a 0.5 s slide sound, one slide stays down about 1 s after the enter clip.
    /// </summary>
    IEnumerator Slide() {
        // Boosting is read once here; if it is set at the start, every animation is skipped but
        // the waits, sounds and particles still run.
        bool ignoreSlide = boosting;
        slideTimer = 2;
        
        if (sliding > 0)
            yield break;
        
        // Random.value above 0.75 gives about a one-in-four chance of a slide voice line, and only
        // when not mounted; GetRandomVO is given the previous index.
        if (UnityEngine.Random.value > 0.75f && !currMount){
            lastSlideVO = GetRandomVO(endSlideVO.Count, lastSlideVO);
            soundManager.PlaySoundNoSource(endSlideVO[lastSlideVO], soundManager.GetSoundVol(), SoundManager.SoundType.VO, 1f, 0f);
        }
        sliding += 1;
        _animation.Stop();
		
		string slideEnter = "slideEnter";
		string slideStay = "slideStay";
		string slideExit = "slideExit";
		
		// Mount clips are used only if the mount has a prefixed SlideEnter clip, and that one
		// check also selects the prefixed Stay and Exit names, so such a mount needs all three
		// clips.
		if(currMount && _animation[currMount.animationPrefix + "SlideEnter"])
		{
			slideEnter = currMount.animationPrefix + "SlideEnter";
            slideStay = currMount.animationPrefix + "SlideStay";
            slideExit = currMount.animationPrefix + "SlideExit";
		}
		
		if (currMount && _animation[currMount.animationPrefix + "SlideEnter"])
		{
			slideEnter = currMount.animationPrefix + "SlideEnter";
		}
		
        if(!ignoreSlide){
			_animation.Play(slideEnter);
			if (currMount) { currMount.PlayAnimation(slideEnter); }
		}
        // This wait uses the enter clip's length even when the animation was skipped, so slide
        // timing is the same with or without boosting.
        yield return new WaitForSeconds(_animation[slideEnter].length);
		
		
        if(!ignoreSlide){
			
			if(currMount && _animation[currMount.animationPrefix + "SlideEnter"])
			{
				slideStay = currMount.animationPrefix + "SlideStay";
			}
			
			_animation.Play(slideStay);
			if (currMount) { currMount.PlayAnimation(slideStay); }
		}

        // Spark and smoke particles show only on foot or on a mount whose isMount flag is false.
        if (currMount == null || currMount.isMount == false){
            buttSparks.emit = true;
            buttSmoke.emit = true;
        }
        
        AudioSource pogoSound = null;
        // Each pass spends one unit of slideTimer; a jump sets it to 0, and a repeated Slide call
        // sets it back to 2.
        while (slideTimer > 0)
        {
            // From the third slide since the last jump, the flame effect is started if buttFire
            // isn't already emitting.
            if (slideCount >= 3 && !buttFire.emit) { StartCoroutine(FlameButtOn()); }
            
            slideTimer--;
            if (currMount == null) {
                SoundManager.GetInstance.PlaySoundNoSource(slideSound, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);
            }else if (currMount.powerupType == PowerupManager.PowerupType.Pogo){
                // Only the last pogo sound source is kept; it is stopped when the slide finishes.
                pogoSound = SoundManager.GetInstance.PlaySoundNoSource(pogoSlideSound, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);
            }else if (currMount.powerupType == PowerupManager.PowerupType.Mower){
                SoundManager.GetInstance.PlaySoundNoSource(slideSound, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);
                StartCoroutine(PlayParticleAndDie(mowerSparks1Particle));
                StartCoroutine(PlayParticleAndDie(mowerSparks2Particle));
            }
            yield return new WaitForSeconds(slideSound.length);
        }
        
        buttSparks.emit = false;
        buttSmoke.emit = false;
        
        // Lowering sliding lets a later Slide call start a fresh slide and lets the running checks
        // pass again.
        sliding -= 1;

        // With the flame effect on, the flame animation replaces the exit clip, and this coroutine
        // does not restart running itself.
        if(slideCount >= 3 && buttFire.emit){
            soundManager.PlaySoundNoSource(buttFireVO, soundManager.GetSoundVol(), SoundManager.SoundType.VO, 1f, 0f);
            StartCoroutine(FlameButtAnimation());
        }
        else{
            //For the animation playing below
            if(!ignoreSlide)
			{
				if(currMount && _animation[currMount.animationPrefix + "SlideEnter"])
				{
					slideExit = currMount.animationPrefix + "SlideExit";
				}
				
				_animation.Play(slideExit);
				if (currMount) { currMount.PlayAnimation(slideExit); }
			}

			yield return new WaitForSeconds(_animation[slideExit].length);
			// Running resumes only if no other slide started during the exit clip and no death
			// animation is playing.
			if (sliding == 0 && !isPlayingDeath)
			{ Running(true); }
		}
		
		if(pogoSound != null) {pogoSound.Stop();}
	}

    /// <summary>
    /// While boosting the floor sits 0.65 higher, so a floor of 0 becomes 0.65.
    /// </summary>
    public float GetCurrentFloor(){
        if (boosting)
            return floor + 0.65f;
        return floor;
    }
	
	
	/// <summary>
	/// Lowers the model to a fixed height, 3.4 on roof tiles and -1.5 elsewhere, keeping x and z,
	/// and saves the start in beforeReset for MoveAwayFromGround. Lerp's t starts at 0.1 and rises
	/// by 0.05 before each use (0.15, 0.2, ...). Vector3.Lerp clamps t at 1, so after about 18
	/// steps of 0.025 s y equals end.y exactly and the loop stops.
	/// </summary>
	IEnumerator MoveToGround()
	{
        print ("MOVE TO GROUND");
		beforeReset = modelOffset.transform.position;
		Vector3 start = beforeReset;
		Vector3 end = new Vector3();
		if (tileGenerator.currentTile.myTileSet == TileGenerator.TileSet.Roof)
		{
			end = new Vector3(start.x, 3.4f, start.z);
		}
		else
		{
			end = new Vector3(start.x, -1.5f, start.z);
		}
        float timeIterator = 0.1f;
		movedTowardsGround = true;
        while (modelOffset.transform.position.y != end.y)
        {
            modelOffset.transform.position = Vector3.Lerp(start, end, timeIterator += 0.05f);
            yield return new WaitForSeconds(0.025f);
            print ("still moving to ground");
        }
	
	}
	
	/// <summary>
	/// Lerps the model back to the position saved by MoveToGround, with t at 0.1, 0.15, ..., so
	/// about 19 steps. If resurrecting turns true, the model is placed at the world origin at once
	/// and movedTowardsGround stays true.
	/// </summary>
	IEnumerator MoveAwayFromGround()
	{
        Vector3 start = modelOffset.transform.position;
        float timeIterator = 0.05f;
        while (modelOffset.transform.position.y != beforeReset.y)
        {
            modelOffset.transform.position = Vector3.Lerp(start, beforeReset, timeIterator += 0.05f);
            yield return new WaitForSeconds(0.025f);
            if (resurrecting) 
            { 
        		modelOffset.transform.position = new Vector3(0, 0f, 0);
    			yield break; 
            }
        }
        movedTowardsGround = false;
	}

    /// <summary>
    /// Runs once per call, scaled by Time.deltaTime: gravity acts while airborne or still rising.
    /// Every call made while boosting also forces jumping on.
    /// </summary>
    void ApplyGravity()
    {
        if (!grounded || verticalSpeed > 0.0f)
            verticalSpeed -= gravity * Time.deltaTime;
        if (boosting)
            jumping = true;
    }


    /// <summary>
    /// Turns device tilt into targetShift, the sideways offset GradualShift steers toward. The x
    /// acceleration is negated in any orientation but Portrait, scaled, then low-pass filtered:
    /// Lerp moves tiltFilter * deltaTime of the way toward the new reading. Example: prevAccel 0, a
    /// scaled reading of 1, tiltFilter 5 and deltaTime 0.02 give 0.1. prevAccel keeps the unclamped
    /// value; only targetShift is clamped to ±1.5.
    /// </summary>
    void CheckTilt() 
    {
        if (tripping || dying) { return; }
        

        float accel = 0;
		accel = Input.acceleration.x * (Screen.orientation == ScreenOrientation.Portrait ? 1 : -1);
		accel *= tiltAccelScale;
        float nextAccel = Mathf.Lerp(prevAccel, accel, tiltFilter * Time.deltaTime);
        targetShift = nextAccel;
        prevAccel = nextAccel;

        targetShift = Mathf.Clamp(targetShift, -1.5f, 1.50f);
    }

    /// <summary>
    /// SmoothDamp needs its velocity kept between calls, so it lives in a field.
    /// </summary>
    private Vector3 tiltVelocity;
    /// <summary>
    /// Loops forever, every 0.01 s, moving the player sideways from the current tile's center by
    /// targetShift unless pauseShift is set. The shift is across the direction of travel: moving
    /// along x shifts z, otherwise x moves, and moveDirection sets the sign. The smoothing time is
    /// shiftSpeed * deltaTime, so the lower value used while tripping (2.25 instead of 4) makes the
    /// shift settle faster.
    /// </summary>
    IEnumerator GradualShift()
    {
        while (true)
        {
            if (!pauseShift)
            {
                float shiftSpeed = 4.0f;
                if (tripping){shiftSpeed = 2.25f;}
                // On roof tiles during a boost the offset is narrowed to ±0.6.
                if (tileGenerator.currentTile != null && tileGenerator.currentTile.myTileSet == TileGenerator.TileSet.Roof && boosting){targetShift = Mathf.Clamp(targetShift, -.6f,.6f);}
                if (Mathf.Abs(moveDirection.x) == 1)
                {
                    myTransform.position = Vector3.SmoothDamp(myTransform.position, new Vector3(myTransform.position.x,
                                                         myTransform.position.y,
                                                          tileGenerator.currentTileCenter.z + (targetShift * -1) * moveDirection.x), ref tiltVelocity, shiftSpeed * Time.deltaTime);
                }
                else
                {
                    myTransform.position = Vector3.SmoothDamp(myTransform.position, new Vector3(tileGenerator.currentTileCenter.x + (targetShift * moveDirection.z),
                                                         myTransform.position.y,
                                                         myTransform.position.z), ref tiltVelocity, shiftSpeed * Time.deltaTime);
                }
            }
            yield return new WaitForSeconds(0.01f);
        }
    }


	/// <summary>
	/// Runs the boost pickup in four phases. When a pickup object is given, it speeds up to 1.5×
	/// maxSpeed. It then holds until Distance has grown by distanceToRun, and blinks as a warning
	/// until at least 50 ticks have passed and the way ahead is clear. Last, it restores speed,
	/// materials and flags. BoostAutoTurn runs every 0.1 s throughout, and on roof tiles the ring
	/// collector keeps pulling rings in.
	/// </summary>
	IEnumerator BoostPower(float startSpeed, float startingDistance, float distanceToRun, PowerupControl pwrUp)
	{
        BoxCollider myCollider = myTransform.GetComponent<BoxCollider>();
        // The collider is made ten times taller for the boost and scaled by 0.1 at the end to
        // restore it.
        if (myCollider != null) { myCollider.size = new Vector3(myCollider.size.x, myCollider.size.y * 10, myCollider.size.z); }
        
        if (tileGenerator.currentTile.myTileSet == TileGenerator.TileSet.Roof) {
            ringCollector.SetSuctionPoint(ringCollector.ringDest.transform);
			vacuuming = true;
		}
		
		// The pogo upgrade lengthens the run by a percentage, and values at or below 0.1 fall back
		// to the store default. Example: 100 units with a bonus of 20 becomes 120.
		if (usedPogo)
		{
			float pogoBonus = InventoryManager.instance.GetUpgradeValue(InventoryManager.UpgradeableType.PogoUpgrade);
			if (pogoBonus <= 0.1f)
			{   //no products are set up correctly, fall back to default
				pogoBonus = ((UpgradeItem)StoreManager.instance.GetProduct("PogoUpgrade")).defaultBoost;
			}
            distanceToRun += (distanceToRun) * (pogoBonus / 100f);
		}
		
		usedPowerup = true;
		
		StartCoroutine(PlayParticlesFollowingStreaker(currPowerup.particleOnActivate, currPowerup.transform, currPowerup.activatedParticleOffset, false));
		StartCoroutine(PlayParticlesFollowingStreaker(currPowerup.particleOnFollow, currPowerup.transform, currPowerup.followParticleOffset, currPowerup.particlesFollowJump));
		
        if (pwrUp != null)
        {
            // The pickup is moved to the tile generator's pool position, out of play.
            pwrUp.gameObject.transform.position = tileGenerator.poolPosition;
        }

        anyPowerUpActive = true;
        SoundManager.GetInstance.PlaySoundNoSource(pelicanPickupSound, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0.0f);

        lastPelicanVO = GetRandomVO(pelicanGrabVO.Count, lastPelicanVO);
        soundManager.PlaySoundNoSource(pelicanGrabVO[lastPelicanVO], soundManager.GetSoundVol(), SoundManager.SoundType.VO, 1f, 0f);      
                
        boosting = true;
        ResetLoopingSounds();

        currPowerup.PlayAnimation("pelicanFlight");
        Running(true);
        // Auto-turning runs through InvokeRepeating and keeps firing until it is cancelled by name
        // at the end.
        InvokeRepeating("BoostAutoTurn", 0.0f, 0.1f);
        if (pwrUp != null)
        {
            int whileCounter = 0;
            // Each 0.01 s step adds 5% of startSpeed. Example: with startSpeed 10, maxSpeed 20 and
            // runSpeed 10, steps of 0.5 reach 30 after 40 steps.
            while (runSpeed < maxSpeed * 1.5f)
            {
                runSpeed += ((startSpeed * 2 - startSpeed) * 0.05f);
                if (tileGenerator.currentTile.myTileSet == TileGenerator.TileSet.Roof)
                {
                    ringCollector.SetSuctionPoint(ringCollector.ringDest.transform);
                    vacuuming = true;
                }
                else { vacuuming = false; }
                yield return new WaitForSeconds(0.01f);
                whileCounter++;
            }
        }


		// This loop only waits; it ends once Distance reaches startingDistance + distanceToRun.
		while(Distance < startingDistance + distanceToRun)
		{
			if (tileGenerator.currentTile.myTileSet == TileGenerator.TileSet.Roof)
			{
				ringCollector.SetSuctionPoint(ringCollector.ringDest.transform);
				vacuuming = true;
			}
			else { vacuuming = false; }
			yield return new WaitForSeconds(0.01f);
		}
        // secondsSinceWarnStart counts 0.1 s ticks, so the 50-tick minimum is about 5 s of scaled
        // time.
        const int minSecondsWarning = 50;
        int secondsSinceWarnStart = 0;

        Color temp;
        while (true)
        {
            // On this backyard hazard tile the counter is held at 40 at most, so the boost cannot
            // end there and needs 10 more ticks after leaving it.
            if (tileGenerator.currentTile.myTileSet == TileGenerator.TileSet.Yard &&
                tileGenerator.currentTile.myType == Tile.TileType.JumpLeanAvoidDeath)
            {
                //we are in the backyard, dont finish it off too close to dogs
                secondsSinceWarnStart = Mathf.Clamp(secondsSinceWarnStart, 0, minSecondsWarning - 10);
            }

            if (tileGenerator.currentTile.myTileSet == TileGenerator.TileSet.Roof)
            {
                ringCollector.SetSuctionPoint(ringCollector.ringDest.transform);
                vacuuming = true;
            }
            else { vacuuming = false; }
            // runSpeed closes 10% of its gap to startSpeed each tick; 30 heading to 10 goes 28,
            // then 26.2, and so on.
            if (runSpeed > startSpeed)
            {
                runSpeed -= (runSpeed - startSpeed) * 0.1f;
            }
            
            temp = currPowerup.powerUpAccessory1Instance.myRenderer.material.color;
            // On even ticks the accessory's alpha flips between 0 and 1, a full blink every 0.4 s,
            // with the flash sound each time it turns visible.
            if (secondsSinceWarnStart % 2 == 0)
            {
                temp.a = temp.a == 1 ? 0 : 1;
                if (temp.a == 1) { soundManager.PlaySoundNoSource(powerupFlash, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f); }
            }
            currPowerup.powerUpAccessory1Instance.myRenderer.material.color = temp;
            
            // The player's material and the censor bar follow the accessory's visibility, so all
            // of them blink together.
            if (temp.a == 0)
            {
                censorBar.DeactivateBox();
                playerRenderer.material = invisibleMaterial;
            }
            else
            {
                censorBar.ActivateBox();
                playerRenderer.material = origMaterial;
            }
            if (secondsSinceWarnStart >= minSecondsWarning && 
                tileGenerator.nextTile && 
                !tileGenerator.currentTile.turn && 
                !tileGenerator.currentTile.obstacle && 
                !tileGenerator.nextTile.turn && 
                !tileGenerator.nextTile.obstacle) { break; } //don't cancel while turning or if its dangerous

            // While the warning runs, forceStraights is raised to 2 whenever it is at or below 1.
            if (tileGenerator.forceStraights <= 1f){ tileGenerator.forceStraights = 2f;}
            secondsSinceWarnStart++;
            yield return new WaitForSeconds(0.1f);
        }


        if (currPowerup.particleOnFollow) { currPowerup.particleOnFollow.Stop(); }
        // Cleanup sets Time.timeScale to 1.5 and runSpeed back to startSpeed, and makes the
        // accessory and player fully visible wherever the blink stopped.
        Time.timeScale = 1.5f;
		runSpeed = startSpeed;
        temp.a = 1;
        currPowerup.powerUpAccessory1Instance.myRenderer.material.color = temp;
        playerRenderer.material = origMaterial;
        censorBar.ActivateBox();
		boosting = false;
		turningLeft = false;
		turningRight = false;
        anyPowerUpActive = false;
        KillPowerup(currPowerup);
		if (vacuuming) { vacuuming = false; }
		
        CancelInvoke("BoostAutoTurn");
        if (myCollider != null) { myCollider.size = new Vector3(myCollider.size.x, myCollider.size.y * 0.1f, myCollider.size.z); }
	}



	/// <summary>
	/// Sets Time.timeScale to 2.5 and waits until neither the current nor the next tile is a turn.
	/// It then adds 0.1 every 0.05 s for up to ten steps while the scale is below 4, so starting
	/// from 2.5 it ends near 3.5.
	/// </summary>
	IEnumerator SlowTurnBoost()
	{
        Time.timeScale = 2.5f;
        while (tileGenerator.nextTile.turn || tileGenerator.currentTile.turn) { yield return new WaitForSeconds(0.01f); }

        int i = 0;
        while (i < 10 && Time.timeScale < 4) {
            Time.timeScale += 0.1f;
            yield return new WaitForSeconds(0.05f);
            i++;
        }
	}

	/// <summary>
	/// Called every 0.1 s during a boost. turnTileTracker holds the position of the last turn tile
	/// handled, so each turn tile sets the turning flags only once, and the next tile is preferred
	/// over the current one. Both turning flags are set together.
	/// </summary>
	void BoostAutoTurn(){
        Tile nextTile = tileGenerator.nextTile;
        Tile currTile = tileGenerator.currentTile;
		if ((nextTile && nextTile.turn && turnTileTracker != nextTile.transform.position) || (currTile.turn && turnTileTracker != currTile.transform.position))
		{
            if (tileGenerator.nextTile.turn){ turnTileTracker = tileGenerator.nextTile.transform.position;}
            else{ turnTileTracker = tileGenerator.currentTile.transform.position; }
			turningLeft = true;
            turningRight = true;
		}
        else if (nextTile)
        {
            // Slide hazards, jump-slide hazards and tiles with a Beehive accessory trigger a hop
            // (verticalSpeed 10.5) once the player is within 12 units of the tile on the
            // horizontal plane; height is ignored.
            if (nextTile.currentType == Tile.TileType.JumpSlideAvoidDeath || 
				nextTile.currentType == Tile.TileType.SlideAvoidDeath ||
				(nextTile.accessory && nextTile.accessory.name.Contains("Beehive")))
            {
                Vector2 playerPos = new Vector2(myTransform.position.x, myTransform.position.z);
                Vector2 tilePos = new Vector2(nextTile.transform.position.x, nextTile.transform.position.z);
                if (Vector2.Distance(playerPos, tilePos) < 12.0f)
                {
                    verticalSpeed = 10.5f;
                }
            }
        }
		  
        // Approaching a ToRoof tile starts a full jump and records the roof as the floor last
        // touched.
        if (tileGenerator.nextTile.myType == Tile.TileType.ToRoof)
        {
            verticalSpeed = jumpSpeed;
            lastFloorTouched = GameValues.roofFloor;
        }

        // Ring pickups on the current tile are collected automatically during a boost and removed
        // from the scene.
        if(tileGenerator.currentTile.currentPowerUp != null && tileGenerator.currentTile.currentPowerUp.powerupType == PowerupManager.PowerupType.Rings)
		{
			StartCoroutine(RingPower(tileGenerator.currentTile.currentPowerUp));
			tileGenerator.currentTile.currentPowerUp.RemoveFromScene(tileGenerator.currentTile);
		}
	}

	
    /// <summary>
    /// Adds the CoinBursts upgrade value as rings, or GameValues.BONUS_RING_COUNT when it is 0; the
    /// float is truncated, so 12.7 gives 12. The coroutine finishes only when the activation
    /// particles stop.
    /// </summary>
    IEnumerator RingPower(PowerupControl pwrUp)
    {
		usedPowerup = true;
		
        soundManager.PlaySoundNoSource(pinataSound, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);
        float bonusRings = InventoryManager.instance.GetUpgradeValue(InventoryManager.UpgradeableType.CoinBursts);
        if (bonusRings == 0)
        {
            ringCollector.AddRings(GameValues.BONUS_RING_COUNT);
        }
        else
        {
            ringCollector.AddRings((int)bonusRings);
        }
		
		yield return StartCoroutine(PlayParticlesFollowingStreaker(pwrUp.particleOnActivate, pwrUp.gameObject.transform, pwrUp.activatedParticleOffset, pwrUp.particlesFollowJump));
    }

	/// <summary>
	/// Detaches the particle system so it can follow modelOffset in world space each frame at the
	/// given offset, turned 180° about y from the player's facing. With followJump the height
	/// tracks myTransform instead of modelOffset. When playback ends it is put back under parent at
	/// local zero and deactivated so it can play again.
	/// </summary>
	IEnumerator PlayParticlesFollowingStreaker(ParticleSystem particles, Transform parent, Vector3 offset, bool followJump)
	{
		if(particles != null){
            Vector3 newPos = modelOffset.transform.position;
            newPos.x += offset.x;
            newPos.y += offset.y;
            newPos.z += offset.z;
            particles.transform.position = newPos;

            particles.transform.parent = null;
            particles.gameObject.SetActiveRecursively(true);
			particles.Play();

			while(particles.isPlaying){
                newPos.y = modelOffset.transform.position.y + offset.y;
                newPos.x = modelOffset.transform.position.x + offset.x;
                newPos.z = modelOffset.transform.position.z + offset.z;
				if(followJump) {newPos.y = myTransform.position.y + offset.y;}
                particles.transform.position = newPos;
                particles.transform.rotation = myTransform.transform.rotation * Quaternion.Euler(0,180,0);
				yield return null;
			}
            particles.transform.parent = parent;
            particles.transform.localPosition = Vector3.zero;
            particles.gameObject.SetActiveRecursively(false);
        }
        else { UtilScript.LogError("No particle effect, was expecting one"); }
	}

	/// <summary>
	/// Makes the player see-through with the shadow bridge shown, then blinks and restores. The
	/// upgrade value replaces GameValues.SHADOW_DURATION when above 0, then the pogo percentage is
	/// added. After the pickup sound it waits duration - 2 s, then blinks for 30 ticks of 0.1 s, so
	/// duration 10 gives 8 + 3 = 11 s.
	/// </summary>
	IEnumerator ShadowPower(PowerupControl pwrUp)
	{
        usedPowerup = true;
        
        soundManager.PlaySoundNoSource(shadowPickupSound, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);

        if(pwrUp.particleOnActivate){
			StartCoroutine(PlayParticlesFollowingStreaker(pwrUp.particleOnActivate, pwrUp.transform, pwrUp.activatedParticleOffset, pwrUp.particlesFollowJump));
		}
		
        shadowing = true;

        showShadowBridge = true;
        anyPowerUpActive = true;

        playerRenderer.material = alphaMaterial;
        censorBar.DeactivateBox();
        float duration = GameValues.SHADOW_DURATION;

        float bonusDuration = InventoryManager.instance.GetUpgradeValue(InventoryManager.UpgradeableType.ShadowMode);
        if (bonusDuration > 0)
        {
            duration = bonusDuration;
        }

		if (usedPogo)
		{
			float pogoBonus = InventoryManager.instance.GetUpgradeValue(InventoryManager.UpgradeableType.PogoUpgrade);
			if (pogoBonus <= 0.1f)
			{   //no products are set up correctly, fall back to default
				pogoBonus = ((UpgradeItem)StoreManager.instance.GetProduct("PogoUpgrade")).defaultBoost;
			}
            duration += (duration)* (pogoBonus / 100f);
		}

        // WaitForSeconds runs on scaled time while audio does not, so multiplying by
        // Time.timeScale makes this wait match the clip's real length; at timeScale 2 a 1 s clip
        // waits 2 scaled seconds.
        yield return new WaitForSeconds(shadowPickupSound.length * Time.timeScale);
        lastShadowVO = GetRandomVO(shadowGrabVO.Count, lastShadowVO);
        soundManager.PlaySoundNoSource(shadowGrabVO[lastShadowVO], soundManager.GetSoundVol(), SoundManager.SoundType.VO, 1f, 0f);

        yield return new WaitForSeconds(duration - 2f);

        int cntr = 0;
        //Start blinking right before the powerup ends
        while (cntr < 30)
        {
            // Every fifth tick (0.5 s) the look switches between normal and see-through, six
            // switches in all, with the flash sound each time it turns normal.
            if (cntr%5 == 0)
            {
                if (playerRenderer.material == origMaterial)
                {
                    censorBar.DeactivateBox();
                    playerRenderer.material = alphaMaterial;
                    showShadowBridge = true; //show
                }
                else
                {
                    soundManager.PlaySoundNoSource(powerupFlash, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);
                    censorBar.ActivateBox();
                    playerRenderer.material = origMaterial;
                    showShadowBridge = false; //dont show
                }
            }
            yield return new WaitForSeconds(0.1f);
            cntr++;
        }
		
		if(pwrUp.particleOnActivate){
			UtilScript.Log("Stop shadow  particles: "+pwrUp.particleOnActivate.name);
			pwrUp.particleOnActivate.Stop();
		}
        censorBar.ActivateBox();
        playerRenderer.material = origMaterial;
        shadowing = false;
        showShadowBridge = false;
        anyPowerUpActive = false;
        KillPowerup(pwrUp);
    }

	/// <summary>
	/// Turns on ring pulling for the vacuum duration: the CoinVacuum upgrade value when above 0,
	/// else GameValues.VACUUM_DURATION, plus the pogo percentage. It waits duration - 2 s, then
	/// pulses the accessory for 20 ticks (2 s), so the whole span after the pickup sound equals
	/// duration.
	/// </summary>
	IEnumerator VacuumPower(PowerupControl pwrUp)
	{
        usedPowerup = true;
        
        anyPowerUpActive = true;
		vacuuming = true; 
       
        soundManager.PlaySoundNoSource(vacuumPickupSound, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);
        pwrUp.gameObject.transform.position = tileGenerator.poolPosition;
		
        yield return new WaitForSeconds(vacuumPickupSound.length * Time.timeScale);
        lastVacuumVO = GetRandomVO(vacuumGrabVO.Count, lastVacuumVO);
        soundManager.PlaySoundNoSource(vacuumGrabVO[lastVacuumVO], soundManager.GetSoundVol(), SoundManager.SoundType.VO, 1f, 0f);
        
		vacuumLoop = soundManager.PlaySoundLoopingNoSource(vacuumLoopSound, SoundManager.SoundType.GameSounds, false);

        float duration = GameValues.VACUUM_DURATION;
        float bonusDuration = InventoryManager.instance.GetUpgradeValue(InventoryManager.UpgradeableType.CoinVacuum);
        if (bonusDuration > 0)
        {
            duration = bonusDuration;
        }

		if (usedPogo)
		{
			float pogoBonus = InventoryManager.instance.GetUpgradeValue(InventoryManager.UpgradeableType.PogoUpgrade);
			if (pogoBonus <= 0.1f)
			{   //no products are set up correctly, fall back to default
				pogoBonus = ((UpgradeItem)StoreManager.instance.GetProduct("PogoUpgrade")).defaultBoost;
			}
            duration += (duration) * (pogoBonus / 100f);
		}



        // vacuumMultiplier grows with the CoinVacuum item count: 5 or more gives 3, 3 or 4 gives
        // 2, and anything lower gives 1.
        if (InventoryManager.instance.GetItemCount(InventoryManager.UpgradeableType.CoinVacuum) > 4)
        {
      		vacuumMultiplier = 3;
        }
        else if (InventoryManager.instance.GetItemCount(InventoryManager.UpgradeableType.CoinVacuum) > 2)
        {
            vacuumMultiplier = 2;
        }
        else { vacuumMultiplier = 1; }

        yield return new WaitForSeconds(duration - 2f);

        yield return StartCoroutine(PulsatePowerup(20, pwrUp.powerUpAccessory1Instance.myRenderer.material));

        vacuuming = false;
        anyPowerUpActive = false;
        
        // The looping sound is stopped and handed to the sound manager to be removed and
        // destroyed.
        if(vacuumLoop){
            vacuumLoop.Stop();
            soundManager.RemoveAndDestroyLoopingSound(vacuumLoop);
        }

        KillPowerup(pwrUp);
	}

    /// <summary>
    /// Blinks the material's alpha for the given number of 0.1 s ticks, flipping every third tick,
    /// with the flash sound on each flip to visible; it always ends fully opaque. Example: 20 ticks
    /// flip at ticks 0, 3, ..., 18, seven times.
    /// </summary>
    IEnumerator PulsatePowerup(int tenthsOfSeconds, Material mat)
    {
        Color temp = mat.color;
        int cntr = 0;

        while (cntr < tenthsOfSeconds)
        {
            if (cntr%3 == 0)
            {
                temp.a = temp.a == 1 ? 0 : 1;
                if (temp.a == 1) { soundManager.PlaySoundNoSource(powerupFlash, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f); }
            }
            mat.color = temp;
            
            yield return new WaitForSeconds(0.1f);
            cntr++;
        }
        temp.a = 1;
        mat.color = temp;
    }

    /// <summary>
    /// Starts tricycle riding: the accessory's jump clips play at 1.25× speed, and the mount
    /// animation plays for its full length before the looping sound and running start. currMount
    /// must already be set when this runs.
    /// </summary>
    IEnumerator RideTricycle(PowerupControl pwrUp)
	{
		soundManager.PlaySoundNoSource(tricycleMountSound, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);
        tricycling = true;
        usedTricycle = true;
        pwrUp.gameObject.transform.position = tileGenerator.poolPosition;
        
		pwrUp.powerUpAccessory1Instance.animatableObj.animation["tricycleJumpGeneric"].speed = 1.25f;
        pwrUp.powerUpAccessory1Instance.animatableObj.animation["tricycleJumpRockOn"].speed = 1.25f;
        pwrUp.powerUpAccessory1Instance.animatableObj.animation["tricycleJumpBackFlip"].speed = 1.25f;
        
        _animation.CrossFade("tricycleMount");
		currMount.PlayAnimation("tricycleMount");
        yield return new WaitForSeconds(_animation["tricycleMount"].length);
		tricycleLoop = soundManager.PlaySoundLoopingNoSource(tricycleLoopSound, SoundManager.SoundType.GameSounds, false);

		Running(true);
    }
}
