/*
 * Drives a pursuer that runs a set distance behind the player, copies the player's heading and
 * mirrors the player's jumps and slides. Its closeness is set by a step value, targetStep, which
 * rises over time and drops when the player trips. Awake makes the component a singleton and
 * starts SlowUpdate every 0.1 seconds; SlowUpdate reacts to new tiles and eases followDistance
 * toward targetFollow, and Update places the chaser from followDistance each frame. When
 * targetStep reaches zero or below and the gap closes to 0.5 units, a tackle ends the run or, in
 * the tutorial, resets it. ActivateRenderers chooses which model is shown and which Animation
 * later calls drive, from the funType chosen in Init.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Chaser : MonoBehaviour
{
    /// <summary>
    /// Singleton reference set in Awake; a second Chaser destroys itself so every caller shares
    /// this one.
    /// </summary>
    public static Chaser instance;

    [HideInInspector] public bool makeInvisible;
    /// <summary>
    /// Set in Init from the equipped Fun item and read by ActivateRenderers to pick the visible
    /// model: "gnomeHerd", "bullChaser" or "default".
    /// </summary>
    [HideInInspector] public string funType = "default";

    public GameObject faceGroupPrefab;
    public GameObject zombieFaceGroupPrefab;
    public GameObject faceGroupGnomePrefab;
    public GameHud gameHud;

    private ChaseMeterFaceGroup myFaceGroup;

    public ChaseMeterFaceGroup GetFaceGroup
    {
        get { return myFaceGroup; }
    }

    private PlayerController player;
    /// <summary>
    /// Distance behind the player used by updatePosition each frame. AdjustDistance moves it toward
    /// targetFollow, and tackle, death and resurrect code overwrite it directly.
    /// </summary>
    public float followDistance = 2f;
    /// <summary>
    /// Closeness step: higher means further back. AdjustDistance raises it by one every
    /// timeBetweenDecrease seconds up to 7, and Trip lowers it. At zero or below the chaser can
    /// tackle.
    /// </summary>
    public float targetStep;
    /// <summary>
    /// Distance followDistance is eased toward, always recomputed as targetStep * multiplier + 1.3;
    /// for example, step 7 at multiplier 0.55 gives 5.15.
    /// </summary>
    private float targetFollow;
    /// <summary>
    /// Spacing per step: 0.75 after Init, 0.55 while not boosting and 2 while boosting, as
    /// AdjustDistance sets it.
    /// </summary>
    private float multiplier;
    public GameOverScript gameoverScript;
    public Transform blobShadowProjector;
    private Transform myPlayerTransform;
    private PauseHandler pauseHandler;
    public float tiltRate = 2.5f;
    public ChaseMeter chaseMeter;
    public SkinnedMeshRenderer myRenderer;
    public MeshRenderer shadowRenderer;
    public Transform masterJoint;
    private SoundManager soundManager;
    private TileGenerator tileGenerator;
    private Tile currentTile;
    private Vector3 lastTile;
    public float runSpeed;
    public float gravity; //gravity is acceleration, and tells you by how much speed changes per second
    private float verticalSpeed = 0.0f;
    private Vector3 moveDirection;
    private Transform myTransform;

    public List<AudioClip> tauntSounds;
    private int lastTaunt;
    public AudioClip[] footstepSound;
    private AudioClip breathSound;
    public AudioClip gnomeChaseSound;
    public AudioClip gnomeGiggleSound;
    public AudioClip growlSound;
    private Animation _animation;

    private string currName;
    private float currSpeed;
    /// <summary>
    /// Time stamp of the last step change, not an elapsed time; AdjustDistance compares Time.time
    /// against it.
    /// </summary>
    private float sinceLastDecrease = -1f;

    /// <summary>
    /// Mirrors the last value passed to ActivateRenderers so AdjustDistance only toggles visibility
    /// when it changes.
    /// </summary>
    private bool renderersOn;
    [HideInInspector] public bool defaultChaser = true;
    public List<Renderer> gnomeRenderers;
    public List<Renderer> gnomeHerdRenderers;
    [HideInInspector] public bool gnomeHerd;
    public Transform gnomeHerdMaster;
    [HideInInspector] public bool bullChaser;
    public Animation bullAnimation;
    public Renderer bullRenderer;

    public bool dead;
    public bool speaking;
    /// <summary>
    /// Seconds between automatic step increases: 5 normally, 1 while the player is boosting.
    /// </summary>
    private float timeBetweenDecrease = 5f;

    public bool zombieChaser;

    [NonSerialized] public bool tackle;
    /// <summary>
    /// True during JumpRoutine; updatePosition then keeps the chaser's own height instead of
    /// snapping it to the player's floor.
    /// </summary>
    private bool jumping;

    [HideInInspector]
    public bool stumbleEnabled;

    /// <summary>
    /// Guards SetAnimationEvents so repeated Init calls don't add duplicate footstep events to the
    /// shared clips.
    /// </summary>
    private bool eventsAdded = false;

    // Use this for initialization
    private void Awake()
    {
        //if another instance exists, kill this one immediately
        if (instance != null)
        {
            // Destroying the whole GameObject removes the duplicate's models and renderers along
            // with the component.
            Destroy(gameObject);
            return;
        }

        instance = this;

        _animation = gameObject.animation;

        // The face group shown on the chase meter is created here but parented in Start, because
        // ChaseMeter is looked up only there.
        myFaceGroup =
            ((GameObject)
                Instantiate(faceGroupPrefab, Vector3.zero, Quaternion.identity)).GetComponent<ChaseMeterFaceGroup>();

        myFaceGroup.ActivateFace(ChaseMeterFaceGroup.Face.far);

        // SlowUpdate runs ten times a second, so the per-tick steps in AdjustDistance and the
        // waits in SayLine are measured against this rate.
        InvokeRepeating("SlowUpdate", 0.1f, 0.1f);
    }

    public void LoadSounds(string currStreaker)
    {
        // Taunts are loaded from the Male folder unless zombieChaser is set; every AudioClip found
        // under the Taunt folder is kept, in load order.
        string folder = "Male";

        if (zombieChaser)
            folder = "Zombie";

        tauntSounds = new List<AudioClip>();
        UnityEngine.Object[] taunts = Resources.LoadAll("Sounds/VO/Chaser/" + folder + "/" + "Taunt", typeof (AudioClip));
        for (int i = 0; i < taunts.Length; i++)
        {
            tauntSounds.Add((AudioClip) taunts[i]);
        }
    }

    private void Start()
    {
        player = PlayerController.GetInstance;
        tileGenerator = TileGenerator.GetInstance;
        myTransform = transform;

        if (chaseMeter == null)
        {
          chaseMeter = ChaseMeter.GetInstance;
        }

        pauseHandler = PauseHandler.GetInstance;
        soundManager = SoundManager.GetInstance;

        // GetChaseMeter is used so the parenting still works if the inspector left chaseMeter
        // empty.
        myFaceGroup.transform.parent = GetChaseMeter().transform;

        Init();
    }

    void SetAnimationEvents()
    {
        if(eventsAdded)
            return;

        eventsAdded = true;

        // Adds two Footstep events, at 25% and 75% of the run cycle. When a zombie run clip
        // exists, its length sets the times for both clips. A "run" state must exist or the
        // lookups throw.
        AnimationEvent tempEvent = new AnimationEvent();
        tempEvent.time = 0.25f * _animation["run"].length;

        if (_animation["chaserzombierun"] != null)
            tempEvent.time = 0.25f * _animation["chaserzombierun"].length;

        tempEvent.functionName = "Footstep";
        _animation["run"].clip.AddEvent(tempEvent);

        if (_animation["chaserzombierun"] != null)
            _animation["chaserzombierun"].clip.AddEvent(tempEvent);


        // A fresh AnimationEvent is made for the second step so the first event added keeps its
        // 25% time.
        tempEvent = new AnimationEvent();
        tempEvent.time = 0.75f * _animation["run"].length;

        if (_animation["chaserzombierun"] != null)
            tempEvent.time = 0.75f * _animation["chaserzombierun"].length;

        tempEvent.functionName = "Footstep";
        _animation["run"].clip.AddEvent(tempEvent);

        if (_animation["chaserzombierun"] != null)
            _animation["chaserzombierun"].clip.AddEvent(tempEvent);

    }

    private ChaseMeter GetChaseMeter()
    {
        if (this.chaseMeter == null)
        {
            chaseMeter = ChaseMeter.GetInstance;
        }
        
        return chaseMeter;
    }


    public void Init()
    {
        SetAnimationEvents();

        myTransform = transform;
        currSpeed = runSpeed;
        dead = false;
        tackle = false;
        stumbleEnabled = false;

        if (_animation)
            _animation.Stop();
        // Fixed start pose. The -1.5 height offset matches the one updatePosition applies below
        // the player's floor.
        myTransform.position = new Vector3(0, -1.5f, -7.667566f);
        myTransform.rotation = Quaternion.identity;
        moveDirection = new Vector3(0, 0, 1);
        // Start at step 1: with multiplier 0.75 this gives targetFollow = 1 * 0.75 + 1.3 = 2.05,
        // which followDistance starts at.
        targetStep = 1;
        sinceLastDecrease = Time.time;

        multiplier = 0.75f;
        targetFollow = (targetStep * multiplier) + 1.3f;
        followDistance = targetFollow;

        // The Fun item's product key picks the model: both gnome keys map to the herd, and any
        // other or missing item falls back to default.
        if (InventoryManager.instance.GetCurrentlyEquipped(StoreManager.EquipType.Fun) != null)
        {
            string currName = InventoryManager.instance.GetCurrentlyEquipped(StoreManager.EquipType.Fun).productKey;

            if (currName == "gnomeHerd" || currName == "gnomeChaser")
            {
                funType = "gnomeHerd";
            }
            else if (currName == "bullChaser")
            {
                funType = "bullChaser";
            }
            else
            {
                funType = "default";
            }
        }
        else
        {
            funType = "default";
        }
    }
    public void SetStartVars()
    {
        // Must be called before updatePosition runs with the game started, because
        // myPlayerTransform is only assigned here.
        myPlayerTransform = player.transform;
    }

    /// <summary>
    /// Returns how long the intro lasts in seconds, clip length divided by speed; for example, a
    /// 1.4 s clip at speed 0.7 lasts 2 s. Returns 1 when there is no intro clip.
    /// </summary>
    public float IntroAnimation()
    {
        if (zombieChaser)
        {
            _animation["chaserzombieintro"].speed = 0.7f;
            _animation.Play("chaserzombieintro");
            // The zombie path returns here, so its duration never falls through to the "intro"
            // check below.
            return _animation["chaserzombieintro"].length / _animation["chaserzombieintro"].speed;
        }
        else
        {
            if (_animation["intro"] != null)
            {
                _animation["intro"].speed = 0.7f;
                _animation.Play("intro");
            }
        }

        if (_animation["intro"] != null)
        {
            return (_animation["intro"].length / _animation["intro"].speed);
        }

        return 1f;
    }


    public void RunAfterIntro()
    {
        _animation["run"].speed = 1f;

        if (_animation["chaserzombierun"] != null)
            _animation["chaserzombierun"].speed = 1f;

        _animation.Stop();
        // Stopping first clears the intro so the run loop starts cleanly instead of blending from
        // it.
        _animation.Play(zombieChaser ? "chaserzombierun" : "run");

        StartCoroutine(DelaySayLine());
    }

	private IEnumerator DelaySayLine()
	{
		// The taunt waits 2 seconds after the run starts, and only fires in the tutorial with the
		// default model.
		yield return new WaitForSeconds(2);

		if (tileGenerator.tutorial && defaultChaser) 
			StartCoroutine (SayLine());
	}
	
    /// <summary>
    /// Called by the animation events added in SetAnimationEvents. Volume scales with (8 -
    /// targetStep) / 7: step 1 plays at full volume and step 7 at one seventh, so a closer chaser
    /// sounds louder.
    /// </summary>
    void Footstep()
    {
        if (!player.isPlayingDeath && !dead && !gnomeHerd)
            soundManager.PlaySoundNoSource(footstepSound[UnityEngine.Random.Range(0, footstepSound.Length)], soundManager.GetSoundVol() * ((8f - targetStep) / 7f), SoundManager.SoundType.GameSounds, 1f, 0f);
    }



    public void ResetLoopingSounds()
    {
}

    public void TackleAnimation()
    {
        // No tackle while one is already playing, or near a turn the player hasn't taken yet, so
        // the catch never starts mid-corner.
        if (tackle || tileGenerator.nextTile.turn || (tileGenerator.currentTile.turn && !tileGenerator.currentTile.playerAlreadyTurned)) return;
        tackle = true;
        // Only briefly effective: updatePosition forces followDistance to 2.5 every frame while
        // tackle is set.
        followDistance = 1.5f;
        player.TackleAnimation();
        _animation.Stop();
        _animation.Play("tackle");
        // The blob shadow is hidden during the tackle and turned back on by the tutorial reset or
        // Resurrect.
        shadowRenderer.enabled = false;
        StartCoroutine(LineUpTackle());
    }

    IEnumerator DeactivateBox()
    {
        yield return new WaitForSeconds(0.75f);

        player.censorBar.DeactivateBox();
    }

    IEnumerator LineUpTackle()
    {
        // Stopping by name works here because Jump and Slide start these coroutines with string
        // names; this ends any jump or slide so the tackle starts at floor height.
        StopCoroutine("JumpRoutine");
        jumping = false;
        StopCoroutine("SlideRoutine");
        myTransform.position = new Vector3(myTransform.position.x, player.lastFloorTouched - 1.5f, myTransform.position.z);
        
        // Waits until something else clears startGame, polling every 0.01 s, then adds half a
        // second before deciding the outcome.
        while (tileGenerator.startGame)
        {
            yield return new WaitForSeconds(0.01f);
        }

        yield return new WaitForSeconds(0.5f);

        if (tileGenerator.tutorial)
        {
            // The tutorial restarts the game with the chaser at step 2 instead of ending the run.
            tileGenerator.startGame = true;
            tackle = false;
            stumbleEnabled = false;
            shadowRenderer.enabled = true;
            followDistance = 2;
            targetStep = 2;
            _animation.CrossFade(zombieChaser ? "chaserzombierun" : "run");
            player.TutorialReset();
        }
        else
        {
            if (gnomeHerd)
            {
                // The gnome herd uses its own death type and message, and hands game over to the
                // player after a 1.5 s timeout.
                player.currentDeathType = GameOverScript.DeathType.GnomeInvasion;
                StartCoroutine(player.GameOverTimeOut(1.5f, false));
                StartCoroutine(gameHud.ShowMessage("GNOM GNOM GNOM GNOM...", GameHud.ChaseFaceType.gnome, 1.4f));
            }
            else
            {
                player.currentDeathType = GameOverScript.DeathType.Caught;
                player.GameOver(true);
            }
        }
    }

    void Update()
    {
        updatePosition();
    }

    void SlowUpdate()
    {
        // While the player is dying, followDistance is pushed to the step-7 distance, for example
        // 7 * 0.55 + 1.3 = 5.15, so the chaser falls back.
        if (player.dying || player.dead || player.isPlayingDeath)
            followDistance = (7f * multiplier) + 1.3f;
        
        // Also runs during the player's death even if the game has stopped, so the chaser keeps
        // adjusting; nothing runs while paused.
        if ((!tileGenerator.startGame && !player.dying && !player.dead && !player.isPlayingDeath) || pauseHandler.IsPaused) return;
        CheckBelow();
        AdjustDistance();
    }

    void updatePosition()
    {
        // Same gate as SlowUpdate, so the chaser stays in place before the start and while paused.
        if ((!tileGenerator.startGame && !player.dying && !player.dead && !player.isPlayingDeath) || pauseHandler.IsPaused) return;
        float currFloor = tileGenerator.currentTile.myTileSet == TileGenerator.TileSet.Roof ? GameValues.roofFloor : GameValues.roadYardFloor;

		// The shadow follows the root joint's horizontal position and sits just under the floor of
		// the current tile set.
		blobShadowProjector.position = new Vector3(masterJoint.position.x, currFloor - 1.49f, masterJoint.position.z);

        Vector3 targetPos;

        // Outside a jump, or when below -1.5, the chaser sits 1.5 below the player's floor; during
        // a jump it keeps the height JumpRoutine gives it.
        if ((myTransform.position.y < -1.5f) || !jumping)
        {
            targetPos = new Vector3(myPlayerTransform.position.x, -1.5f + player.GetCurrentFloor(),
                myPlayerTransform.position.z);
        }
        else
        {
            targetPos = new Vector3(myPlayerTransform.position.x,
                myTransform.position.y, myPlayerTransform.position.z);
        }

        if (tackle)
        {
            followDistance = 2.5f;
        }

        // Places the chaser followDistance plus one unit behind the player along the player's
        // facing. For example, a player at z = 10 facing +z with followDistance 2 puts the chaser
        // at z = 7.
        myTransform.position = targetPos + (myPlayerTransform.forward*-followDistance) - myPlayerTransform.forward;
        myTransform.rotation = myPlayerTransform.rotation;
    }


    void Jump()
    {
        // Only jumps when close enough to matter (step under 5); further back, the chaser is
        // hidden by AdjustDistance at step 6.
        if (targetStep < 5f)
        {
            StartCoroutine("JumpRoutine");
        }
    }

    void Slide()
    {
        StartCoroutine("SlideRoutine");
    }

    IEnumerator JumpRoutine()
    {
        jumping = true;
        _animation.Stop();
        _animation.Play("jump");
        verticalSpeed = 0.25f;
        float startTime = Time.time;
        Vector3 targetPos = myTransform.position + new Vector3(0, 3, 0);
        Vector3 temp = Vector3.zero;

        // Rises toward 3 units above its start, moving up to 0.25 per 0.01 s tick, until half the
        // jump clip (times timeScale) has passed. It then drops toward 3 below until 80% has
        // passed.
        while (Time.time - startTime < (_animation["jump"].length*0.5f * Time.timeScale))
        {
            yield return new WaitForSeconds(0.01f);
            temp = Vector3.MoveTowards(transform.position, targetPos, verticalSpeed);
            myTransform.position = new Vector3(transform.position.x, temp.y, transform.position.z);
        }

        targetPos = myTransform.position - new Vector3(0, 3, 0);

        while (Time.time - startTime < (_animation["jump"].length*0.8f * Time.timeScale))
        {
            yield return new WaitForSeconds(0.01f);
            temp = Vector3.MoveTowards(transform.position, targetPos, verticalSpeed);
            myTransform.position = new Vector3(transform.position.x, temp.y, transform.position.z);
        }
        _animation.Play(zombieChaser ? "chaserzombierun" : "run");
        jumping = false;
    }

    IEnumerator SlideRoutine()
    {
        _animation.Stop();
        _animation.Play("slide");
        yield return new WaitForSeconds(_animation["slide"].length);
        _animation.Play(zombieChaser ? "chaserzombierun" : "run");
    }

    void Turn(Tile currentTile)
    {
        StartCoroutine(TurnRoutine());
    }

    /// <summary>
    /// Waits until the chaser is within 1.5 units of the tile's centre along its current direction,
    /// then rotates moveDirection by the player's last turn.
    /// </summary>
    IEnumerator TurnRoutine()
    {
        float distance = 5; //very large to start off
        int turn = 0;

        while (distance > 1.5f)
        {
            if (currentTile == null)
                yield break;

            // The distance only updates on a unit-length axis; otherwise it keeps its previous
            // value and the loop keeps waiting.
            if (Mathf.Abs(moveDirection.x) == 1f) distance = (currentTile.transform.position.x - myTransform.position.x) * moveDirection.x;
            if (Mathf.Abs(moveDirection.z) == 1f) distance = (currentTile.transform.position.z - myTransform.position.z) * moveDirection.z;
            yield return new WaitForSeconds(0.01f);
        }
        if (player.lastTurn == PlayerController.Action.TurnLeft)
        {
            turn = -1;
        }
        if (player.lastTurn == PlayerController.Action.TurnRight) turn = 1;
        // A turn of 1 maps (0,0,1) to (1,0,0) and a turn of -1 maps it to (-1,0,0), a quarter turn
        // each way.
        if (turn != 0) moveDirection = new Vector3(turn * moveDirection.z, 0, -turn * moveDirection.x);
    }
    void CheckBelow()
    {
        if (tackle) return;
        if (currentTile == null) currentTile = tileGenerator.currentTile;
        // Tiles are compared by position, so only a newly reached tile triggers a reaction, once
        // per tile.
        if (tileGenerator.currentTile.transform.position != currentTile.transform.position)
        {
            currentTile = tileGenerator.currentTile;
        }
        else
        {
            return;
        }
        // Slide and jump hazard tiles make the chaser copy the dodge; other tile types are
        // ignored.
        if(currentTile.currentType == Tile.TileType.SlideAvoidDeath)
        {
            Slide();
        }
        else if (currentTile.currentType == Tile.TileType.JumpAvoidDeath || currentTile.currentType == Tile.TileType.JumpLeanAvoidDeath || currentTile.currentType == Tile.TileType.JumpSlideAvoidDeath)
        {
            Jump();
        }
        
    }
    public bool IsMoving()
    {
        if (currSpeed > 0f) return true;
        return false;
    }
    void ApplyGravity()
    {
        verticalSpeed -= gravity * Time.deltaTime;
    }

    public IEnumerator SayLine()
    {
        // The step is captured as an int before the wait, so the lookBackTimer choice after the
        // clip uses the closeness at the time the line started.
        int myTargetStep = (int)targetStep;

		// The speaking flag stops lines from overlapping; it stays set until the clip ends plus
		// 0.5 s.
		if (speaking || player.dead) yield break;
        AudioClip clip;
        if (zombieChaser)
        {
            lastTaunt = player.GetRandomVO(tauntSounds.Count, lastTaunt);
            clip = tauntSounds[lastTaunt];
        }
        else
        {
            if (defaultChaser)
            {
                // Default chaser: at step 1 or above it growls, at steps 0 and -1 it taunts, and
                // at -2 or below it growls again. The tutorial always taunts.
                if (myTargetStep > 0)
                {
                    clip = growlSound;
                }
                else if (myTargetStep > -2)
                {
                    // The taunt index is drawn from the count minus 5, so the last five loaded
                    // clips are left out here.
                    lastTaunt = player.GetRandomVO(tauntSounds.Count - 5, lastTaunt);
                    clip = tauntSounds[lastTaunt];
                }
                else
                {
                    clip = growlSound;
                }

                if (tileGenerator.tutorial && defaultChaser)
                {
                    lastTaunt = player.GetRandomVO(tauntSounds.Count - 5, lastTaunt);
                    clip = tauntSounds[lastTaunt];
                }
            }
            else
            {
                clip = gnomeGiggleSound;
            }
        }

        float pitch = 1;

        // A chaser that is neither the default nor the gnome herd, such as the bull, plays its
        // line at pitch 0.3.
        if (!defaultChaser && !gnomeHerd)
        {
            pitch = 0.3f;
        }

        float soundMultiplier = 1f;

        // Lines are quieter (75%) when the chaser is further back than step 2.
        if (targetStep > 2f)
        {
            soundMultiplier = 0.75f;
        }

        SoundManager.GetInstance.PlaySoundNoSource(clip, soundManager.GetSoundVol() * soundMultiplier, SoundManager.SoundType.VO, pitch, 0f);
        speaking = true;
		yield return new WaitForSeconds(clip.length*Time.timeScale + 0.5f);
        speaking = false;

        if (myTargetStep > 2)
        {
            // Sets player.lookBackTimer from the captured step: -100 above step 2, -200 at steps 1
            // to 2, -1000 at zero or below; the tutorial always gets -1000.
            player.lookBackTimer = -100f;
        }
        else if (myTargetStep > 0)
        {
            player.lookBackTimer = -200f;
        }
        else
        {
            player.lookBackTimer = -1000f;
        }

        if (tileGenerator.tutorial && defaultChaser)
        {
            player.lookBackTimer = -1000f;
        }
    }

    public void Resurrect()
    {
        dead = false;
        stumbleEnabled = false;
        tackle = false;
        // Restarts far back at step 6. followDistance starts at 4 and eases toward targetFollow,
        // for example 6 * 0.55 + 1.3 = 4.6. Step 6 also hides the renderers on the next tick.
        followDistance = 4;
        targetStep = 6;
        targetFollow = (targetStep * multiplier) + 1.3f;
        _animation.CrossFade(zombieChaser ? "chaserzombierun" : "run");
        shadowRenderer.enabled = true;
    }

    public void GameOver()
    {
        // A chaser in the middle of a tackle stays visible; otherwise it is hidden.
        if (!tackle) ActivateRenderers(false);
    }

    void AdjustDistance()
    {
        // Every timeBetweenDecrease seconds the step rises by one, up to 7, so the chaser slowly
        // falls back unless the player trips.
        if ((Time.time - sinceLastDecrease) > timeBetweenDecrease && targetStep < 7f)
        {
            sinceLastDecrease = Time.time;
            targetStep ++;
            targetFollow = (targetStep * multiplier) + 1.3f;
        }



        // Tackles only when both the step and the actual gap are small. At multiplier 0.55, step
        // -1 eases to 0.75 and doesn't tackle, while step -2 targets 0.2 and does.
        if (targetStep <= 0f && followDistance <= 0.5f)
        {
            TackleAnimation();
        }
        else if (targetStep <= 5f)
        {
            // Visible at step 5 or below unless the camera is dropping. Step 6 hides the model,
            // and step 7 keeps whatever state step 6 left.
            if (!renderersOn && !CameraArm.instance.dropCamera)
            {
                ActivateRenderers(true);
            }
            else if (CameraArm.instance.dropCamera && renderersOn)
            {
                ActivateRenderers(false);
            }
        }
        else if (targetStep == 6f)
        {
            if (renderersOn)
            {
                ActivateRenderers(false);
            }

            speaking = false;

        }
        else if (targetStep > 7f)
        {
            targetStep = 7f;
            targetFollow = targetStep * multiplier + 1.3f;
        }

        // Once the chaser is beyond step 4, Trip starts working; only Init, Resurrect and the
        // tutorial reset turn it off.
        if (targetStep > 4f)
        {
            stumbleEnabled = true;
        }


        if (!player.boosting)
        {
            timeBetweenDecrease = 5f;
            multiplier = 0.55f;

            // Easing per tick, for a timeStepMultiplier of 1: it closes in by 0.4 when more than
            // 0.4 too far and backs off by 0.05 when over 0.05 too close. Within that band it
            // snaps to targetFollow. During death it backs off faster, by 0.8.
            float temp = followDistance - targetFollow;

            if ((player.dying || player.dead || player.isPlayingDeath) && followDistance < targetFollow)
            {
                followDistance += 0.8f * GameValues.timeStepMultiplier;
            }
            else
            {
                if (temp < -0.05f)
                {
                    followDistance += 0.05f * GameValues.timeStepMultiplier;
                }
                else if (temp > 0.4f)
                {
                    followDistance -= 0.4f * GameValues.timeStepMultiplier;
                }
                else
                {
                    followDistance = targetFollow;
                }
            }
        }
        else //boosting
        {
            timeBetweenDecrease = 1f;
            multiplier = 2f;

            // While boosting, it moves 0.0386 per tick either way, with a dead band of ±0.0386 and
            // no snapping.
            float increment = 0.0386f;
            float buffer = 0.0386f;
            float temp = followDistance - targetFollow;

            if (temp < -buffer)
            {
                followDistance +=  increment * GameValues.timeStepMultiplier;
            }
            else if (temp > buffer)
            {
                followDistance -= increment * GameValues.timeStepMultiplier;
            }
        }

        // Rounds to three decimals, for example 2.04567 becomes 2.046.
        followDistance = Mathf.Round(followDistance * 1000f) / 1000f;

    }

    public void Trip(bool bigTrip)
    {
        // Only one trip counts per tile, and none before stumbleEnabled is set.
        if (!stumbleEnabled || tileGenerator.currentTile == player.lastTripTile)
        {
            return;
        }

        player.lastTripTile = tileGenerator.currentTile;

        // Resets the drift timer so the chaser doesn't fall back right after the trip.
        sinceLastDecrease = Time.time;

        if (bigTrip)
        {
            StartCoroutine(gameHud.EmptyMeter(true));
            // A big trip subtracts 3 and caps the result at 2, for example 7 goes to 4 then 2, and
            // 2 goes to -1. It always empties the meter and plays a line.
            targetStep = targetStep - 3f;
			if (targetStep > 2f) targetStep = 2f;
            targetFollow = (targetStep * multiplier) + 1.3f;
            StartCoroutine(SayLine());
        }
        else
        {
            // A small trip subtracts 1. If the result is still above 2 it is clamped to 2 and a
            // line plays; for example, 7 goes to 2 with a line and 3 goes to 2 silently.
            targetStep--;

            if (targetStep > 2f)
            {
                targetStep = 2f;
                StartCoroutine(SayLine());
            }

            targetFollow = (targetStep * multiplier) + 1.3f;
        }

    }

    /// <summary>
    /// Returns followDistance divided by a per-mode scale, rounded to three decimals. Outside boost
    /// at 0.55 the scale is 4.5 * 0.55 = 2.475, so 2.95 becomes 1.192. While boosting the scale is
    /// 1.7 * 2 = 3.4.
    /// </summary>
    public float CalculateOffset()
    {
        if (multiplier != 2f)
        {
            return Mathf.Round(1000f*followDistance/((2.5f + 2f)*multiplier))/1000f;
        }
        return Mathf.Round(1000f * followDistance / (1.7f * multiplier)) / 1000f;
    }

    public void UpdateChaserFaces()
    {
        // The old face group is destroyed before a new one is made, so only one stays under the
        // chase meter.
        Destroy(myFaceGroup.gameObject);

        if (zombieChaser)
        {
            MeshFilter dudeMesh = (MeshFilter)Resources.Load("Chasers/Zombie/chaserMesh", typeof (MeshFilter));

            myRenderer.sharedMesh = dudeMesh.sharedMesh;
            myRenderer.material = Resources.Load("Chasers/Zombie/chaserMaterial") as Material;
            myFaceGroup =
            ((GameObject)
                Instantiate(zombieFaceGroupPrefab, Vector3.zero, Quaternion.identity)).GetComponent<ChaseMeterFaceGroup>();
        }
        else if (defaultChaser)
        {
            MeshFilter dudeMesh = (MeshFilter)Resources.Load("Chasers/Male/chaserMesh", typeof(MeshFilter));


            myRenderer.sharedMesh = dudeMesh.sharedMesh;
            myRenderer.material = Resources.Load("Chasers/Male/chaserMaterial") as Material;
            myFaceGroup =
            ((GameObject)
                Instantiate(faceGroupPrefab, Vector3.zero, Quaternion.identity)).GetComponent<ChaseMeterFaceGroup>();
        }
        else
        {
            // Gnome models reuse the male mesh and keep the current material; only the face prefab
            // differs.
            MeshFilter dudeMesh = (MeshFilter)Resources.Load("Chasers/Male/chaserMesh", typeof(MeshFilter));

            myRenderer.sharedMesh = dudeMesh.sharedMesh;

            myFaceGroup =
                ((GameObject)
                    Instantiate(faceGroupGnomePrefab, Vector3.zero, Quaternion.identity)).GetComponent<ChaseMeterFaceGroup>(
                        );
        }

        // The new group starts on the far face, just as in Awake.
        myFaceGroup.ActivateFace(ChaseMeterFaceGroup.Face.far);
        myFaceGroup.transform.parent = GetChaseMeter().transform;
    }

    public void ActivateRenderers(bool enable)
    {
        if (enable)
        {
            renderersOn = true;
        }
        else
        {
            renderersOn = false;
        }

        // Everything is hidden and the model flags cleared first; then only the set chosen by
        // funType is turned on or off.
        defaultChaser = false;
        gnomeHerd = false;
        shadowRenderer.enabled = enable;

        foreach (Renderer rend in gnomeRenderers)
        {
            if (rend != null)
            {
                rend.enabled = false;
            }
        }
        foreach (Renderer rend in gnomeHerdRenderers)
        {
            if (rend != null)
            {
                rend.enabled = false;
            }
        }
        bullRenderer.enabled = false;
        myRenderer.enabled = false;

        if (funType == "gnomeHerd")
        {
            gnomeHerd = true;
            foreach (Renderer rend in gnomeHerdRenderers)
            {
                rend.enabled = enable;
            }
            // The active Animation changes with the model, so later Play and CrossFade calls drive
            // the visible model.
            _animation = gnomeHerdMaster.animation;
        }
        else if (funType == "bullChaser")
        {
            bullChaser = true;
            bullRenderer.enabled = enable;
            _animation = bullAnimation;
        }
        else
        {
            defaultChaser = true;
            myRenderer.enabled = enable;
            _animation = gameObject.animation;
        }
    }

    public void MakeShittyShader()
    {
        // Replaces the shader on the renderer's material with Unity's built-in mobile unlit
        // shader.
        myRenderer.material.shader = Shader.Find("Mobile/Unlit (Supports Lightmap)");
    }
}
