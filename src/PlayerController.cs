/*
 * Sets up the runner character as a single MonoBehaviour instance that holds its movement tuning,
 * power-up and death flags, particle and sound references, distance counters and subchallenge
 * state. Awake keeps only the first instance and adds the extra death clips. Start then caches the
 * manager singletons, calls LoadStreaker and Init, and attaches the footstep and pelican animation
 * events. LoadStreaker reads the character's mesh, material, face group, censor look, head
 * cosmetics and voice and chaser sounds from Resources, keyed by the currStreaker name. Mount
 * clips are added and removed as mounts change, and two helpers reduce the facing angle and a
 * tile's exits to one-letter codes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// This script is responsible for controlling the player through user-input and collisions.
/// </summary>
public partial class PlayerController : MonoBehaviour {

	public SpriteText highScoreText;
	
	#region Attribute and References Declaration
	#region Movement
	public bool pauseShift;
	[HideInInspector]
	public bool grounded = true;
	Vector3 turnTileTracker = Vector3.zero;
	[HideInInspector]
	public float gravity = 22f;
	[HideInInspector]
	public float jumpSpeed = 10.5f;
	[HideInInspector]
	public float runSpeed = 12.8f;
	[HideInInspector]
	public float tiltRate = 4f;
	[HideInInspector]
	public float maxSpeed = 25f;
	Queue<float> slidingAverage = new Queue<float>();
	bool buttFireCheck = true;
	[HideInInspector]
	public Vector3 moveDirection = Vector3.zero;
	Vector3 maxMovement = new Vector3(2.5f, 2.5f, 2.5f);
	public Vector3 lastTutorialPosition = new Vector3(0f, -1.5f, 20f);
	public int lastTutorialState = 1;
	[HideInInspector]
	public int vacuumMultiplier = 1;
	[HideInInspector]
	public float lastFloorTouched = GameValues.roadYardFloor;
	[HideInInspector]
	public float floor = GameValues.roadYardFloor;
	Vector3 beforeReset = Vector3.zero;
	float tiltFilter = 5f;
	float tiltAccelScale = 6f;
	int framesToWaitBeforeJump = 5;
	int shiftRoutineCounter;
	#endregion
	
	System.Collections.Generic.List<int> buckValues = new System.Collections.Generic.List<int>();

	#region Streaker Stuff
	public string currStreaker;
	TileGenerator tileGenerator;
	ChaseMeter chaseMeter;
	GameHud gameHud;
	public CensorBar censorBar;
	InputHandler inputHandler;
	SoundManager soundManager;
	PauseHandler pauseHandler;
	CameraArm myCam;
	#endregion
	
	#region run stuff
	
	[HideInInspector]
	public int slideCount;
	/// <summary>
	/// Cached from Chaser.instance in Start, so it is null before Start runs; LoadStreaker sets its
	/// zombieChaser flag and then refreshes its faces and sounds.
	/// </summary>
	Chaser originalChaser;
	
	[HideInInspector]
	public bool dead = false;
	
	private bool turningLeft = false;
	private bool turningRight = false;
	
	[HideInInspector]
	public bool tripping;
	
	[HideInInspector]
	public bool restarting;
	
	private bool doingCarStumble;
		
	[HideInInspector]
	public bool anyPowerUpActive;
		
	[HideInInspector]
	public bool boosting;
	public ParticleEmitter boostFlames;
	
	public Transform modelOffset;
	public Transform headEndJoint;
	public Transform braPrefab;
	Transform braInstantiated;
		
	//Big Head Variables
	public Transform headJoint;
	public Transform beehivePrefab;
	Transform beehiveInstantiated;
	/// <summary>
	/// bigHead and beehiveHead are set in LoadStreaker only when a Fun item is equipped and
	/// useRandom is false; otherwise both are cleared.
	/// </summary>
	bool bigHead;
	[HideInInspector]
	public bool beehiveHead;
	/// <summary>
	/// The beehive kept for the beehiveHead cosmetic. LoadStreaker and UnloadHeadModes destroy it
	/// before anything else uses the field, so repeated loads never leave two copies.
	/// </summary>
	Transform permanentBeehive;
	bool afroHead;
	bool smallHead;
	
	//Stretch Neck
	bool stretchNeck;
	public Renderer fenceHole;
	
	//Banana Peel
	public Transform spineBottom;
	Transform bananaPeel;
	public Transform bananaPrefab;
	
	//Paint Bucket
	public Transform footJoint;
	Transform paintBucket;
	public Transform paintBucketPrefab;
	public Transform kneeJoint;
	
	/// <summary>
	/// Found in Awake among playerModel's children. Every clip lookup and event hookup below goes
	/// through it, so it must be set before LoadOptionalAnimations and Start run.
	/// </summary>
	Animation _animation;
	
	[HideInInspector]
	public float originalPosition;
	/// <summary>
	/// Captured in Start from the transform's starting y position.
	/// </summary>
	float originalHeight;
	float runSpeedIncrease;
	float verticalSpeed;
	float prevAccel;
	float sumAccel;
	public float targetShift;
	
	[HideInInspector]
	public int sliding = 0;
	
	public Transform playerModel;
	
	public ParticleEmitter buttSparks;
	public ParticleEmitter buttSmoke;
	public ParticleEmitter buttFire;
	public ParticleEmitter buttFireSmoke;
	public ParticleSystem dustParticle;
	public ParticleSystem starParticle;
	public ParticleSystem lightningParticle;
	public ParticleSystem leaveParticle;
	public ParticleSystem runSmoke;
	public ParticleSystem coinParticle;
	public ParticleSystem waterParticle;
	public ParticleSystem woodParticle;
	public ParticleSystem envelopeParticle;
	public ParticleSystem mowerSparks1Particle;
	public ParticleSystem mowerSparks2Particle;
	
	float envelopeTimer;
	bool playEnvelope;
	
	[HideInInspector]
	public float lookBackTimer;
	
	public Transform buttFireControl;
	int slideTimer = 0;
    Vector3 originalPos;
	RingCollect ringCollector;
	
#endregion
	
#region DistanceStuff

	/// <summary>
	/// Defaults to true in LoadStreaker and turns false only when an equipped Censor item has a
	/// product key other than "censored".
	/// </summary>
	bool censorOn;
	
    public Transform playerMasterJoint;

    public SkinnedMeshRenderer playerRenderer;
    /// <summary>
    /// Taken at the end of LoadStreaker, after the streaker material has been assigned, so it holds
    /// the current streaker's own material.
    /// </summary>
    Material origMaterial;
    public Material alphaMaterial;
    public Material blackMaterial;
    public Material invisibleMaterial;

    int best;
    [HideInInspector]
    public int bestDist;
    [HideInInspector]
    public int totalDist;
    [HideInInspector]
    public bool lastRunShown;
    [HideInInspector]
    public int lastRunDist;
    [HideInInspector]
    public bool bestRunShown;
    [HideInInspector]
    public int bestRunDist;
    float highScore;
	
	public int bucksCollected;
	int bucksRedeemed;
	public int spinsCollected;
	float startDistance;
	float runDistance;
	float dailyDistanceTracker;
	[HideInInspector]
	public bool connectedToNTP;
	float dailyDistance;
	[HideInInspector]
	public bool showFreeSpins;
	float dailyDistanceSpins;
	float dailyDistanceTotal;

#endregion
	
#region DodgeLedge Stuff
	
	[HideInInspector]
	public Action queuedAction; // None when queue isn't full, current action when it is full
	[HideInInspector]
	public Action lastTurn; // to determine the direction of a double turn
	int numActionsQueued = 0; // How many are queued... {0,1}
	Vector3 prevPosition;
	
	[HideInInspector]
	public int tutorialFails;
	
	#endregion
	
	#region Set From Code
	
	public Transform masterJoint;
	public Transform blobShadowProjector; // big blob shadow decal
	Transform myTransform;
	Transform lastHit; // last transform touched in ControllerColliderHit()
	
	public Vector3 lastMovement1; // store the collider's movement (in ControllerColliderHit())
	public Vector3 lastMovement2; // store the collider's movement (in ControllerColliderHit())
	public Vector3 lastMovement3; // store the collider's movement (in ControllerColliderHit())
	
	#endregion
	
	#region Set In Editor
	
	//Headstone Stuff
	FBTombstoneTracker fbTombstoneTracker;
	
	//Sounds
	public AudioClip hedge1;
	public AudioClip hedge2;
	public AudioClip garbage1;
	public AudioClip garbage2;
	public AudioClip garbage3;
	public AudioClip cardboard1;
	public AudioClip cardboard2;
	public AudioClip cardboard3;
	public AudioClip pit;
	public AudioClip fence;
	public AudioClip slideSound;
	public AudioClip flatbedStumble1;
	public AudioClip flatbedStumble2;
	public AudioClip carStumble1;
	public AudioClip carStumble2;
	public AudioClip gameOverSound;
	public AudioClip poolSplashSound;
	public AudioClip clothesLineSound;
	public AudioClip pinataSound;
	
	//Powerup Sounds
	public AudioClip tricycleLoopSound;
	public AudioClip tricycleMountSound;
	
	public AudioClip vacuumLoopSound;
	public AudioClip vacuumPickupSound;
	public AudioClip pelicanPickupSound;

	public AudioClip[] pitImpact;
	public AudioClip skateboardPickupSound;
	public AudioClip skateboardLoopSound;
	public AudioClip[] fenceImpact;
	public AudioClip beehiveHitSoundMale;
	public AudioClip beehiveHitSoundFemale;
	AudioClip beehiveHitSound;  //Actual sound that will be triggered
	public AudioClip beehiveLoopSound;
	public AudioClip satelliteSound;
	public AudioClip powerlinesSound;
	public AudioClip shadowPickupSound;
	public AudioClip powerupFlash;
	public AudioClip buttFireLoopSound;

	public AudioClip mowerLoopSound;
	public AudioClip mowerMountSound;
	
	public AudioClip pogoSlideSound;
	
	public AudioClip fencePullSound;
	public AudioClip[] carBounceSounds;
	public AudioClip gnomeExplode;
	public AudioClip resurrectSound;
	public AudioClip paintCanInitial;
	public AudioClip paintCanHit;
	public AudioClip paintCanMountHit;
	
	public AudioClip bucksSound;
	public AudioClip bucketOfBucksSound;
	public AudioClip freeSpinSound;
	public AudioClip pylonStumbleSound;
	
	//Looping sound sources
	AudioSource beehiveLoop;
	AudioSource vacuumLoop;
	AudioSource tricycleLoop;
	AudioSource mowerLoop;
	AudioSource skateboardLoop;
	AudioSource buttFireLoop;
	
	GnomeExplode[] gnomeRef;
	
	//Runner VO
	List<AudioClip> damageVO;
	#pragma warning disable 0414 // disable assignment warning
	List<AudioClip> jumpVO;
	#pragma warning restore 0414 // restore assignment warning
	List<AudioClip> runAwayVO;
	int lastRunAwayVO = 0;
	List<AudioClip> endSlideVO;
	int lastSlideVO = 0;
	List<AudioClip> pelicanGrabVO;
	int lastPelicanVO = 0;
	List<AudioClip> shadowGrabVO;
	int lastShadowVO = 0;
	List<AudioClip> vacuumGrabVO;
	int lastVacuumVO = 0;
	AudioClip bananaVO;
	AudioClip manholeVO;
	AudioClip buttFireVO;
	
	public AudioClip yellSoundMale;
	public AudioClip yellSoundFemale;
	[HideInInspector]
	public AudioClip yellSound;
	
	//Powerups
	public PowerupControl currMount;
	public PowerupControl currPowerup;
	public Transform hipBone;
	public Transform rightWristBone;
	public Transform topSpineBone;
	public Transform handBoneForPelican;
	
	//General
	[HideInInspector]
	public bool paintBucketing;
	[HideInInspector]
	public bool tricycling;
	[HideInInspector]
	public bool usedTricycle;
	[HideInInspector]
	public bool mowing;
	[HideInInspector]
	public bool skateboarding;
	[HideInInspector]
	public bool usedSkateboard;
	float skateboardStepTimer;
	
	[HideInInspector]
	public bool pogoing;
	[HideInInspector]
	public bool usedPogo;
	
	[HideInInspector]
	public bool vacuuming;
	
	[HideInInspector]
	public bool shadowing;
	[HideInInspector]
	public bool showShadowBridge;
	
	[HideInInspector]
	public bool jumping;
	
	[HideInInspector]
	public bool ramp;
	
	[HideInInspector]
	public bool isPlayingDeath;
	
	[HideInInspector]
	public bool dying;
	
	[HideInInspector]
	public bool playingOpenAnim;
	
	bool playingIntro;
	
	bool alreadySlowed;
	
	//Stuff to help decide which Game Over animation to play
	int hitBanana = 0;
	int hitBeehive = 0;
	
	[HideInInspector]
	public int hitGnomes = 0;
	int hitHydrant = 0;
	int buttFireNum = 0;
	
	bool resurrecting;
	
	#endregion
	#endregion
	
	[HideInInspector]
	public ChaseMeterFaceGroup myFaceGroup;
	[HideInInspector]
	public GameOverScript.DeathType currentDeathType;
	
	int resurrectionsUsed = 0;
	// Wall Collisions
	bool tripped = false;
	// Boolean for subchallenges
	bool run2500NoTrip = false;
	bool run5000NoTrip = false;
	bool usedPowerup = false;
	bool run500NoGems = false;
	bool run1000NoGems = false;
	
	[HideInInspector]
	public Tile lastTripTile;

	// PUBLIC
    public static PlayerController myInstance;
	
	//Animation-related stuff
	Animation currentMountAnimations;
	
	/// <summary>
	/// Text of the last mount type passed to LoadMountAnimations. It is set even for types with no
	/// clips and is read only by the unload log line.
	/// </summary>
	string currentMountType;
	
	bool shiftToRight = false;
	float distanceUpdateCount = 0;

	float turnDirection = 0f; // 0 is forward, 1 is right, -1 is left
	bool movedTowardsGround;
	
	public Transform figLeaf;
	
	public GameModeItem gameMode;
	
	bool maxSpeedReported = false;
	
	#region Properties
	/// <summary>
	/// Run length measured from the start offset. The setter adds startDistance back so the getter
	/// returns the same value. With startDistance 100 and runDistance 350, Distance is 250; setting
	/// Distance to 300 stores runDistance 400.
	/// </summary>
	public float Distance {
		get { return runDistance - startDistance; }
		set { runDistance = value + startDistance; }
	}
	
	public float StartDistance {
		get { return startDistance; }
		set { startDistance = value; }
	}
	
	public float RunDistance {
		get { return runDistance; }
		set { runDistance = value; }
	}
	
	public float DailyDistanceBux {
		get { return dailyDistance; }
		set { dailyDistance = value; }
	}
	
	public float DailyDistanceSpins {
		get { return dailyDistanceSpins; }
		set { dailyDistanceSpins = value; }
	}
	
	public float DailyDistanceTotal {
		get { return dailyDistanceTotal; }
		set { dailyDistanceTotal = value; }
	}
	
	/// <summary>
	/// Returns the static instance set in Awake; it is null until a controller has run Awake.
	/// </summary>
	public static PlayerController GetInstance {
		get { return myInstance; }
	}
	#endregion
	
	// --------------------- Lifetime Cycle -----------------------------
	#region Lifetime Cycle
	private void Awake() {
		// A duplicate controller removes its whole GameObject and returns before it changes the
		// frame rate or the singleton, so the first instance keeps control.
		if(myInstance != null) {
			Destroy(gameObject);
			return;
		}
		
		Application.targetFrameRate = 60;
		
		myInstance = this;

		// Find the animation object from our model child transform.
		this._animation = playerModel.GetComponentInChildren<Animation>();
		
		// Needs _animation from the line above, because the extra clips are added to that
		// component.
		LoadOptionalAnimations();
	}
	
	/// <summary>
	/// Buckets the singleton's yaw into four 90-degree sectors centred on 0, 90, 180 and 270. For
	/// example, 30 or 330 gives 'F', 100 gives 'R', 200 gives 'B' and 260 gives 'L'. 'E' comes back
	/// only when no instance exists.
	/// </summary>
	private char GetCurrentDirection()
	{
		PlayerController player = PlayerController.GetInstance;
		if (player) {
		// Unity reports Euler angles in the 0 to 360 range, and the modulo keeps the value there,
		// so every non-negative angle falls into one of the four tests below.
		float yAngle = player.transform.rotation.eulerAngles.y%360;
		if(yAngle < 45f || yAngle >= 315f) {
			return 'F';
		}
		if(yAngle < 135f) {
			return 'R';
		}
		if(yAngle < 225f) {
			return 'B';
		}
		if(yAngle < 315f) {
			return 'L';
		}
		}
		
		// In case something breaks
		UtilScript.Log("Something odd happened in Get Current Direction");
		return 'E';
	}
	
	// Get turn direction to take given direction you're running, or return Error
	// possible turns : Left, Right, Either
	
	private char GetTileTurnType(char curDir, Tile curTile) {
		
		switch(curDir) {
			case 'L' :
				if(curTile.exitRight && !curTile.exitBack && curTile.exitForward) {
					return 'R';
				}
				if(curTile.exitRight && curTile.exitBack && !curTile.exitForward) {
					return 'L';
				}
				if(curTile.exitRight && curTile.exitBack && curTile.exitForward) {
					return 'T';
				}
				break;
			case 'R' :
				if(curTile.exitLeft && !curTile.exitBack && curTile.exitForward) {
					return 'L';
				}
				if(curTile.exitLeft && curTile.exitBack && !curTile.exitForward) {
					return 'R';
				}
				if(curTile.exitLeft && curTile.exitBack && curTile.exitForward) {
					return 'T';
				}
				break;
			case 'B' :
				if(!curTile.exitLeft && curTile.exitRight && curTile.exitForward) {
					return 'L';
				}
				if(curTile.exitLeft && !curTile.exitRight && curTile.exitForward) {
					return 'R';
				}
				if(curTile.exitLeft && curTile.exitRight && curTile.exitForward) {
					return 'T';
				}
				break;
			case 'F' :
				if(!curTile.exitLeft && curTile.exitRight && curTile.exitBack) {
					return 'R';
				}
				if(curTile.exitLeft && !curTile.exitRight && curTile.exitBack) {
					return 'L';
				}
				if(curTile.exitLeft && curTile.exitRight && curTile.exitBack) {
					return 'T';
				}
				break;
			// Reached for any code other than the four directions, including the 'E' that
			// GetCurrentDirection returns when there is no instance.
			default:
				UtilScript.Log("Not a turn!!!");
				break;
		}
		return 'E'; // E for ERROR
	}
    
    /// <summary>
    /// Copies every clip from the DeathStumble resource into the player's Animation, keeping each
    /// state's name. When a paintBucketRun state exists, it also attaches Footstep and PaintRun
    /// events to it.
    /// </summary>
    private void LoadOptionalAnimations() {
        // Load our extra animations
        Animation DeathStumble = (Animation) Resources.Load(
            "Animations/DeathStumble", 
            typeof(Animation)
        );
        
        foreach(AnimationState clip in DeathStumble)
        {
            if (clip != null) _animation.AddClip(clip.clip, clip.name);
        }
        
        if(_animation["paintBucketRun"]){
            AnimationEvent PaintKick = new AnimationEvent();
            // Both paint event times are fractions of the plain run clip's length, not of
            // paintBucketRun's. With a 0.8 s run clip, Footstep fires at 0.24 s and PaintRun at
            // 0.6 s. Unity calls the named methods on this GameObject when the clip passes those
            // times.
            PaintKick.time = 0.3F * _animation["run"].length;
            PaintKick.functionName = "Footstep";

            _animation["paintBucketRun"].clip.AddEvent(PaintKick);
            
            AnimationEvent PaintAttack = new AnimationEvent();
            PaintAttack.time = 0.75F * _animation["run"].length;
            PaintAttack.functionName = "PaintRun";

            _animation["paintBucketRun"].clip.AddEvent(PaintAttack);
        }
    }
	
	
	/// <summary>
	/// Remove any animations associated with this mount
	/// </summary>
	public void UnloadMountAnimations() {
		if(currentMountAnimations != null) {
			UtilScript.Log("Unloading animations for "+currentMountType);
			foreach(AnimationState clip in currentMountAnimations) {
				if(_animation.GetClip(clip.clip.name)) {
					_animation.RemoveClip (clip.clip);	
				}
			}
		}
	}

	/// <summary>
	/// Adds necessary animations and configs when a new mount is equipped
	/// </summary>
	/// <param name="mountType">
	/// The new mount's type
	/// </param>
	public void LoadMountAnimations(PowerupManager.PowerupType mountType) {
		Animation mountsAnim = null;
		switch(mountType) {
		case PowerupManager.PowerupType.Mower :
			mountsAnim = (Animation) Resources.Load(
				"Animations/Mower", 
				typeof(Animation)
				);
			break;
		case PowerupManager.PowerupType.Pogo:
			mountsAnim = (Animation) Resources.Load(
				"Animations/Pogo", 
				typeof(Animation)
				);
			break;		
		case PowerupManager.PowerupType.Skateboard :
			mountsAnim = (Animation) Resources.Load(
				"Animations/Skateboard", 
				typeof(Animation)
				);
			break;		
		case PowerupManager.PowerupType.Tricycle :
			mountsAnim = (Animation) Resources.Load(
				"Animations/Tricycle", 
				typeof(Animation)
				);
			break;	
		}
		
		// Don't run this section unless we have the animations (this should catch "None" and the nulls)
		if(mountsAnim != null) {
			UtilScript.Log("Loading animations for "+mountType.ToString());
			// Add new animations to the player
			foreach(AnimationState clip in mountsAnim)
			{
				// add redundancy of clip name as well, in case the clip name has been modified
				_animation.AddClip(clip.clip, clip.name);
			}
		
			currentMountAnimations = mountsAnim;
			
			// A PogoStart event at time 0 is added whenever a pogoRun state is present, so the
			// handler runs as soon as that clip starts.
			if(_animation["pogoRun"] != null) { //Don't like, but required to speed up beginning of POGO
				// custom event for getting the pogo animation right.
				AnimationEvent PogoEvent = new AnimationEvent();
	            PogoEvent.time = 0F;
	            PogoEvent.functionName = "PogoStart";

	            _animation["pogoRun"].clip.AddEvent(PogoEvent);
			}
		}
		// Set even when no clips were found, so the unload log names the last requested type.
		currentMountType = mountType.ToString();
		switch(mountType) {
		case PowerupManager.PowerupType.Mower :
			mountsAnim = (Animation) Resources.Load(
				"Animations/Mower", 
				typeof(Animation)
				);
			_animation["mowerJump"].speed = 1.25f;
			_animation["mowerJump2"].speed = 1.25f;
			_animation["mowerJump3"].speed = 1.25f;
			_animation["mowerJump4"].speed = 1.25f;
		break;
		case PowerupManager.PowerupType.Pogo:
			mountsAnim = (Animation) Resources.Load(
				"Animations/Pogo", 
				typeof(Animation)
				);
			_animation["pogoRun"].wrapMode = WrapMode.Loop;
		break;		
		case PowerupManager.PowerupType.Skateboard :
			_animation["skateboardJumpOllie"].speed = 1.25f;
			_animation["skateboardJumpGrab"].speed = 1.25f;
			_animation["skateboardJumpTrick"].speed = 1.25f;
		break;		
		case PowerupManager.PowerupType.Tricycle :
			_animation["tricycleJumpBackFlip"].speed = 1.25f;
			_animation["tricycleJumpGeneric"].speed = 1.25f;
			_animation["tricycleJumpRockOn"].speed = 1.25f;
		
			mountsAnim = (Animation) Resources.Load(
				"Animations/Tricycle", 
				typeof(Animation)
				);
		break;	
		}
		
	}
	
	#pragma warning disable 0219
	/// <summary>
	/// The order of steps matters. The slide and jump settings need the clips that Awake added, and
	/// the manager singletons must be cached before LoadStreaker, which uses soundManager,
	/// tileGenerator and originalChaser. Init runs after the streaker is loaded.
	/// </summary>
	private void Start() {
		
		currentDeathType = GameOverScript.DeathType.None;
		
		this._animation["slideEnter"].wrapMode = UnityEngine.WrapMode.Once;
		this._animation["slideStay"].wrapMode = UnityEngine.WrapMode.Loop;
		this._animation["slideExit"].wrapMode = UnityEngine.WrapMode.Once;
		this._animation["jump"].speed = 1.25f;
		
		myTransform = transform;
		// The starting height is read once, from the scene position the runner starts at.
		originalHeight = myTransform.position.y;
        
        inputHandler = InputHandler.instance;
        
        soundManager = SoundManager.GetInstance;
        pauseHandler = PauseHandler.GetInstance;
		tileGenerator = TileGenerator.GetInstance;
		chaseMeter = ChaseMeter.GetInstance;
		gameHud = GameHud.GetInstance;
		ringCollector = GetComponent<RingCollect>();
		myCam = CameraArm.instance; //cameraArm's not active when starting game
		originalChaser = Chaser.instance;
		
		// Passes useRandom true with forActualGame false, so a random mount and character are set
		// up and the censor box is activated.
		LoadStreaker(false,true);
		
		Init();
		
		AnimationEvent step1 = new AnimationEvent();
		AnimationEvent step2 = new AnimationEvent();
		
		// Two Footstep events at a quarter and three quarters of the run clip. With a 0.8 s clip,
		// they fire at 0.2 s and 0.6 s, one for each stride.
		step1.time = 0.25F * _animation["run"].length;
        step1.functionName = "Footstep";
		step2.time = 0.75F * _animation["run"].length;
        step2.functionName = "Footstep";

        _animation["run"].clip.AddEvent(step1);
        _animation["run"].clip.AddEvent(step2);
		
        // custom event for getting the pelican animation right.
		AnimationEvent pelEvent = new AnimationEvent();
        // PelicanEvent fires halfway through pelicanFlight; for a 2 s clip that is 1 s.
        pelEvent.time = _animation["pelicanFlight"].length * 0.5f;
        pelEvent.functionName = "PelicanEvent";

        _animation["pelicanFlight"].clip.AddEvent(pelEvent);
	}
	#pragma warning restore 0219
	
	//load streaker
	public void LoadStreaker(bool forActualGame, bool useRandom) {
		censorBar.gameObject.active = true;
		//active mount/powerup
		if(!forActualGame) {
			PowerupManager.instance.InitMount(true, useRandom, null);
			censorBar.ActivateBox();
		}

		//check censor value
		censorOn = true;
		// The censor stays on unless an equipped Censor item exists and its key is not "censored".
		if(InventoryManager.instance.GetCurrentlyEquipped(StoreManager.EquipType.Censor) != null) {
			string equipCensor = InventoryManager.instance.GetCurrentlyEquipped(StoreManager.EquipType.Censor).productKey;
			censorOn = (equipCensor == "censored");
		}

		censorBar.gameObject.active = censorOn;

        //change streaker model
		InitStreaker(useRandom);
		// Falls back to "SkinnyGuy" when InitStreaker leaves no name. Every Resources path below
		// is built from this name, for example "Streakers/SkinnyGuy/streakerMesh".
		if(currStreaker == null) {
			currStreaker = "SkinnyGuy";
		}
        Mesh mymesh = ((MeshFilter) Resources.Load("Streakers/"+currStreaker+"/streakerMesh", typeof(MeshFilter))).sharedMesh;
        playerRenderer.sharedMesh = mymesh;
        playerRenderer.material = Resources.Load("Streakers/"+currStreaker+"/streakerMaterial") as Material;

		myFaceGroup = (Resources.Load("Streakers/"+currStreaker+"/faceGroup") as GameObject).GetComponent<ChaseMeterFaceGroup>();
		ChaseMeter.GetInstance.Init();
		
		// Only one Fun effect can be active: the three flags are cleared first, then at most one
		// is set from the product key. In the else branch the head flags are cleared but
		// zombieChaser keeps its previous value.
		if(!useRandom &&  InventoryManager.instance.GetCurrentlyEquipped(StoreManager.EquipType.Fun) != null) {
			string equipFun = InventoryManager.instance.GetCurrentlyEquipped(StoreManager.EquipType.Fun).productKey;
			bigHead = beehiveHead = false;
			originalChaser.zombieChaser = false;
			if (equipFun == "bigHead") bigHead = true; 
			else if (equipFun == "beehiveHead") beehiveHead = true;
			else if (equipFun == "zombieChaser") {
				originalChaser.zombieChaser = true;
			}
			// A HotBlonde streaker forces the zombie chaser unless the equipped Fun item is
			// gnomeChaser or gnomeHerd.
			if (currStreaker.Contains("HotBlonde") &&  equipFun != "gnomeChaser" && equipFun != "gnomeHerd") {
				originalChaser.zombieChaser = true;
			}
		} else {
			bigHead = false;
			beehiveHead = false;
		}
		
		originalChaser.UpdateChaserFaces();
		
        origMaterial = playerRenderer.material;
		
		//Runner VO
		LoadVO();
		//Chaser Sounds
		originalChaser.LoadSounds(currStreaker);
		// Takes the zombieChaser value settled above, so the chaser flag must be decided before
		// this call.
		tileGenerator.LoadSounds(currStreaker, originalChaser.zombieChaser);
		
		smallHead = false;
		
		//destroy permanentBeehive;
		if(permanentBeehive != null) {
            Destroy(permanentBeehive.gameObject);
            permanentBeehive = null;
        }
		
		//if beehivehead, instantiate beehive
		if(beehiveHead) {
			// The beehive is parented to the head joint's parent, not the head itself, and placed
			// 0.3225 units down on local y.
			smallHead = true;
			permanentBeehive = (Transform) Instantiate(beehivePrefab);
			permanentBeehive.parent = headJoint.parent;
			permanentBeehive.localPosition = new Vector3(0f, -0.3225f, 0f);
		} else {
			// Without the beehive cosmetic, any running beehive loop sound is stopped and
			// destroyed.
			soundManager.RemoveAndDestroyLoopingSound(beehiveLoop);
		}
		
		//hair stuff
		afroHead = currStreaker.Contains("AfroStreaker");

		// The name is tested with substrings in order, so "Afro" wins over "Asian" if a name
		// contained both. For example, "AfroStreaker" gets the black pixel material, and a name
		// without any of the listed words gets the regular one.
		if(currStreaker.Contains("Afro")) {
			censorBar.renderer.material = Resources.Load("Streakers/BlackPixelCensorMat") as Material;
		} else if(currStreaker.Contains("Asian")) {
			censorBar.renderer.material = Resources.Load("Streakers/AsianPixelCensorMat") as Material;
		} else if(currStreaker.Contains("Police") || currStreaker.Contains("Mail")) {
			censorBar.renderer.material = Resources.Load("Streakers/MailPixelCensorMat") as Material;
		} else {
			censorBar.renderer.material = Resources.Load("Streakers/RegularPixelCensorMat") as Material;
		}
		
		modelOffset.localPosition = Vector3.zero;
		// HotBlonde always hides the censor bar, overriding the censorOn setting applied earlier.
		if(currStreaker.Contains("HotBlonde")) {
			censorBar.gameObject.active = false;
		}
	}
	
	/// <summary>
	/// Destroys both the permanent beehive and the temporary one and sets the head joint back to
	/// unit scale, leaving no head cosmetic in place.
	/// </summary>
	public void UnloadHeadModes() {
		if(permanentBeehive != null) {
            Destroy(permanentBeehive.gameObject);
            permanentBeehive = null;
        }
        if(beehiveInstantiated != null) {
            Destroy(beehiveInstantiated.gameObject);
            beehiveInstantiated = null;
        }
		
		headJoint.localScale = new Vector3(1f,1f,1f);
	}
	
    /// <summary>
    /// Animation.Play stops other clips playing on the same layer, so this switches the runner
    /// straight back to the run cycle.
    /// </summary>
    public void PlayRunAnimation ()
    {
        _animation.Play("run");
    }
	#endregion
}
