/*
 * Reacts to the runner hitting obstacles, dying, resurrecting and restarting the tutorial, as part
 * of the partial PlayerController. Collision handling picks a sound with PlaySoundForObject and
 * starts one of the stumble coroutines, which mostly wait out an animation, put back hidden or
 * attached objects, and then call Running(true) unless a death is playing. HandleRoofDeath,
 * GameOver, Resurrect and TutorialReset all drive the same shared flags (dead, dying,
 * isPlayingDeath, tripping, targetShift, sliding) and coroutines, so anything one of them sets has
 * to be cleared again by the others. GameOver either offers a resurrection or ends the run, and
 * Resurrect then hands control to ResurrectionRoutine.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;
public partial class PlayerController : MonoBehaviour
{
    /// <summary>
    /// Chooses an impact sound from the hit object's tag. A new clip starts only when none of that
    /// tag's clips is already playing, so repeated contacts in one collision do not stack sounds.
    /// Where there are two or three clips, Random.value picks one: for example 0.5 lands in the
    /// 0.33–0.67 band and plays the second clip. Untagged or unknown objects play nothing.
    /// </summary>
    void PlaySoundForObject(GameObject hitObject)
    {
        if (hitObject.CompareTag("StumbleBox")) {
            if (!soundManager.IsPlaying(cardboard1) && !soundManager.IsPlaying(cardboard2) && !soundManager.IsPlaying(cardboard3)) {
                float temp = UnityEngine.Random.value;
                if (temp < 0.33f) {
                    soundManager.PlaySoundNoSource(cardboard1, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1.0f, 0);
                } else if (temp < 0.67f) {
                    soundManager.PlaySoundNoSource(cardboard2, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1.0f, 0);
                } else {
                    soundManager.PlaySoundNoSource(cardboard3, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1.0f, 0);
                }
            }
        } else if (hitObject.CompareTag("Satellite")) {
            if (!soundManager.IsPlaying(satelliteSound)) {
                soundManager.PlaySoundNoSource(satelliteSound, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1.0f, 0);
            }
        } else if (hitObject.CompareTag("ShortFence")) {
            if (!soundManager.IsPlaying(fenceImpact[0]) && !soundManager.IsPlaying(fenceImpact[1])) {
                float temp = UnityEngine.Random.value;
                if (temp < 0.5f) {
                    soundManager.PlaySoundNoSource(fenceImpact[0], soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1.0f, 0);
                } else {
                    soundManager.PlaySoundNoSource(fenceImpact[1], soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1.0f, 0);
                }
            }
        } else if (hitObject.CompareTag("Barricade")) {
            if (!soundManager.IsPlaying(fenceImpact[0]) && !soundManager.IsPlaying(fenceImpact[1])) {
                float temp = UnityEngine.Random.value;
                if (temp < 0.5f) {
                    soundManager.PlaySoundNoSource(fenceImpact[0], soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1.0f, 0);
                } else {
                    soundManager.PlaySoundNoSource(fenceImpact[1], soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1.0f, 0);
                }
            }
        } else if (hitObject.CompareTag("GarbageCans")) {
            if (!soundManager.IsPlaying(garbage1) && !soundManager.IsPlaying(garbage2) && !soundManager.IsPlaying(garbage3)) {
                float temp = UnityEngine.Random.value;
                if (temp < 0.33f) {
                    soundManager.PlaySoundNoSource(garbage1, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1.0f, 0);
                } else if (temp < 0.67f) {
                    soundManager.PlaySoundNoSource(garbage2, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1.0f, 0);
                } else {
                    soundManager.PlaySoundNoSource(garbage3, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1.0f, 0);
                }
            }
        }else if (hitObject.CompareTag("StumbleBox") || hitObject.CompareTag("GarbageBag")) {
            if (!soundManager.IsPlaying(cardboard1) && !soundManager.IsPlaying(cardboard2) && !soundManager.IsPlaying(cardboard3)) {
                float temp = UnityEngine.Random.value;
                if (temp < 0.33f) {
                    soundManager.PlaySoundNoSource(cardboard1, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1.0f, 0);
                } else if (temp < 0.67f) {
                    soundManager.PlaySoundNoSource(cardboard2, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1.0f, 0);
                } else {
                    soundManager.PlaySoundNoSource(cardboard3, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1.0f, 0);
                }
            }
        }
        else if (hitObject.CompareTag("FlowerPots")) {
            if (!soundManager.IsPlaying(gnomeExplode)) {
                soundManager.PlaySoundNoSource(gnomeExplode, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1.0f, 0);

            }
        } else if (hitObject.CompareTag("StumbleMower")) {
            if (!soundManager.IsPlaying(carStumble1)) {
                soundManager.PlaySoundNoSource(carStumble1, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1.0f, 0);
            }
        } else if (hitObject.CompareTag("StumblePylon")) {
            if (!soundManager.IsPlaying(pylonStumbleSound)) {
                // The pylon clip is played 25% louder than the global sound volume.
                soundManager.PlaySoundNoSource(pylonStumbleSound, soundManager.GetSoundVol() * 1.25f, SoundManager.SoundType.GameSounds, 1.0f, 0);
            }
        }
    }

    /// <summary>
    /// Shows the star burst and the stumble animation, then resumes running once the animation is
    /// over.
    /// </summary>
    IEnumerator BounceOffSomething()
    {
        StartCoroutine(PlayParticleAndDie(starParticle));
        _animation.Play("pelicanStumble");
        // Counts how many bounce clips are already sounding. A random one is added only when zero
        // or one is playing, which caps overlapping bounce sounds at two. Random.Range with ints
        // never returns the array length, so the index stays valid.
        int playBounce = 0;
        for (int x = 0; x < this.carBounceSounds.Length; x++) {
            if (soundManager.IsPlaying(this.carBounceSounds[x])) {
                playBounce++;
            }
        }
        if (playBounce <= 1) {
            soundManager.PlaySoundNoSource(carBounceSounds[Random.Range(0, carBounceSounds.Length)], soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1.0f, 0);
        }
        yield return new WaitForSeconds(_animation["pelicanStumble"].length);
        Running(true);
    }
    
    /// <summary>
    /// Picks the fall animation for going off a roof and sets up the delayed drop, the sound and
    /// the game-over timeout.
    /// </summary>
    void HandleRoofDeath()
    {
        if (shadowing)
            playerRenderer.material = origMaterial;

        var deathAnimation = "runIntoPitDeath";
        // A queued turn or a lateral target beyond ±0.44 means the runner was heading off a side.
        // For example, targetShift 0.5 picks slipOffRoofRight, and otherwise the straight
        // run-into-pit animation is used.
        if (queuedAction == Action.TurnRight || targetShift > 0.44f)
            deathAnimation = "slipOffRoofRight";
        else if (queuedAction == Action.TurnLeft || targetShift < -.44f)
            deathAnimation = "slipOffRoofLeft";

        // A jump over a pit row or a turn tile overrides the sideways choice, so this check has
        // to come after it.
        if (jumping && (tileGenerator.currentTile.myType == Tile.TileType.PitRow || tileGenerator.currentTile.turn))
            deathAnimation = "jumpIntoPitDeath";

        Running(false);
        
        isPlayingDeath = true;         
        _animation.CrossFade(deathAnimation);
        print("---------" + deathAnimation);
        dying = true;

        UtilScript.Log("We don't have a death sound for slipping sideways off a roof");
        
        // Game over fires half a second after the chosen death animation finishes.
        StartCoroutine(GameOverTimeOut(_animation[deathAnimation].length + 0.5f, true));

        // Only the two pit deaths hide the model and play an impact when the animation ends. The
        // sideways slips do neither.
        if (deathAnimation == "runIntoPitDeath") {
            StartCoroutine(DropStreaker());
            StartCoroutine(PlaySoundDelayed(pitImpact[Random.Range(0, pitImpact.Length)], _animation["runIntoPitDeath"].length, SoundManager.SoundType.GameSounds));
        } if (deathAnimation == "jumpIntoPitDeath") {
            StartCoroutine(DropStreaker("jumpIntoPitDeath"));
            // Starts the pull back to center at three quarters of the jump death animation.
            StartCoroutine(PullBackToCenter(_animation[deathAnimation].length*0.75f, false));
            StartCoroutine(PlaySoundDelayed(pitImpact[Random.Range(0, pitImpact.Length)], _animation["jumpIntoPitDeath"].length, SoundManager.SoundType.GameSounds));
        }
        currentDeathType = GameOverScript.DeathType.FallOffRoof;
    }
    
    /// <summary>
    /// After the named animation's length, moves the model 10 units below its parent so the runner
    /// appears to have fallen out of view.
    /// </summary>
    IEnumerator DropStreaker(string animationName = "runIntoPitDeath")
    {
        yield return new WaitForSeconds(_animation[animationName].length);
        modelOffset.localPosition = new Vector3(0, -10, 0);
    }

    /// <summary>
    /// Handles being caught by a clothes line. The chaser trips unless the player is mowing with a
    /// MowerUpgrade level of at least 2.
    /// </summary>
    IEnumerator ClothesLineTimer(Transform headBra, float animationTime)
    {
        if (!this.mowing || InventoryManager.instance.GetUpgradeValue(InventoryManager.UpgradeableType.MowerUpgrade) < 2)
        {
            this.originalChaser.Trip(true);
        }
        soundManager.PlaySoundNoSource(clothesLineSound, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1.0f, 0);

        // Waits three times the stumble animation. The headBra check that follows uses Unity's
        // destroyed-object test, so a bra removed in the meantime (for example by Resurrect) skips
        // the drop and the resume.
        yield return new WaitForSeconds(animationTime * 3);
        if (headBra)
        {
            headBra.rigidbody.useGravity = true;
            // Turns gravity on and gives a small upward push so the bra falls away, and destroys
            // it half a second later.
            headBra.rigidbody.AddForce(1f, 10f, 1f);
            Destroy(headBra.gameObject, 0.5f);
            this.braInstantiated = null;
            if (!this.isPlayingDeath)
            {
                Running(true);
            }
        }
    }

    public int GetDistance()
    {
        return (int)Distance;
    }
    
    /// <summary>
    /// Handles a beehive hit, using the same chaser-trip rule as the clothes line. smallHead stays
    /// true while the hive is on the head.
    /// </summary>
    IEnumerator BeehiveTimer(Transform beehiveHit, float animationTime)
    {
        if (!mowing || InventoryManager.instance.GetUpgradeValue(InventoryManager.UpgradeableType.MowerUpgrade) < 2)
        {
            originalChaser.Trip(true);
        }

        smallHead = true;
        // hitBeehive is incremented before the null check, so a hit counts even when no hive
        // transform is passed.
        hitBeehive++;

        if (beehiveHit == null)
            yield break;

        // Hides the hive in the world while its copy sits on the player, and shows it again near
        // the end.
        if (beehiveHit.renderer) {
            beehiveHit.renderer.enabled = false;
        }
        

        // The two waits split the effect into 230/80 and 10/80 of animationTime. With
        // animationTime 0.8 that is 2.3 s of carrying, then 0.1 s before the world hive reappears.
        yield return new WaitForSeconds(animationTime * 230 / 80);

        if(beehiveInstantiated)
        {
            beehiveInstantiated.rigidbody.useGravity = true;
            beehiveInstantiated.rigidbody.AddForce(1f, 10f, 1f);
        }
        smallHead = false;

        yield return new WaitForSeconds(animationTime * 10 / 80);
        if (beehiveHit) {
            beehiveHit.renderer.enabled = true;
        }
        if (beehiveInstantiated)
        {
            // Gives the falling hive half a second before it is destroyed, checking again because
            // something else may have removed it while waiting.
            yield return new WaitForSeconds(0.5f);
            if (beehiveInstantiated)
                Destroy(beehiveInstantiated.gameObject);
        }
        beehiveInstantiated = null;

        if (!isPlayingDeath)
        {
            Running(true);
        }
    }
    
    /// <summary>
    /// Runs a banana peel slip. The obstacle is hidden for eight times the half-speed
    /// bananaPeelStay clip, after which the exit plays.
    /// </summary>
    IEnumerator BananaStumble(Transform footPeel, Transform objectBanana, bool animate = true)
    {
        objectBanana.renderer.enabled = false;
        _animation["bananaPeelStay"].speed = 0.5f;
        yield return new WaitForSeconds(_animation["bananaPeelStay"].length * 8);
        objectBanana.renderer.enabled = true;
        if (bananaPeel && !isPlayingDeath) {
            if (animate)
                _animation.CrossFade("bananaPeelExit");
            yield return new WaitForSeconds(_animation["bananaPeelExit"].length);
            // bananaPeel is checked again after the exit wait because Resurrect or TutorialReset
            // can destroy it in between. Resuming only when animate is true lets callers that
            // manage animation themselves reuse this cleanup.
            if (bananaPeel) {
                Destroy(bananaPeel.gameObject);
                bananaPeel = null;
                if (animate)
                    Running(true);
            }
        }
    }
    
    /// <summary>
    /// Runs a paint bucket stuck on the foot. The chaser always trips here, without the mower
    /// exception used by other obstacles.
    /// </summary>
    IEnumerator BucketStumble(Transform footBucket, Transform hitBucket, float animationTime, bool animate = true)
    {
        hitBucket.renderer.enabled = false;
        
        originalChaser.Trip(false);
        // Keeps the world bucket hidden for six lengths of the paintBucketRun clip.
        yield return new WaitForSeconds(_animation["paintBucketRun"].length * 6);
        hitBucket.renderer.enabled = true;
        
        if (footBucket && !isPlayingDeath) {
            // While boosting, the shake-off animation is skipped but its duration is still waited
            // out before the bucket drops.
            if (animate && !boosting) {
                _animation.CrossFade("paintBucketShakeOff");
            }
            
            yield return new WaitForSeconds(_animation["paintBucketShakeOff"].length);
            
            if (footBucket) {
                footBucket.rigidbody.useGravity = true;
                footBucket.rigidbody.AddForce(1f, 10f, 1f);
                // paintBucketing is cleared only when the foot bucket still exists. If it was
                // destroyed elsewhere, that code is left to reset the flag.
                paintBucketing = false;
                Destroy(footBucket.gameObject, 0.5f);
                if (animate)
                    Running(true);
            }
        }
    }

    IEnumerator RakeStumble(float animationTime)
    {
        yield return new WaitForSeconds(animationTime);
        Running(true);
    }

    /// <summary>
    /// Handles running into a hydrant. Any running slide is stopped and its effects are switched
    /// off, a damage voice line plays at a random pitch of 0.9–1.1, and the runner is pushed to the
    /// opposite side.
    /// </summary>
    IEnumerator HydrantStumble(bool left)
    {
        // StopCoroutine with a string only stops a Slide that was started by name.
        StopCoroutine("Slide");
        sliding = 0;
        buttSparks.emit = false;
        buttSmoke.emit = false;

        soundManager.PlaySoundNoSource(damageVO[Random.Range(0, damageVO.Count)], soundManager.GetSoundVol(), SoundManager.SoundType.VO, 
                                        Random.Range(0.9f, 1.1f), 0);
        
        // A hit on the left side shifts the runner right, and the reverse.
        shiftToRight = left;
        StartCoroutine(TargetShiftRoutine());

        if (left)
            _animation.CrossFade("hydrantStumbleLeft2Right");
        else
            _animation.CrossFade("hydrantStumbleRight2Left");

        // The wait always uses the Right2Left clip's length, whichever direction was played.
        yield return new WaitForSeconds(_animation["hydrantStumbleRight2Left"].length);

        this.targetShift = 0;
        Running(true);
        this.tripping = false;
    }
    
    /// <summary>
    /// Sets a sideways target of ±1.5 for a time that depends on speed: 6.4 / runSpeed, so at 12.8
    /// it lasts 0.5 s. shiftRoutineCounter tracks overlapping runs, so with turnTrippingOff only
    /// the last one to finish clears tripping. HydrantStumble leaves the flag on and clears it
    /// itself.
    /// </summary>
    IEnumerator TargetShiftRoutine(bool turnTrippingOff = false)
    {
        tripping = true;
        shiftRoutineCounter++;
        if (shiftToRight) {
            targetShift = 1.5f;
        } else {
            targetShift = -1.5f;
        }
        yield return new WaitForSeconds(6.4f / runSpeed);
        
        shiftRoutineCounter--;
        if (turnTrippingOff && shiftRoutineCounter <= 0) {
            tripping = false;
        }
        doingCarStumble = false;
    }
    
    /// <summary>
    /// After 0.8 s, tilts the model 32.2 degrees about its local X axis.
    /// </summary>
    IEnumerator RampDisable()
    {
        yield return new WaitForSeconds(0.8f);
        modelOffset.rotation *= Quaternion.Euler(32.2f, 0, 0);
    }
    
    /// <summary>
    /// Turns off a powerup or mount and clears the matching slot. It accepts null, and then it only
    /// does the resume and the cancel at the end.
    /// </summary>
    void KillPowerup(PowerupControl pwrUp)
    {
        if (pwrUp)
        {
            if (pwrUp.particleOnActivate) {
                // Re-parents the effect particles to the powerup before deactivating it, so they
                // do not stay attached to the player. The position is set in world space.
                pwrUp.particleOnActivate.transform.parent = pwrUp.transform;
                pwrUp.particleOnActivate.transform.position = Vector3.zero;
                pwrUp.particleOnActivate.Stop();
            }

            if (pwrUp.particleOnFollow) {
                pwrUp.particleOnFollow.transform.parent = pwrUp.transform;
                pwrUp.particleOnFollow.transform.position = Vector3.zero;
                pwrUp.particleOnFollow.Stop();
            }
        
            pwrUp.DeActivate();
            
            if (pwrUp.isMount)
                currMount = null;
            else {
                // Clearing a normal powerup also resets the tile generator's powerup counter.
                // Clearing a mount does not.
                tileGenerator.powerupCounter = 0;
                currPowerup = null;
            }
        }
        if (!this.isPlayingDeath && !this.gameHud.inMainMenu)
            Running(true);

        // Cancels any pending BoostAutoTurn that was scheduled with Invoke.
        CancelInvoke("BoostAutoTurn");
    }

    /// <summary>
    /// Puts the tutorial back at the last saved tutorial state and position after a failure. It
    /// clears gems, the meter, attached obstacles, particles, looping sounds and camera rotation,
    /// and TutorialDelay finishes the reset 0.2 s later.
    /// </summary>
    public void TutorialReset()
    {
        tutorialFails++;

        // The bucket is destroyed only while paintBucketing is set, whereas the peel is checked
        // directly.
        if (paintBucketing)
            Destroy(paintBucket.gameObject);
        if (bananaPeel)
            Destroy(bananaPeel.gameObject);

        paintBucketing = false;

        pauseHandler.ResetCountdownText();

        verticalSpeed = 0;
        ringCollector.currRings = 0;
        gameHud.inGameHud.gemText.Text = "0";
        StartCoroutine(gameHud.EmptyMeter(false));
        queuedAction = Action.None;

        HideParticles();

        ResetLoopingSounds();

        modelOffset.localPosition = Vector3.zero;
        pauseShift = false;

        targetShift = 0;

        inputHandler.GetInputEvent();

        _animation.Stop();
        Running(true);

        fenceHole.enabled = false;
        tileGenerator.startGame = true;

        tileGenerator.TutorialReset(lastTutorialState);
        myTransform.position = lastTutorialPosition;
        moveDirection = new Vector3(0, 0, 1);

        myCam.transform.rotation = Quaternion.identity;

        censorBar.ActivateBox();
        // Stopping before starting by name leaves at most one named GradualShift running.
        StopCoroutine("GradualShift");
        StartCoroutine("GradualShift");
        StartCoroutine(TutorialDelay());

    }
    
    /// <summary>
    /// Second stage of the tutorial reset. It revives the chaser, restores the base run speed of
    /// 12.8, clears the death and trip flags, and places the run distance 5 past the start
    /// distance.
    /// </summary>
    IEnumerator TutorialDelay()
    {
        yield return new WaitForSeconds(0.2f);
        originalChaser.Resurrect();

        runSpeed = 12.8f;
        dead = isPlayingDeath = dying = tripping = alreadySlowed = false;
        targetShift = 0;
        
        runDistance = startDistance + 5;
        sliding = 0;
        
        Running(true);

        gameHud.inGameHud.pauseButton.gameObject.SetActive(true);
        soundManager.SkipToMusicLoop();
        targetShift = 0;
        queuedAction = Action.None;
        StartCoroutine(gameHud.TutorialText());
    }
    
    /// <summary>
    /// Revives the player after a death, counting the resurrection and destroying any beehive,
    /// peel, bra or paint bucket still attached. The resurrect sound plays only when sound is on,
    /// the volume is not zero and the clip is not already playing.
    /// </summary>
    public void Resurrect()
    {
        playerRenderer.material = origMaterial;
        myCam.ResetCamera();
        
        resurrecting = true;
        
        modelOffset.localPosition = Vector3.zero;
        
        resurrectionsUsed++;
        gameHud.inGameHud.scoreProgBar.Value = 0;
        gameHud.inGameHud.ResetGemWidgets();

        if (beehiveInstantiated)
            Destroy(beehiveInstantiated.gameObject);
        if (bananaPeel)
            Destroy(bananaPeel.gameObject);
        if (braInstantiated)
            Destroy(braInstantiated.gameObject);
        if (paintBucket)
            Destroy(paintBucket.gameObject);

        // movedTowardsGround is undone here, before play resumes.
        if (movedTowardsGround)
            StartCoroutine(MoveAwayFromGround());
        
        originalChaser.Resurrect();
        gameHud.Resurrect();

        PowerupManager.instance.ToggleAllParticles(true);

        soundManager.PlayMusicLoop(gameHud.musicLoop);
        if (!soundManager.IsPlaying(resurrectSound) && soundManager.GetSoundOn() && soundManager.GetSoundVol() != 0)
        {
            soundManager.PlaySoundNoSource(resurrectSound, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1.0f, 0);
        }

        StartCoroutine(ResurrectionRoutine());
    }

    /// <summary>
    /// Restarts play after a resurrection. It gives the player the pelican powerup in the hand
    /// bone, starts a boost from the current distance, and keeps the pre-resurrection speed as the
    /// target to return to.
    /// </summary>
    IEnumerator ResurrectionRoutine()
    {
        PowerupControl powerup = PowerupManager.instance.GetPelican();
        this.currPowerup = powerup;
        powerup.Activate1(handBoneForPelican);

        StartCoroutine(SpeedUpAfterResurrect(runSpeed));
        StartCoroutine(BoostPower(12.8f, Distance, 210, null));

        fenceHole.enabled = false;
        blobShadowProjector.renderer.enabled = true;
        StopCoroutine("GradualShift");
        StartCoroutine("GradualShift");

        dead = isPlayingDeath = dying = false;

        // jumping is set true so the runner starts in the air.
        jumping = true;
        showShadowBridge = false;

        targetShift = 0;
        sliding = 0;
        slideCount = 0;
        tripping = alreadySlowed = false;
        gameHud.inGameHud.pauseButton.gameObject.SetActive(true);

        gameHud.inGameHud.distancePanel.Dismiss();

        resurrecting = false;
        
        // Ramps Time.timeScale from 0.15 up to 1.5 in ten steps. Each wait is 0.1 × timeScale
        // scaled seconds, which is about 0.1 real seconds, so the ramp takes roughly one real
        // second whatever the scale.
        for (int x = 1; x < 11; x++)
        {
            Time.timeScale = 1.5f * x / 10;
            yield return new WaitForSeconds(0.1f * Time.timeScale);
        }
        Time.timeScale = 1.5f;
    }
    
    /// <summary>
    /// After one second and once boosting has ended, moves runSpeed to targetSpeed in 20 equal
    /// steps 0.5 s apart, 10 s in all. For example, going from 12.8 to 20 adds 0.36 per step. The
    /// last line snaps to the exact target.
    /// </summary>
    IEnumerator SpeedUpAfterResurrect(float targetSpeed)
    {
        yield return new WaitForSeconds(1);
        while (boosting) {
            yield return new WaitForSeconds(0.1f);
        }
        float amountToAdd = targetSpeed - runSpeed;
        for (int x = 0; x < 20; x++) {
            
            runSpeed += amountToAdd / 20;
            yield return new WaitForSeconds(0.5f);
        }
        runSpeed = targetSpeed;
    }
    
    /// <summary>
    /// Ends the run. A second call while dead returns at once. It clears every powerup flag and
    /// effect, kills the mount and powerup, stops all of this component's coroutines, logs the
    /// death cause, and banks the unbanked bucks.
    /// </summary>
    public void GameOver(bool showRezPanel = true)
    {
        if (dead)
            return;
        
        // With a permanent beehive, its mesh and particles are moved to layer 12 as the head
        // shrinks.
        if (beehiveHead) {
            smallHead = true;
            permanentBeehive.GetComponentInChildren<SkinnedMeshRenderer>().gameObject.layer = 12;
            permanentBeehive.GetComponentInChildren<ParticleSystem>().gameObject.layer = 12;
        }
        
        playerRenderer.material.color = new Color(1, 1, 1, 1);

        if (censorBar != null) {
            censorBar.ActivateBox();
        }
        
        shadowing = false;
        boosting = false;
        vacuuming = false;
        paintBucketing = false;
        tricycling = false;
        mowing = false;
        skateboarding = false;
        pogoing = false;
        anyPowerUpActive = false;

        buttFire.emit = false;
        buttSparks.emit = false;
        buttFireSmoke.emit = false;
        buttSmoke.emit = false;
        boostFlames.emit = false;
        
        KillPowerup(currMount);
        KillPowerup(currPowerup);
        
        isPlayingDeath = false;
        dead = true;
        pauseShift = false;
        jumping = false;
        
        originalChaser.dead = true;
        gameHud.inGameHud.pauseButton.gameObject.SetActive(false);
        
        // StopAllCoroutines also ends pending stumble, shift and death timers, so none of them can
        // call Running(true) after death.
        StopAllCoroutines();
        modelOffset.transform.position = Vector3.zero;
        myCam.StopShaking();

        StatsTracking.logEvent("Death", "Cause", currentDeathType.ToString());
        StatsTracking.CommitLogTransaction();
        
        // Only the difference since the last banking is added, and bucksRedeemed then catches up.
        // With 30 collected and 20 redeemed, 10 are added, and a later GameOver after resurrecting
        // adds only new bucks.
        if(bucksCollected - bucksRedeemed > 0)
        {
            InventoryManager.instance.AddItemCount(InventoryManager.ComsumableType.Bucks, bucksCollected - bucksRedeemed, InventoryManager.TransactionType.Earned);
            bucksRedeemed = bucksCollected;
        }
        // The resurrect prompt appears only when the run is longer than the fetched minimum
        // distance and the caller allows it. Otherwise the run ends for good.
        if (Distance > FetchPrices.GetInstance.resurrectInitDist && showRezPanel)
            gameHud.GameOverPromptResurrect();
        else
            GameOverForReals();
    }

    /// <summary>
    /// Logs a one-time analytics event for each gem bucket the stored lifetime total has reached. A
    /// saved HitGemBucket flag per bucket keeps repeat calls from logging the same bucket again.
    /// </summary>
    public void CheckForNewLevelEvent () {
        float totalGemsCollected = KeychainPrefs.GetFloat("totalCollected");
        int currentTotalInt = (int) totalGemsCollected;
        int currentTotalBucketNumber = StatsTracking.ToNumericRangeBottom(currentTotalInt, StatsTracking.rangesExponentialish);
        string totalTimeSession = StatsTracking.GetInstance.GetTotalSessionToDate();

        // The loop stops at the first range above the player's bucket, so it depends on the range
        // list being in ascending order. For example, with ranges 0, 10, 100 and a total of 57,
        // the bucket bottom is 10, and buckets 0 and 10 are logged if they were not logged before.
        foreach (int rangeTestInt in StatsTracking.rangesExponentialish) {
            if (rangeTestInt > currentTotalBucketNumber) {
                break;
            }
            if (KeychainPrefs.GetInt("HitGemBucket"+rangeTestInt.ToString()) != 1) {
                UtilScript.Log("Reached next gem range, report stat: "+rangeTestInt);
                KeychainPrefs.SetInt("HitGemBucket"+rangeTestInt.ToString(), 1);

                StatsTracking.logEvent("Gem Level: "+rangeTestInt, "Total Time", totalTimeSession);
                StatsTracking.CommitLogTransaction();
            }
        }
    }
}
