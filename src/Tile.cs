/*
 * Describes one track tile and drives its visuals. Public fields record its exits, hazards and
 * ring setup, and RingGroup reads the ring fields. Awake caches the renderers, the ring spawn
 * position and any blocking materials, then hides the tile. Enabling the tile runs Smush, which
 * shows it along with a random subset of scenery. Renderers also decides whether a fat guy
 * appears, sharing TilePoolManager.fatGuyTimer across tiles so that a positive timer keeps fat
 * guys hidden. Start loads the light bridge material and schedules its animation and visibility
 * checks.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Tile : MonoBehaviour {

	/// <summary>
	/// Pairs a tile type with a tile set in one value.
	/// </summary>
	public struct BuildInfo
	{
		public TileType _type;
		public TileGenerator.TileSet _tileSet;
		public BuildInfo(TileType type, TileGenerator.TileSet tileSet)
		{
			_type = type;
			_tileSet = tileSet;
		}
	}
    
    /// <summary>
    /// RingGroup flattens rings on start tiles whose fences are disabled.
    /// </summary>
    public enum BackYardTileFormat { exclude = 0, start = 1, middle = 2, end = 3, spacer1 = 4, spacer2 = 5, spacer3 = 6, spacer4 = 7 };

    public TileGenerator.TileSet myTileSet;
    
    public TileType myType;
	/// <summary>
	/// Starts as myType in Awake. RingGroup and Renderers read this field rather than myType.
	/// </summary>
	public TileType currentType;

    public BackYardTileFormat myBackYardFormat = BackYardTileFormat.exclude;

    public bool mustexitBack;
    public bool exitBack;
    public bool exitLeft;
    public bool exitForward;
    public bool exitRight;

    public bool jump;
    public bool slide;
    public bool stumble;
    
    public bool pit;
    public bool trench;

    public bool pathTile;
    public bool obstacle;
    
    public bool turn;
    
    public bool middlePit;
    public bool startPit;

	public bool physicsObjects;
    public bool forbidPowerUp;
	public bool forbidAccessory;

	public int ringCounter = 0;
    public int ringLength = 0;

    public int rotation;

    public int weight;
    public int probability;
    public int currentProbability;
    
    public bool available;
    
    public bool startTile;
    public bool continuePit;

    public bool playerAlreadyTurned;

    /// <summary>
    /// Any positive value makes IsOnLeft return false.
    /// </summary>
    public int tCounter;

    public Collider slideCollider;

    public GameObject tile;

    /* RINGS */
    public RingGroup ringGroup;

    public RingGroup jumpRingGroup;

    /// <summary>
    /// Local position of ringSpawnPoint, captured in Awake. RingGroup.ShiftAsNecessary resets its
    /// group to this point before every placement. Stays at zero when no spawn point is set.
    /// </summary>
    public Vector3 originalRingPos;

    public Transform ringSpawnPoint;
    
    public RingGroup.RingLayout ringLayout = RingGroup.RingLayout.NoRings;
    /* END RINGS */

    /* boundary barriers */
    public Transform blockingObject;

    public Transform directionReference;

    public bool permanentBlockingObject = false;
    
    [HideInInspector]
    public List<Material> blockingMaterials;
    /* end boundary barriers */

    public GameObject newChaser;

    public BillboardSprite billboardSprite;
    
    [HideInInspector]
    public PowerupControl currentPowerUp;

    public List<Renderer> sceneryObjects;
    
    [HideInInspector]
    public List<Rigidbody> rigidBodies;
    [HideInInspector]
    public List<Collider> colliders;

    public bool needsAccessoryAdded;

    [HideInInspector]
    public bool killTile;

    [HideInInspector]
    public TileAccessory accessory;
    
    private Renderer[] myRenderers = null;
    
    [HideInInspector]
    public bool pitStartWithEnd;

    private TruckAds myTruckAds;

    public BackyardFences fenceScript;

    [HideInInspector]
    public TruckBackUp truckBackupScript;

    [HideInInspector]
    public ResetPhysicsObject resetPhysicsScript;

    [HideInInspector]
    public PaintBuckets bucketsScript;

    public FatGuyScript fatGuy;

    public FatGuyScript specialFatGuy;

    public Renderer specialTree;

    private TilePoolManager tilePoolManager;
    public int numberToAddToPool = 4;

    private PlayerController player;

    public Renderer lightBridge;
    private List<Material> shadowMats;
    /// <summary>
    /// A counter stepped by ShadowBridge; its value mod 4 picks the texture offset.
    /// </summary>
    private int currShadowMat = 0;
    private int colorIndex = 0;
    private int[] colors= {2, -1, 3, -2, 1, -3};

    public List<MeshColorizer> meshColorizers = new List<MeshColorizer>();
    /// <summary>
    /// The value written into the pool manager's fatGuyTimer when a fat guy is shown. Start
    /// replaces it with the fatGuyTimer setting, which defaults to 50.
    /// </summary>
    private int fatGuyTimerIncrease = 50;

    /// <summary>
    /// Each time the tile is enabled, Smush rolls again which scenery is visible.
    /// </summary>
    private void OnEnable()
    {
        if (player == null)
            player = PlayerController.GetInstance;
        Smush();
    }

    public void Smush()
    {
        Renderers(true);
        // Scenery is first all hidden, then each piece is shown with a 60% chance (Random.value
        // above 0.4). Null or destroyed entries are skipped.
        if (sceneryObjects.Count > 0)
        {
            foreach (Renderer ren in sceneryObjects)
            {
                if(ren)
                {
                    ren.enabled = false;
                }
            }

            // Roof terrain tiles shown while the generator is in the yard set keep all their
            // scenery hidden.
            if (myTileSet == TileGenerator.TileSet.RoofTerrain && TileGenerator.GetInstance.currentTileSet == TileGenerator.TileSet.Yard)
            {
                return;
            }

            foreach (Renderer ren in sceneryObjects)
            {
                if (ren && UnityEngine.Random.value > 0.4f)
                {
                    ren.renderer.enabled = true;
                }
            }
        }
    }

    private void Awake()
    {
        myTruckAds = transform.GetComponent<TruckAds>();

        blockingMaterials = new List<Material>();
        currentType = myType;
        if (ringSpawnPoint)
        {
            originalRingPos = ringSpawnPoint.localPosition;
        }

        // Renderers are gathered once; Renderers() toggles this cached array, so children added
        // later are not affected.
        if (myRenderers == null || myRenderers.Length == 0)
        {
            myRenderers = this.GetComponentsInChildren<Renderer>();
        }
        /* handle object barrier materials */
        if (permanentBlockingObject)
        {
            MeshRenderer[] blockingRenderers = blockingObject.GetComponentsInChildren<MeshRenderer>();
            foreach(MeshRenderer m in blockingRenderers)
            {
                foreach (Material mat in m.materials)
                {
                    blockingMaterials.Add(mat);
                }
            }
        }

        truckBackupScript = this.GetComponentInChildren<TruckBackUp>();
        resetPhysicsScript = this.GetComponent<ResetPhysicsObject>();
        
        bucketsScript = this.GetComponentInChildren<PaintBuckets>();

        /* turn off each tile initiallly while the TileGenerator.. generates tiles */
        Renderers(false);

    }

    /// <summary>
    /// Shows or hides the tile's own renderers, skipping scenery (handled by Smush) and anything
    /// tagged PoolGuy. It then updates truck ads, colourizers and fat guys.
    /// </summary>
    public void Renderers(bool enabled )
    {
        if (myRenderers != null)
        {
            foreach (Renderer ren in myRenderers)
            {
                if (!sceneryObjects.Contains(ren) && ! ren.CompareTag("PoolGuy"))
                    ren.enabled = enabled;
            }
        }
        else
        {
            Debug.Log("Null renderers on Tile " + this.name + "?");
        }

        if (myTruckAds != null)
        {
            myTruckAds.HandleTruckAds(enabled);
        }

        /* always do the post comptaible colrizer since there are two: in mesh colorizer and the child of pool guy */
        if (enabled)
        {
            foreach (MeshColorizer colorize in meshColorizers)
            {
                colorize.UpdateColor();
            }
        }

        // A call made before the pool manager is cached only fetches it and skips the fat guy
        // logic. Awake's call takes this path, since Start has not run yet.
        if (tilePoolManager == null)
        {
            tilePoolManager = TilePoolManager.GetInstance;
            return;
        }

        // While the shared timer is positive, both fat guys are hidden, whatever enabled says.
        if (tilePoolManager.fatGuyTimer > 0)
        {
            if (fatGuy != null)
            {
                fatGuy.Enable(false);
                fatGuy.Renderers(false);
            }

            if (specialFatGuy != null)
            {
                specialFatGuy.Enable(false);
                specialFatGuy.Renderers(false);
            }

            return;
        }

        if (fatGuy != null)
        {
            if (enabled)
            {
                // On road jump-slide or jump-lean tiles, on yard jump-lean tiles, or when the fat
                // guy has a single animation, he appears only when Random.value is above 0.85,
                // about 15%. On other tiles he always appears once the timer is clear.
                if ((((currentType == TileType.JumpSlideAvoidDeath 
                    || currentType == TileType.JumpLeanAvoidDeath) && myTileSet == TileGenerator.TileSet.Road) ||
                    currentType == TileType.JumpLeanAvoidDeath && myTileSet == TileGenerator.TileSet.Yard ||
                    fatGuy.oneAnimationOnly))
                {
                    float randValForFatGuy = UnityEngine.Random.value;
                    if (randValForFatGuy <= 0.85f)
                    {
                        fatGuy.Enable(false);
                        fatGuy.Renderers(false);
                    }
                    else
                    {
                        if (tilePoolManager != null)
                        {
                            // Showing a fat guy restarts the shared timer, so later calls hide fat
                            // guys while it stays positive.
                            tilePoolManager.fatGuyTimer = fatGuyTimerIncrease;
                        }

                        fatGuy.Enable(true);
                        fatGuy.Renderers(true);

                        /* if we are on the left, no special else do this */
                        if (specialFatGuy != null)
                        {
                            specialFatGuy.Enable(false);
                            specialFatGuy.Renderers(false);
                        }
                    }

                }
                else
                {
                    if (tilePoolManager != null)
                    {
                        tilePoolManager.fatGuyTimer = fatGuyTimerIncrease;
                    }

                    fatGuy.Enable(true);
                    fatGuy.Renderers(true);

                    /* if we are on the left, no special else do this */
                    if (specialFatGuy != null)
                    {
                        specialFatGuy.Enable(false);
                        specialFatGuy.Renderers(false);
                    }
                }
            }
            else // false
            {
                fatGuy.Enable(false);
                fatGuy.Renderers(false);
            }

            // Runs after the choice above, so a single-animation fat guy on a roof tile to the
            // player's left is hidden even if just shown. The timer set above stays as it is.
            if (fatGuy.oneAnimationOnly && myTileSet == TileGenerator.TileSet.Roof && IsOnLeft(fatGuy.transform))
            {
                fatGuy.Enable(false);
                fatGuy.Renderers(false);
            }
        }
        else if (specialFatGuy != null)
        {
            /* the character is not on this tile so we need to delay until a frame after the character is in place */
            StartCoroutine(DelayedFatGuyCheck());
    
        }
    }

    private IEnumerator DelayedFatGuyCheck()
    {
        yield return new WaitForEndOfFrame();

        // Shows the special fat guy with a 5% chance, and only when the special tree is visible
        // and to the player's left. Every other case hides him.
        if (UnityEngine.Random.value < 0.05f && specialTree.enabled && IsOnLeft(specialFatGuy.transform))
        {
            if (tilePoolManager != null)
            {
                tilePoolManager.fatGuyTimer = fatGuyTimerIncrease;
            }

            specialFatGuy.Enable(true);
            specialFatGuy.Renderers(true);
        }
        else {

            specialFatGuy.Enable(false);
            specialFatGuy.Renderers(false);
        }
    }

    /// <summary>
    /// Left is judged from the player's move direction, whose components must be exactly ±1. Facing
    /// +z, left is smaller x; facing -z, larger x; facing +x, larger z; facing -x, smaller z. Any
    /// other direction, or a positive tCounter, gives false.
    /// </summary>
    private bool IsOnLeft(Transform obj)
    {
        if (tCounter > 0)
        {
            return false;
        }

        if (player.moveDirection.z == 1)
        {
            if (obj.position.x < player.transform.position.x)
            {
                return true;
            }
        }
        if (player.moveDirection.z == -1)
        {
            if (obj.position.x > player.transform.position.x)
            {
                return true;
            }
        }
        if (player.moveDirection.x == 1)
        {
            if (obj.position.z > player.transform.position.z)
            {
                return true;
            }
        }
        if (player.moveDirection.x == -1)
        {
            if (obj.position.z < player.transform.position.z)
            {
                return true;
            }
        }
        return false;


    }

    /// <summary>
    /// Steps the bridge texture offset through (0,0.5), (0.5,0), (0.5,0.5), (0,0) and repeats. It
    /// advances only while the bridge is visible; at Start's 0.2 s interval a full cycle takes 0.8
    /// s.
    /// </summary>
    private void ShadowBridge()
    {
        if (lightBridge.enabled)
        {
            currShadowMat++;
            if (currShadowMat % 4 == 0)
            {
                lightBridge.material.mainTextureOffset = new Vector2(0, 0);
            }
            if (currShadowMat % 4 == 1)
            {
                lightBridge.material.mainTextureOffset = new Vector2(0, 0.5f);
            }
            if (currShadowMat % 4 == 2)
            {
                lightBridge.material.mainTextureOffset = new Vector2(0.5f, 0);
            }
            if (currShadowMat % 4 == 3)
            {
                lightBridge.material.mainTextureOffset = new Vector2(.5f, .5f);
            }

        }

    }

    private void Start()
    {
        if (lightBridge != null)
        {
            // The bridge starts hidden. Both repeating calls are scheduled only for tiles that
            // have a light bridge.
            lightBridge.material = Resources.Load("ShadowBridge/rainbowRoad") as Material;
            lightBridge.enabled = false;
            InvokeRepeating("ShadowBridge", 0, .2f);
            InvokeRepeating("SlowUpdate", 0, .2f);
        }

        tilePoolManager = TilePoolManager.GetInstance;

        // Reads the timer length from settings, falling back to 50.
        fatGuyTimerIncrease = FetchSettings.GetInstance.GetSetting<int>(50, new string[] { "fatGuyTimer" });
    }
    /// <summary>
    /// Every 0.2 s, the bridge follows player.showShadowBridge while the player is shadowing and is
    /// hidden otherwise.
    /// </summary>
    private void SlowUpdate()
    {
        if (lightBridge != null && player.shadowing)
        {
            lightBridge.enabled = player.showShadowBridge;
        }
        else if (lightBridge != null)
        {
            lightBridge.enabled = false;
        }
    }

    public enum TileType
    {
        JumpAvoidDeath = 0,//must be jumped
        JumpLeanAvoidDeath = 1,//must be jumped or leaned over
        JumpSlideAvoidDeath = 2,//must be jumped or slid under
        CarRow = 3,//cars block lanes 
        SlideAvoidDeath = 4,//must be slid under
        Straight = 5,//impossible to miss, never kills
        StumbleCenter = 6,
        StumbleSide = 7,
        PitRow = 8, //pit to jump over
        Turn = 9, //Standard turn with 90 degree turn
        Exclude = 10, // special tile that can be included in the turn tile format.
        ToRoof = 11,
        ToFrontYard = 12,
        TerrainTile = 13,
        FastTurn = 14,
        ToYard = 15,
    };

    public enum TileFormat
    {
        terrain = 0,
        straight = 1, 
        turn = 2,
        pit = 3,
        trench = 4,
        specific = 5,
        any = 6
    };
}
