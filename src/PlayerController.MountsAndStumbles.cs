/*
 * Handles mounting rides, stumbling, tripping and choosing animation clips for the runner. Each
 * Ride coroutine sets its ride flag, parks the pickup at the tile generator's pool position,
 * speeds up the accessory's jump clips and then returns to running through Running.
 * StumbleAnimation is the stumble entry point: it may start Trip, which lowers runSpeed and ramps
 * it back, and then either starts StumbleAndLoseMount or plays a plain stumble clip. The helpers
 * choose clip names from the shared flags (mowing, pogoing, sliding, currMount and others), so the
 * flags must be set before Running or GetCurrentJumpAnim is called.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public partial class PlayerController : MonoBehaviour
{	
	#region Mountable Animation Coroutines
	/// <summary>
	/// Parking the pickup at the pool position takes it off the track. The mower loop sound starts
	/// only after the full mount clip, and Running(true) then resolves to "mowerRun" because mowing
	/// was set first.
	/// </summary>
	IEnumerator RideMower(PowerupControl pwrUp)
	{
		soundManager.PlaySoundNoSource(mowerMountSound, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds);
		
		mowing = true;
		pwrUp.transform.position = tileGenerator.poolPosition;
		pwrUp.powerUpAccessory1Instance.animatableObj.animation["mowerJump"].speed = 1.25f;
		pwrUp.powerUpAccessory1Instance.animatableObj.animation["mowerJump2"].speed = 1.25f;
		pwrUp.powerUpAccessory1Instance.animatableObj.animation["mowerJump3"].speed = 1.25f;
		pwrUp.powerUpAccessory1Instance.animatableObj.animation["mowerJump4"].speed = 1.25f;
		// Loop wrap keeps the mower's run clip cycling on the accessory for as long as the ride
		// lasts.
		pwrUp.powerUpAccessory1Instance.animatableObj.animation["mowerRun"].wrapMode = WrapMode.Loop;
		
		_animation.CrossFade("mowerMount");
        currMount.PlayAnimation("mowerMount");
		
		yield return new WaitForSeconds(_animation["mowerMount"].length);
		
		mowerLoop = soundManager.PlaySoundLoopingNoSource(mowerLoopSound, SoundManager.SoundType.GameSounds);
		
		Running(true);
	}
	
	IEnumerator RideSkateboard(PowerupControl pwrUp)
	{
		// Random.Range with float bounds returns a value from 5 to 10 inclusive.
		skateboardStepTimer = UnityEngine.Random.Range(5f,10f);
		
		skateboarding = true;
		usedSkateboard = true;
		pwrUp.transform.position = tileGenerator.poolPosition;
		
		pwrUp.powerUpAccessory1Instance.animatableObj.animation["skateboardJumpOllie"].speed = 1.25f;
		pwrUp.powerUpAccessory1Instance.animatableObj.animation["skateboardJumpTrick"].speed = 1.25f;
		pwrUp.powerUpAccessory1Instance.animatableObj.animation["skateboardJumpGrab"].speed = 1.25f;
		
		// The coroutine is started by its string name.
		StartCoroutine("SkateboardStepAnimation");
		
		soundManager.PlaySoundNoSource(skateboardPickupSound, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds);
		
		skateboardLoop = soundManager.PlaySoundLoopingNoSource(skateboardLoopSound, SoundManager.SoundType.GameSounds);
        yield break;
    }

	/// <summary>
	/// After one step clip it returns to running, but only if no jump, slide, trip or death started
	/// while it waited, so those clips are not overridden.
	/// </summary>
	IEnumerator SkateboardStepAnimation()
	{
		_animation.CrossFade("skateboardStep");
        currMount.PlayAnimation("skateboardStep");
		
		yield return new WaitForSeconds(_animation["skateboardStep"].length);
		
		if(!jumping && sliding == 0 && !tripping && !isPlayingDeath)
		{
			Running(true);
		}
	}
	
	/// <summary>
	/// Unlike the mower, the clips here play on the pickup itself (pwrUp) rather than on currMount.
	/// </summary>
	IEnumerator RidePogo(PowerupControl pwrUp)
	{
		pogoing = true;
		usedPogo = true;
		pwrUp.transform.position = tileGenerator.poolPosition;
		
		pwrUp.powerUpAccessory1Instance.animatableObj.animation["pogoJump01"].speed = 1.25f;
		pwrUp.powerUpAccessory1Instance.animatableObj.animation["pogoJump02"].speed = 1.25f;
		pwrUp.powerUpAccessory1Instance.animatableObj.animation["pogoJump03"].speed = 1.25f;
		
		// With no slide under way, it plays the mount clip, waits its full length and then runs
		// "pogoRun".
		if(sliding <= 0)
		{
			_animation.CrossFade("pogoMount");
			pwrUp.PlayAnimation("pogoMount");
			yield return new WaitForSeconds(_animation["pogoMount"].length);
			Running(true);
		}
		
		else if(sliding == 0)
		{
			_animation.CrossFade("pogoSlideExit");
			pwrUp.PlayAnimation("pogoSlideExit");
		}
		
		else if ((sliding > 0) && (slideTimer > 0))
		{
			_animation.CrossFade("pogoSlideStay");
			pwrUp.PlayAnimation("pogoSlideStay");
		}
		
		else
		{
			_animation.CrossFade("pogoslideEnter");
			pwrUp.PlayAnimation("pogoslideEnter");
		}
	}

	/// <summary>
	/// Stops every ride loop, plays the dismount, and only then clears the mount via LoseMount.
	/// Unparenting the accessory 0.3 s before the end keeps it from following the runner through
	/// the last frames.
	/// </summary>
	IEnumerator StumbleAndLoseMount()
	{
		// Stop the looping sound if there is one
		if (tricycleLoop)
		{
			tricycleLoop.Stop();
			// The loop is stopped first and then handed back to the sound manager to be removed
			// and destroyed.
			soundManager.RemoveAndDestroyLoopingSound(tricycleLoop);
		}
		if (mowerLoop)
		{
			mowerLoop.Stop();
			soundManager.RemoveAndDestroyLoopingSound(mowerLoop);
		}
		if (skateboardLoop)
		{
			skateboardLoop.Stop();
			soundManager.RemoveAndDestroyLoopingSound(skateboardLoop);
		}
		
		// Play rather than CrossFade, so the dismount starts at once without blending from the
		// ride pose.
		_animation.Play("stumbleDismount");

        // Tricycle joint is attached to tricycle, not player, so force it here.
        if (tricycling)
        {
            currMount.powerUpAccessory1Instance.animatableObj.animation.Play("stumbleDismount");
        }
        // Non-tricycle mounts are deactivated right away; the tricycle stays active so its forced
        // dismount clip can play, and LoseMount deactivates it at the end.
        if (!tricycling && currMount != null)
        {
            currMount.DeActivate();
        }
		
		// Flags are cleared before the wait, so any run or jump clip chosen during the dismount
		// falls back to the unmounted versions.
		tricycling = false;
		mowing = false;
		pogoing = false;
		skateboarding = false;
		
		// Ends 0.3 s before the clip does. The 0.3 s wait below makes up the rest.
		yield return new WaitForSeconds(_animation["stumbleDismount"].length- 0.3f); 
		// The checks run again after the wait because currMount may have been cleared during it,
		// for example by LoseMount.
		if (currMount != null && currMount.powerUpAccessory1Instance != null && currMount.powerUpAccessory1Instance.transform != null)
		{
			currMount.powerUpAccessory1Instance.transform.parent = null;
		}
        yield return new WaitForSeconds(0.3f);

		LoseMount("run");
		
	}
    /// <summary>
    /// Clears all four ride flags and every looping sound, then deactivates and drops currMount. A
    /// null animation name, or a death in progress, skips the crossfade.
    /// </summary>
    private void LoseMount(string crossFadeToAnimation)
    {
        tricycling = false;
        mowing = false;
        pogoing = false;
        skateboarding = false;
        ResetLoopingSounds();
        if (currMount)
        {
            currMount.DeActivate();
            currMount = null;
        }

        if (!isPlayingDeath && crossFadeToAnimation!= null)
        {
            _animation.CrossFade(crossFadeToAnimation);
        }
    }

	/// <summary>
	/// Example: startingSpeed 20, stumble reduction 10, recovery 2 gives timeStep 0.02 s and steps
	/// of (20-10)*0.01 = 0.1, so about 100 steps (about 2 s) bring the speed back. The reduction is
	/// used as the new speed, not subtracted from it.
	/// </summary>
	IEnumerator Trip(bool leftTrip, bool ignoreTripCoroutine = false)
	{
		// Guards against overlapping trips, which would record an already lowered speed as
		// startingSpeed.
		if(alreadySlowed)
		{
			yield break;
		}
		
		// A mower upgraded to level 2 or higher makes the runner immune to tripping.
		if(mowing && InventoryManager.instance.GetUpgradeValue(InventoryManager.UpgradeableType.MowerUpgrade) >= 2)
		{
			yield break;
		}
		
		tripped = true;
		tripping = true;
		alreadySlowed = true;
		
		float startingSpeed = runSpeed;
		runSpeed = (gameMode.GetStumbleReduction());
		
		// When true, this coroutine never clears tripping.
		if(!ignoreTripCoroutine)
		{
			StartCoroutine(WaitForTripping());
		}
		
		float timeStep = (gameMode.GetStumbleRecovery() / 100);
		
		while(runSpeed <= startingSpeed)
		{
			// Resurrection puts the full speed back at once and ends the ramp.
			if(resurrecting)
			{
				runSpeed = startingSpeed;
				yield break;
				
			}
			
			yield return new WaitForSeconds(timeStep);
			runSpeed += ((startingSpeed - gameMode.GetStumbleReduction()) * 0.01f);
		}
		
		// Ends 1% above the starting speed, so each completed trip leaves runSpeed slightly higher
		// than before.
		runSpeed = startingSpeed * 1.01f;
		alreadySlowed = false;
	}
	
	IEnumerator WaitForTripping()
	{
		// Tripping lasts 0.4 s no matter how long the speed takes to recover.
		yield return new WaitForSeconds(0.4f);
		tripping = false;
	}
	
	IEnumerator StumbleAnimation(bool largeStumble)
	{
		// Mower upgrade level 1 ignores small stumbles; level 2 and above ignores large ones too.
		if(mowing && !largeStumble && InventoryManager.instance.GetUpgradeValue(InventoryManager.UpgradeableType.MowerUpgrade) >= 1)
		{
			yield break;
		}
		if(mowing && largeStumble && InventoryManager.instance.GetUpgradeValue(InventoryManager.UpgradeableType.MowerUpgrade) >= 2)
		{
			yield break;
		}
		
		// The slide is stopped before its effects and the sliding counter are cleared, so it
		// cannot set them again.
		StopCoroutine("Slide");
		
		buttSparks.emit = false;
		buttSmoke.emit = false;
		FlameButtOff();
		
		sliding = 0;
		
		// The integer Random.Range excludes its maximum, so any index from 0 to Count-1 can be
		// chosen; pitch varies from 0.9 to 1.1.
		soundManager.PlaySoundNoSource(damageVO[UnityEngine.Random.Range(0, damageVO.Count)], soundManager.GetSoundVol(), SoundManager.SoundType.VO, UnityEngine.Random.Range(0.9f, 1.1f));
		
		// When the runner is already slowed or the chaser is tackling, only the sound and the
		// slide cleanup happen.
		if(alreadySlowed || originalChaser.tackle)
		{
			yield break;
		}
		
		originalChaser.Trip(largeStumble);
		
		if(largeStumble)
		{
			// A large stumble also runs Trip, which sets alreadySlowed first. Because coroutines
			// run synchronously until their first yield, the flag is already true when the
			// assignment below sets it again.
			StartCoroutine(Trip(false, false));
		}
		
		alreadySlowed = true;
		tripped = true;
		
		// A mounted runner gets the dismount sequence, which ends with LoseMount("run"); an
		// unmounted runner gets the stumble clip.
		if(currMount)
		{
			StartCoroutine(StumbleAndLoseMount());
		}
		else
		{
			_animation.CrossFade(GetCurrentStumbleAnim(largeStumble));
		}
		
		buttSparks.emit = false;
		buttSmoke.emit = false;
		 
		if(sliding > 0)
		{
			if(buttFire.emit)
			{
				StartCoroutine("FlameButtAnimation");
			}
			StopCoroutine("Slide");
			sliding = 0;
		}
		
		// Waits for the stumble clip's length even when the dismount clip is what is playing.
		yield return new WaitForSeconds(_animation[GetCurrentStumbleAnim(largeStumble)].length);
		
		// The !currMount check leaves the return to running to StumbleAndLoseMount while a mount
		// is still held.
		if(!buttFire.emit && !isPlayingDeath && sliding == 0 && !jumping && !currMount)
		{
			Running(true);
		}
		
		alreadySlowed = false;
	}
	
	#endregion
	
	#region Animation Helpers
	/// <summary>
	/// Flags are checked in priority order, so boosting wins over any mount. The chosen name is
	/// also played on currMount, which means calling this has side effects beyond returning a name.
	/// </summary>
	private string GetCurrentRunAnim()
	{
		string animName = "run";
		
		if(boosting)
		{
			animName = "pelicanFlight";
		}
		else if(tricycling)
		{
			animName = "tricycleRun";
		}
		else if(mowing)
		{
			animName = "mowerRun";
		}
		else if(skateboarding)
		{
			animName = "skateboardIdle";
		}
		else if(paintBucketing)
		{
			// Starts the paint can sound only if it is not already playing, because this is called
			// every time the run clip is chosen.
			if (!soundManager.IsPlaying(paintCanInitial))
			{
				soundManager.PlaySoundNoSource(paintCanInitial, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds);
			}
			animName = "paintBucketRun";
		}
		else if(pogoing)
		{
			animName = "pogoRun";
		}
		else if(braInstantiated || beehiveInstantiated)
		{
			animName = "beehiveStumble";
		}
		else if(paintBucket)
		{
			if (!soundManager.IsPlaying(paintCanInitial))
			{
				soundManager.PlaySoundNoSource(paintCanInitial, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds);
			}
			animName = "paintBucketRun";
		}
		else if(bananaPeel)
		{
			animName = "bananaPeelStay";
		}
		
		if(currMount)
		{
			currMount.PlayAnimation(animName);
		}
		
		
		return animName;
	}
	
	private void Running(bool start)
	{
		if(start && !isPlayingDeath)
		{
			_animation.CrossFade(GetCurrentRunAnim());
		}
		else
		{
			// Stopping also goes through GetCurrentRunAnim, so it stops the clip that matches the
			// current flags and triggers that method's mount and sound side effects.
			_animation.Stop(GetCurrentRunAnim());
		}
	}
	
	private string GetCurrentStumbleAnim(bool large)
	{
		if(large)
		{
			return "largeStumble";
		}
		else 
		{
			return "smallStumble";
		}
	}
	
	/// <summary>
	/// The integer Random.Range(0, 5) yields 0 to 4. For tricycle, skateboard and pogo, values 0
	/// and 1 each pick a named trick and 2 to 4 pick the default (a 3/5 chance). For the mower, 0
	/// to 2 pick one clip each and 3 or 4 pick "mowerJump4".
	/// </summary>
	private string GetCurrentJumpAnim(bool playAnimation)
	{
		string animName = "jump";
		string mountAnimName = null;
		
		if(tricycling)
		{
			if (tricycleLoop)
			{
				tricycleLoop.Pause();
			}
			int animState = UnityEngine.Random.Range(0, 5);
			
			if(animState == 0)
			{
				mountAnimName = "tricycleJumpBackFlip";
				animName = "tricycleJumpBackFlip";
			}
			else if(animState == 1)
			{
				mountAnimName = "tricycleJumpRockOn";
				animName = "tricycleJumpRockOn";
			}
			else
			{
				mountAnimName = "tricycleJumpGeneric";
				animName = "tricycleJumpGeneric";
			}
		}
		else if(mowing)
		{
			int animState = UnityEngine.Random.Range(0, 5);
			
			if(animState == 0)
			{
				mountAnimName = "mowerJump";
				animName = "mowerJump";
			}
			else if(animState == 1)
			{
				mountAnimName = "mowerJump2";
				animName = "mowerJump2";
			}
			else if(animState == 2)
			{
				mountAnimName = "mowerJump3";
				animName = "mowerJump3";
			}
			else
			{
				mountAnimName = "mowerJump4";
				animName = "mowerJump4";
			}
		}
		else if(skateboarding)
		{
			if (skateboardLoop)
			{
				skateboardLoop.Pause();
			}
			
			int animState = UnityEngine.Random.Range(0, 5);
			
			if(animState == 0)
			{
				mountAnimName = "skateboardJumpGrab";
				animName = "skateboardJumpGrab";
			}
			else if(animState == 1)
			{
				mountAnimName = "skateboardJumpTrick";
				animName = "skateboardJumpTrick";
			}
			else
			{
				mountAnimName = "skateboardJumpOllie";
				animName = "skateboardJumpOllie";
			}
		}
		else if(pogoing)
		{
			int anim = UnityEngine.Random.Range(0, 5);
			
			if(anim == 0)
			{
				mountAnimName = "pogoJump03";
				animName = "pogoJump03";
			}
			else if(anim == 1)
			{
				mountAnimName = "pogoJump02";
				animName = "pogoJump02";
			}
			else
			{
				mountAnimName = "pogoJump01";
				animName = "pogoJump01";
			}
		}
		
		// The name is returned even when nothing is played, and boosting suppresses playback.
		if(playAnimation && !boosting)
		{
			_animation.Play(animName);
			
			if(mountAnimName != null && currMount != null)
			{
				currMount.PlayAnimation(mountAnimName);
			}
		}
		
		return animName;
	}

	#endregion
	
	#region Collisions
	private void OnCollisionExit(Collision hit)
	{
		// Leaving a ramp realigns the model offset with the runner's transform and clears the ramp
		// flag.
		if(hit.collider && hit.collider.CompareTag("Ramp"))
		{
			modelOffset.rotation = myTransform.rotation;
			ramp = false;
		}
	}
	#endregion
}
