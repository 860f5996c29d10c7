/*
 * Manages one row of collectible rings on a tile. Awake records each child ring with its glow
 * particles, mesh and local start position. On and Off show or hide the whole group and add or
 * remove its children from the gem sparkle manager. ShiftAsNecessary is the placement entry point:
 * it resets the group to the tile's spawn point, turns it on, picks a height and an optional
 * lateral shift, and lines the row up with the previous tile's active group. It may then flatten
 * the layout, and it ends with RandomizeRingValue, which gives each ring a value, mesh and glow.
 * The lists are filled in child order and read by ring index.
 */
using UnityEngine;
using System.Collections.Generic;

public class RingGroup : MonoBehaviour {
    /// <summary>
    /// Chooses ring heights in ApplyLayout. Only OnlyJump produces an arc; NoRings, OnlyFlat and
    /// FlatAndJump all put the rings at FLAT_Y.
    /// </summary>
    public enum RingLayout
    {
        NoRings,
        OnlyFlat,
        OnlyJump,
        FlatAndJump
    };

    /// <summary>
    /// These are ring heights in group-local space. JUMP_BASE_Y also serves as the lateral shift
    /// distance off the roof in ShiftAsNecessary, and JUMP_INCR_Y is added per step of the jump
    /// arc.
    /// </summary>
    private const float FLAT_Y = 0.5f;
    private const float JUMP_BASE_Y = 1.5f;
    private const float JUMP_INCR_Y = 0.8f;

    /// <summary>
    /// Both arrays are cached once in Awake from all descendants, so On and Off toggle every
    /// renderer and collider under the group, not only those on Ring objects.
    /// </summary>
    private Collider[] colliders;
    private MeshRenderer[] renderers;
	[HideInInspector]
	public List<Ring> rings;
    [HideInInspector]
    public List<Mesh> meshes;
	[HideInInspector]
	public List<Vector3> startPositions;
	[HideInInspector]
	public List<ParticleSystem> glowParticles = new List<ParticleSystem>();
	[HideInInspector]
	public bool on;

	private Color[] bronzeArray;
	private Color[] silverArray;
	private Color[] goldArray;

	public string ringType = "default";
	private PlayerController player;
	private TileGenerator tileGenerator;
	private TileWeightManager tileWeightMgr;

    /// <summary>
    /// True for the two layouts that can raise rings into the jump arc.
    /// </summary>
    public static bool RingLayoutIncludesJump(RingLayout layout)
    {
        return (layout == RingLayout.FlatAndJump || layout == RingLayout.OnlyJump);
    }

    /// <summary>
    /// Start colours for each ring's glow particles. RandomizeRingValue picks one by which tier
    /// mesh the ring received.
    /// </summary>
    public Color bronzeCoinGlow;
    public Color silverCoinGlow;
    public Color goldCoinGlow;

    /// <summary>
    /// Three mesh sets, one per theme, each with three tiers. On copies one set into the private
    /// bronze, silver and gold fields.
    /// </summary>
    public Mesh bronzeCoin;
    public Mesh silverCoin;
    public Mesh goldCoin;
    public Mesh bronzeGnome;
    public Mesh silverGnome;
    public Mesh goldGnome;
    public Mesh bronzeLeprechaun;
    public Mesh silverLeprechaun;
    public Mesh goldLeprechaun;

    /// <summary>
    /// The active tier meshes chosen in On. RandomizeRingValue compares each ring's new mesh
    /// against them by reference to pick the glow colour and size.
    /// </summary>
    private Mesh bronze;
    private Mesh silver;
    private Mesh gold;

    private void Awake()
	{
		renderers = GetComponentsInChildren<MeshRenderer>();
		colliders = GetComponentsInChildren<Collider>();
		foreach (Transform child in transform) {
			Ring ringScript = child.GetComponent<Ring>();
			if (ringScript != null) {
				rings.Add(ringScript);
				ParticleSystem ps = ringScript.GetComponentInChildren<ParticleSystem> ();
				if (ps != null) {
					glowParticles.Add (ps);
				}
			} else {
				UtilScript.LogError ("Ring is missing Ring script on group: " + child.parent.name + " and tile: " + child.parent.parent);
			}
            // Expects a MeshFilter under every child, ring or not; without one, the as-cast yields
            // null and the .mesh access throws.
            meshes.Add((child.GetComponentInChildren(typeof(MeshFilter)) as MeshFilter).mesh);
	        startPositions.Add(child.localPosition);
		}
	}
		
	private bool ringSet = false;
	private void Start()
	{
		// RandomizeRingValue fetches the player again if it runs before this Start.
		player = PlayerController.GetInstance;
		tileGenerator = TileGenerator.GetInstance;
		tileWeightMgr = TileWeightManager._instance;
	}
	private float ringOffset = 0.0f;
	/// <summary>
	/// Hides the group and disables its colliders, so hidden rings cannot be touched. It also stops
	/// the children from sparkling.
	/// </summary>
	public void Off()
	{
		foreach( MeshRenderer rnd in renderers)
		{
			rnd.enabled = false;
		}
		foreach( Collider coll in colliders)
		{
	        coll.enabled = false;
		}
	    on = false;
		GemParticleManager gpm = GemParticleManager.instance;
		if(gpm)
		{
			foreach (Transform child in transform) {
				gpm.gemsToSparkle.Remove (child);
			}
		}
	}
	
	public void On()
	{
		// Picks the mesh set from the equipped fun item and the current streaker. The leprechaun
		// streaker takes priority over the gnome ring, and anything else falls back to plain
		// coins.
		if(!ringSet)
		{
			if(InventoryManager.instance.GetCurrentlyEquipped(StoreManager.EquipType.Fun) != null)
			{
				string item = InventoryManager.instance.GetCurrentlyEquipped(StoreManager.EquipType.Fun).productKey;
				if(item == "gnomeRing")
				{
					ringType = item;
				} else {
					ringType = "default";
				}
			} else {
				ringType = "default";
			}

            if (PlayerController.GetInstance.currStreaker == "LeprechaunStreaker")
            {
                bronze = bronzeLeprechaun;
                silver = silverLeprechaun;
                gold = goldLeprechaun;
            } else if(ringType == "gnomeRing") {
                bronze = bronzeGnome;
                silver = silverGnome;
                gold = goldGnome;
            } else {
                bronze = bronzeCoin;
                silver = silverCoin;
                gold = goldCoin;
            }
		}

		// RingCollect is told about this group before its rings are reset and shown again.
		RingCollect.GetInstance.EarlyAbortRingGroupCollect (this);
	    foreach (MeshRenderer rnd in renderers) {
	        rnd.enabled = true;
	    }
	    foreach (Collider coll in colliders) {
	        coll.enabled = true;
	    }

		// Rewinds every ring: clears both flags and puts the ring back at its recorded local start
		// position, undoing any change to that position.
		int count = 0;
		foreach(Ring ring in rings)
		{
			ring.collected = false;
			ring.movedToHud = false;
			ring.transform.localPosition = startPositions[count++];
		}
        
	    on = true;
		GemParticleManager gpm = GemParticleManager.instance;
		if(gpm)
		{
			foreach (Transform child in transform) {
				gpm.gemsToSparkle.Add (child);
			}
		}
	}
	
	/// <summary>
	/// Places the group for myTile, continuing the previous tile's row where possible. Returns
	/// false when the layout had to be forced to OnlyFlat, and true otherwise.
	/// </summary>
	public bool ShiftAsNecessary(Tile myTile, Tile prevTile)
	{
		bool doneThisFrame = true;

		// Starts from the tile's spawn point every time, so shifts never accumulate across
		// placements.
		transform.localPosition = myTile.originalRingPos;

		On();
		// ringOffset becomes the group's local height and is used as y by every position
		// assignment below.
		if(myTile.myTileSet == TileGenerator.TileSet.Roof)
		{
			ringOffset = GameValues.roofFloor + 0.5f;
		} else {
			ringOffset = GameValues.roadYardFloor + 0.3f;
		}

		float shiftAmount = 0.0f;
		// Random.Range with ints returns 0 to 99. With a ringBalance of 70, only 71 to 99 pass, a
		// 29% chance of a lateral shift. ToRoof tiles never shift.
		if(Random.Range(0, 100) > tileWeightMgr.ringBalance && myTile.currentType != Tile.TileType.ToRoof)
		{
			float jumpOffset;

			// Uses the generator's current tile set, not myTile's, for the distance: 0.7 on roofs
			// and 1.5 elsewhere, with equal chance of either side.
			if(tileGenerator.currentTileSet == TileGenerator.TileSet.Roof)
			{
				jumpOffset = 0.7f;
			} else {
				jumpOffset = JUMP_BASE_Y;
			}

			if( Random.value > 0.5f )
			{
				shiftAmount = -1.0f * jumpOffset;
			} else {
				shiftAmount = jumpOffset;
			}
		} else {
			shiftAmount = 0.0f;
		}

		if(prevTile != null)
		{
		    if (prevTile.ringGroup && prevTile.ringGroup.on) {
		        // A local z of ±0.5 (within 0.01) marks a row that runs along x; it keeps the previous
		        // row's lateral x. When the tiles face different ways, the side is mirrored unless
		        // that row was centred.
		        if(Mathf.Abs(Mathf.Abs(transform.localPosition.z) - 0.5f) < 0.01f)
		        {
		        	transform.localPosition = new Vector3(prevTile.ringGroup.transform.localPosition.x, 0.0f + ringOffset, myTile.originalRingPos.z);
					// Example: a previous group at x = 1.5 on a tile rotated 0, with this tile
					// rotated 90, gives x = -1.5. A previous x of 0.4 rounds to 0, so it keeps its
					// sign.
					if(Mathf.RoundToInt(prevTile.transform.rotation.eulerAngles.y) != Mathf.RoundToInt(myTile.transform.rotation.eulerAngles.y))
					{
						if(Mathf.RoundToInt(prevTile.ringGroup.transform.localPosition.x) != 0)
						{
							transform.localPosition = new Vector3(transform.localPosition.x * -1.0f, 0.0f + ringOffset, transform.localPosition.z);
						}
					}
		        }
		        // Applies the same rule to rows that keep the previous row's z. This test reads
		        // the x just written above, so a copied x of ±0.5 also triggers it.
		        if(Mathf.Abs(Mathf.Abs(transform.localPosition.x) - 0.5f) < 0.01f)
		        {
		        	transform.localPosition = new Vector3(myTile.originalRingPos.x, 0.0f + ringOffset, prevTile.ringGroup.transform.localPosition.z);
		        	if( Mathf.RoundToInt( prevTile.transform.rotation.eulerAngles.y) != Mathf.RoundToInt(myTile.transform.rotation.eulerAngles.y))
		        	{
		        		if( Mathf.RoundToInt(prevTile.ringGroup.transform.localPosition.z) != 0)
		        		{
		        			transform.localPosition = new Vector3(transform.localPosition.x, 0.0f + ringOffset, transform.localPosition.z*-1.0f);
		        		}
		        	}
		        }
		    } else if (prevTile.jumpRingGroup && prevTile.jumpRingGroup.on) {
		        if(Mathf.Abs(Mathf.Abs(transform.localPosition.z) - 0.5f) < 0.01f)
		        {
		        	transform.localPosition = new Vector3(prevTile.jumpRingGroup.transform.localPosition.x, 0.0f + ringOffset, myTile.originalRingPos.z);
					if(Mathf.RoundToInt(prevTile.transform.rotation.eulerAngles.y) != Mathf.RoundToInt(myTile.transform.rotation.eulerAngles.y))
					{
						if(Mathf.RoundToInt(prevTile.jumpRingGroup.transform.localPosition.x) != 0)
						{
							transform.localPosition = new Vector3(transform.localPosition.x * -1.0f, 0.0f + ringOffset, transform.localPosition.z);
						}
					}
		        }
		        if(Mathf.Abs(Mathf.Abs(transform.localPosition.x) - 0.5f) < 0.01f)
		        {
		        	transform.localPosition = new Vector3(myTile.originalRingPos.x, 0.0f + ringOffset, prevTile.jumpRingGroup.transform.localPosition.z);
		        	if( Mathf.RoundToInt( prevTile.transform.rotation.eulerAngles.y) != Mathf.RoundToInt(myTile.transform.rotation.eulerAngles.y))
		        	{
		        		if( Mathf.RoundToInt(prevTile.jumpRingGroup.transform.localPosition.z) != 0)
		        		{
		        			transform.localPosition = new Vector3(transform.localPosition.x, 0.0f + ringOffset, transform.localPosition.z*-1.0f);
		        		}
		        	}
		        }
		    } else {
		        // With no active group behind it, the row takes the random shift chosen above.
		        ApplyShift(myTile, shiftAmount);
		    }
		} else {
			// previous tile is null, just continue the shift
			ApplyShift (myTile, shiftAmount);
		}

		// Car and pit rows are still placed and valued, but they end up hidden.
		if(myTile.currentType == Tile.TileType.CarRow || myTile.currentType == Tile.TileType.PitRow)
		{
			Off();
		}

		if (myTile.accessory 
		    && myTile.myTileSet != TileGenerator.TileSet.Roof 
		    && myTile.currentType == Tile.TileType.StumbleSide)
		{
			// Distance is measured on the ground plane only, ignoring height.
			Vector2 accLoc = new Vector2(myTile.accessory.transform.position.x, myTile.accessory.transform.position.z);
			Vector2 ringLoc = new Vector2(transform.position.x, transform.position.z);
			if (Vector2.Distance(accLoc, ringLoc) > 0.7f)
			{
				/* we either need to move the ring or shift the accessory since it is too far away from it. */
				ApplyLayout(RingLayout.OnlyFlat);
				doneThisFrame = false;

			}
		}

		if (myTile.myBackYardFormat == Tile.BackYardTileFormat.start && ! myTile.fenceScript._enabled)
		{
			/* there are no fences so there cannot be rings off the level - modify the ring layout */
			ApplyLayout(RingLayout.OnlyFlat);
			doneThisFrame = false;
		}

	    // Values are rolled again on every placement, after any layout change.
	    RandomizeRingValue();
		return doneThisFrame;
	}

	/// <summary>
	/// Moves the row sideways along whichever axis is lateral: a row with |z| = 0.5 shifts in x,
	/// and a row with |x| = 0.5 shifts in z. Example: spawn x 0 with a shift of -1.5 gives x =
	/// -1.5.
	/// </summary>
	public void ApplyShift(Tile myTile, float shiftAmount)
	{
		if( Mathf.Abs( Mathf.Abs(transform.localPosition.z) - 0.5f) < 0.01f )
	    {
	        transform.localPosition = new Vector3(myTile.originalRingPos.x + shiftAmount, 0.0f + ringOffset, myTile.originalRingPos.z);
	    }
	    if( Mathf.Abs( Mathf.Abs(transform.localPosition.x) - 0.5f ) < 0.01f )
	    {
	        transform.localPosition = new Vector3(myTile.originalRingPos.x, 0.0f + ringOffset, myTile.originalRingPos.z + shiftAmount);
	    }
	}

    public void ApplyLayout(RingLayout layout)
    {
        if (layout == RingLayout.OnlyJump)
        {
            // Only y changes. Five rings give heights 1.5, 2.3, 3.1, 2.3 and 1.5, peaking in the
            // middle. A sixth would sit at 0.7, because (4 - i) goes negative.
            for(int i = 0; i < rings.Count; ++i)
            {
                /* highest 2 amounts */
                float yOffset = JUMP_BASE_Y;
                if (i <= 1)
                {
                    yOffset += (i * JUMP_INCR_Y);
                }
                else if (i >= 2)
                {
                    yOffset += ((4 - i) * JUMP_INCR_Y);
                }
                Ring ring = rings[i];
                Vector3 pos = ring.transform.localPosition;
                pos.y = yOffset;
                ring.transform.localPosition = pos;
            }
		} else {
            foreach (Ring ring in rings)
            {
                Vector3 pos = ring.transform.localPosition;
                pos.y = FLAT_Y;
                ring.transform.localPosition = pos;
            }
        }
    }

	/// <summary>
	/// Chooses each ring's tier from the triple-value upgrade level and the player's distance, then
	/// sets the ring's value, mesh and glow.
	/// </summary>
	public void RandomizeRingValue()
	{
	    if( player == null )
	    {
	        player = PlayerController.GetInstance;
	    }

	    // These are the default distance thresholds; the upgrade level below can override them.
	    int firstDistance = FetchSettings.GetInstance.GetSetting<int>(GameValues.INITIAL_DIST_TO_DOUBLE, new string[] {"powerupSettings", "initialDistanceToDouble"});
	    int secondDistance = FetchSettings.GetInstance.GetSetting<int>(GameValues.INITIAL_DIST_TO_TRIPLE, new string[] {"powerupSettings", "initialDistanceToTriple"});

	    
	    int stackLvl = InventoryManager.instance.GetItemCount(InventoryManager.UpgradeableType.TripleValueCoins);

	    // Levels 1 and 2 move only the silver threshold, to the upgrade value. Level 3 and above
	    // use the minimum-distance setting for silver and the upgrade value for gold. Example:
	    // level 2 with an upgrade value of 500.7 gives firstDistance 500 after truncation.
	    if (stackLvl != 0)
	    {
	        float upgradeBase = InventoryManager.instance.GetUpgradeValue(InventoryManager.UpgradeableType.TripleValueCoins);
	        if (stackLvl < 3)
	        {
	            firstDistance = (int)upgradeBase;
	        }
	        else
	        {
	            firstDistance = FetchSettings.GetInstance.GetSetting<int>(GameValues.MIN_DIST_TO_DOUBLE,new string[]{"powerupSettings", "minDistanceToDouble"});
	            secondDistance = (int)upgradeBase;
	        }
	    }

        // Read once per call and applied after the tier value is assigned, so it never compounds
        // across calls. The default of 1 leaves values unchanged.
        int ringGemMultiplier = KeychainPrefs.GetInt("SpinPrizeGemMultiplier.multiplier", 1);
        for (int i = 0; i < rings.Count; i++)
        {
            Ring ring = rings[i];
            ParticleSystem glowParticle = glowParticles[i];
            Mesh newMesh = null;
	        float randVal = Random.value;
	        if (stackLvl == 0)
	        {
	            //only bronze
	            ring._value = GameValues.BRONZE_VALUE;
                newMesh = bronze;
            }
            else if (stackLvl <= 2)
            {
                // Past firstDistance about half the rings turn silver; before it, all are bronze.
                if (randVal < 0.5f && player.Distance > firstDistance)
                {
                    ring._value = GameValues.SILVER_VALUE;
                    newMesh = silver;
                }
                else
                {
                    ring._value = GameValues.BRONZE_VALUE;
                    newMesh = bronze;
                }
            }
	        else
	        {
	            // Past secondDistance the split is roughly a third each, with gold taking randVal
	            // from 0.66 up, about 34%.
	            if (player.Distance > secondDistance)
	            {
	                if (randVal < 0.33f)
	                {
	                    ring._value = GameValues.BRONZE_VALUE;
                        newMesh = bronze;
                    }
	                else if (randVal < 0.66f)
	                {
	                    ring._value = GameValues.SILVER_VALUE;
                        newMesh = silver;
                    }
	                else
	                {
	                    ring._value = GameValues.GOLD_VALUE;
                        newMesh = gold;
                    }
	            }
	            else if (player.Distance > firstDistance)
	            {
	                if (randVal < 0.5f)
	                {
	                    ring._value = GameValues.SILVER_VALUE;
                        newMesh = silver;
                    }
	                else
	                {
	                    ring._value = GameValues.BRONZE_VALUE;
                        newMesh = bronze;
                    }
	            }
	            else
	            {
	                ring._value = GameValues.BRONZE_VALUE;
                    newMesh = bronze;
                }
	        }
	        
            glowParticle.Stop();
            // Meshes are compared by reference. If two tiers share one mesh asset, the earlier
            // branch wins, for example bronze over silver.
            if (newMesh == bronze)
	        {
	            glowParticle.startColor = bronzeCoinGlow;
	            glowParticle.startSize = 1.0f;
	        }
	        else if (newMesh == silver)
	        {
	            glowParticle.startColor = silverCoinGlow;
	            glowParticle.startSize = 1.1f;
	        }
	        else
	        {
	            glowParticle.startColor = goldCoinGlow;
	            glowParticle.startSize = 1.75f;
	        }
	        glowParticle.Play();
	        
            // double or half via settings
            ring._value *= ringGemMultiplier;
	        
	        (ring.transform.GetComponentInChildren(typeof(MeshFilter)) as MeshFilter).mesh = newMesh;
	    }
	}

	/// <summary>
	/// Returns a new array holding count copies of c; a count of 0 gives an empty array.
	/// </summary>
	private Color[] initColorArray(Color c, int count)
	{
        Color[] colorArr = new Color[count];
        for (int i = 0; i < count; i++)
        {
            colorArr[i] = c;
        }
        return colorArr;
    }
}
