using UnityEngine;
using System.Collections.Generic;

public class TilePoolManager : MonoBehaviour
{
    public List<Tile> roadPaths; //everything including left/right turns
    public List<Tile> roofPaths;  //everything including left/right turns
    public List<Tile> yardPaths; //everything including left/right turns
    public List<Tile> roadTerrain;
    public List<Tile> roofTerrain;
    public List<Tile> yardTerrain;
    public List<TileAccessory> roadAccessories;
    public List<TileAccessory> roofAccessories;
    public List<TileAccessory> yardAccessories;
    public RingGroup ringGroupPrefab;
    public List<RingGroup> ringGroups;
    private Transform poolGameObject;
    private Transform accessoryPoolGameObject;
    private Transform ringsPoolGameObject;
    private WeightingProfiler weightingProfiler;
    private static TilePoolManager myInstance;
    int objCount;//how many objects in the heirarchy have we made? 

    [HideInInspector]
    public Vector3 poolPosition = new Vector3(0, -100, 0); //position in the world that pool tiles lie underground at before coming into play
    [HideInInspector]
    public Dictionary<TileGenerator.TileSet, Dictionary<Tile.TileType, List<Tile>>> tileSetToPool = new Dictionary<TileGenerator.TileSet, Dictionary<Tile.TileType, List<Tile>>>();
    [HideInInspector]
    public Dictionary<string, List<Tile>> nameToTileDict = new Dictionary<string, List<Tile>>();
    [HideInInspector]
    public Dictionary<TileGenerator.TileSet, Dictionary<Tile.TileType, List<TileAccessory>>> tileSetToAccessoryPool = new Dictionary<TileGenerator.TileSet, Dictionary<Tile.TileType, List<TileAccessory>>>();
    [HideInInspector]
    Dictionary<TileGenerator.TileSet, Dictionary<Tile.TileType, List<TileAccessory>>> tileSetToAccessoryUsed = new Dictionary<TileGenerator.TileSet, Dictionary<Tile.TileType, List<TileAccessory>>>();
    [HideInInspector]
    public int fatGuyTimer = 50; //universal, pool-wide tile counter indicating how long it's been since a fat guy last showed imma

    /// <summary>
    /// Set in Awake, so it is null for any caller that runs before this object has woken up.
    /// </summary>
    public static TilePoolManager GetInstance
    {
        get
        {
            return myInstance;
        }
    }

    void Awake()
    {
        myInstance = this;
    }

    void Start()
    {
        if (!poolGameObject)
        {
            poolGameObject = ObjectFinder.mapping[ObjectFinder.ObjectName.Pool].transform;
        }
        
        weightingProfiler = WeightingProfiler.instance;
        // The setting overrides the inspector default, falling back to 50.
        fatGuyTimer = FetchSettings.GetInstance.GetSetting<int>(50, "fatGuyTimer");
    }

    WeightingProfiler GetWeightingProfiler()
    {
        if (weightingProfiler == null)
        {
            weightingProfiler = WeightingProfiler.instance;
        }
        return weightingProfiler;
    }

    Transform GetPoolGameObj()
    {
        if (!poolGameObject)
        {
            poolGameObject = ObjectFinder.mapping[ObjectFinder.ObjectName.Pool].transform;
        }
        return poolGameObject;
    }

    Transform GetAccessoryPoolGameObj()
    {
        if (!accessoryPoolGameObject)
        {
           accessoryPoolGameObject = ObjectFinder.mapping[ObjectFinder.ObjectName.AccessoryPool].transform;
        }
        return accessoryPoolGameObject;
    }

    public void InitializePools(TileGenerator gen)
    {
        //add all king arthur paths to the pool
        AddTilesToPool(this.roadPaths, TileGenerator.TileSet.Road);
        AddTilesToPool(this.roofPaths, TileGenerator.TileSet.Roof);
        AddTilesToPool(this.yardPaths, TileGenerator.TileSet.Yard);

        //add all terrain (non-path) tiles to the pool
        AddTilesToPool(this.roadTerrain, TileGenerator.TileSet.RoadTerrain);
        AddTilesToPool(this.roofTerrain, TileGenerator.TileSet.RoofTerrain);
        AddTilesToPool(this.yardTerrain, TileGenerator.TileSet.YardTerrain);


        //add all king arthur accessories to the pool
        AddAccessoriesToPool(this.roadAccessories, TileGenerator.TileSet.Road);
        AddAccessoriesToPool(this.roofAccessories, TileGenerator.TileSet.Roof);
        AddAccessoriesToPool(this.yardAccessories, TileGenerator.TileSet.Yard);

        //add all the food rings
        AddRingGroupsToPool();
    }

    void AddTilesToPool(List<Tile> tilePrefabs, TileGenerator.TileSet tileSet)
    {
        if (!this.tileSetToPool.ContainsKey(tileSet))
        {
            this.tileSetToPool.Add(tileSet, new Dictionary<Tile.TileType, List<Tile>>());
        }
        
        for (int i = 0; i < tilePrefabs.Count; i++)
        {
            if (tilePrefabs[i] == null)
            {
                UtilScript.LogError("Tile pool for tileset " + tileSet + " is missing a prefab");
            }
            else
            {
                // numberToAddToPool is read from the prefab, so each listed prefab is copied that
                // many times; listing the same prefab twice doubles its copies.
                Tile tilePrefab = tilePrefabs[i].gameObject.GetComponent<Tile>();
                for (int j = 0; j < tilePrefab.numberToAddToPool; j++)
                {
                    this.AddPoolObject(tilePrefabs[i].gameObject, tileSet);
                }
            }
        }
    }

    void AddAccessoriesToPool(List<TileAccessory> accessoryPrefabs, TileGenerator.TileSet tileSet)
    {
        if (!tileSetToAccessoryPool.ContainsKey(tileSet))
        {
            tileSetToAccessoryPool.Add(tileSet, new Dictionary<Tile.TileType, List<TileAccessory>>());
            tileSetToAccessoryUsed.Add(tileSet, new Dictionary<Tile.TileType, List<TileAccessory>>());
        }

        for (int i = 0; i < accessoryPrefabs.Count; i++)
        {

            if (accessoryPrefabs[i] == null)
            {
                UtilScript.LogError("Accessory pool for tileset " + tileSet + " is missing a prefab");
            }
            else
            {
                TileAccessory accessoryPrefab = accessoryPrefabs[i].gameObject.GetComponent<TileAccessory>();
                for (int j = 0; j < accessoryPrefab.numberToPool; j++)
                {
                    objCount++;
                    // Every copy starts at poolPosition, below the play area, and keeps the prefab
                    // name so name lookups and the Beehive check work.
                    GameObject newObj = (GameObject)Object.Instantiate(accessoryPrefab.gameObject, poolPosition, Quaternion.identity);
                    newObj.name = accessoryPrefab.name;
                    TileAccessory newTileAccessory = newObj.GetComponent<TileAccessory>();

                    newTileAccessory.transform.parent = this.GetAccessoryPoolGameObj();
                    newTileAccessory.transform.position = poolPosition;

                    ResetPhysicsObject resetObj = newTileAccessory.GetComponentInChildren<ResetPhysicsObject>();
                    if (resetObj != null)
                    {
                        newTileAccessory.physicsObjects = true;
                    }

                    //add rigidbodies and colliders to the main thing
                    Rigidbody[] myRidBods = newTileAccessory.GetComponentsInChildren<Rigidbody>();
                    Collider[] myColliders = newTileAccessory.GetComponentsInChildren<Collider>();


                    foreach (Rigidbody ridBod in myRidBods)
                    {
                        // Bodies are made kinematic with no gravity while pooled, so props do not
                        // fall or drift before they are placed.
                        ridBod.isKinematic = true;
                        ridBod.useGravity = false;
                        newTileAccessory.rigidBodies.Add(ridBod);

                    }

                    foreach (Collider col in myColliders)
                    {
                        // Colliders start disabled; colliders tagged PoolGuy are disabled too but
                        // are left out of the list, so they are not switched again later.
                        col.enabled = false;

                        //add every collider except the queue object (which just does the square play animation)
                        if (!col.CompareTag("PoolGuy"))
                            newTileAccessory.colliders.Add(col);
                    }

                    // The accessory is filed under the tile type it declares, not the list it came
                    // from, so one list can fill several type buckets.
                    if (!tileSetToAccessoryPool[tileSet].ContainsKey(newTileAccessory.goesOnTileType))
                    {
                        tileSetToAccessoryPool[tileSet].Add(newTileAccessory.goesOnTileType, new List<TileAccessory>());
                        tileSetToAccessoryUsed[tileSet].Add(newTileAccessory.goesOnTileType, new List<TileAccessory>());
                    }
                    tileSetToAccessoryPool[tileSet][newTileAccessory.goesOnTileType].Add(newTileAccessory);
                }
            }
        }
    }

    void AddRingGroupsToPool()
    {
        // Exactly nine ring groups are made at start and more are never added, so
        // GetRingGroupFromPool returns null once all are on.
        ringGroups = new List<RingGroup>(9); //always add 9 to pool
        for (int i = 0; i < 9; i++)
        {
            RingGroup newRingGroup = UnityEngine.Object.Instantiate(ringGroupPrefab, Vector3.zero, Quaternion.identity) as RingGroup;
            newRingGroup.transform.parent = GetAccessoryPoolGameObj();
            newRingGroup.transform.localPosition = Vector3.zero;
            newRingGroup.Off();
            ringGroups.Add(newRingGroup);
        }
    }
    
    public void AddPoolObject(GameObject tilePrefab, TileGenerator.TileSet tileSet)
    {
        //create a new pool object
        objCount++;
        GameObject newObj = (GameObject)Object.Instantiate(tilePrefab, poolPosition, Quaternion.identity);
        newObj.name = tilePrefab.name;
        Tile newTile = newObj.GetComponent<Tile>();

        ResetPhysicsObject resetObj = newObj.GetComponentInChildren<ResetPhysicsObject>();
        if (resetObj != null)
        {
            newTile.physicsObjects = true;
        }

        //add rigidbodies and colliders to the main thing
        Rigidbody[] myRidBods = newObj.GetComponentsInChildren<Rigidbody>();
        Collider[] myColliders = newObj.GetComponentsInChildren<Collider>();


        foreach (Rigidbody ridBod in myRidBods)
        {
			// Unlike accessories, tile bodies are only collected here; PutTileInPool, called next,
			// makes them kinematic but leaves gravity untouched.
			newTile.rigidBodies.Add(ridBod);
        }

        foreach (Collider col in myColliders)
        {
            col.enabled = false;

            //add every collider except the queue object (which just does the square play animation)
            if (!col.gameObject.CompareTag("PoolGuy"))
            {
                newTile.colliders.Add(col);
            }
        }

        //put it away in pool
        this.PutTileInPool(newTile);

        //explicitly create a list for this type of pool if it doesn't exist, no need to explicitly have a list for everything in the tilepoolmanager
        if (!tileSetToPool[tileSet].ContainsKey(newTile.myType))
			tileSetToPool[tileSet].Add(newTile.myType, new List<Tile>());
        
        //add it to the name to tile dictionary, for looking up specific tiles, like the tutorial ones
        if (!nameToTileDict.ContainsKey(newObj.name))
        {
            nameToTileDict.Add(newObj.name, new List<Tile>());
        }
        nameToTileDict[newObj.name].Add(newTile);

        //add it to the tile set and type dictionary
        tileSetToPool[tileSet][newTile.myType].Add(newTile);
    }

    void PutAccessoryBackInPool(TileAccessory accessory)
    {

        accessory.SetIsInPool(true);
        accessory.transform.parent = GetAccessoryPoolGameObj();
        accessory.transform.position = this.poolPosition;

        if (accessory.physicsObjects)
        {
            accessory.GetComponentInChildren<ResetPhysicsObject>().Reset();
        }

        foreach (Rigidbody body in accessory.rigidBodies)
        {
            body.isKinematic = true;
            body.useGravity = false;
        }
        foreach (Collider col in accessory.colliders)
        {
            col.enabled = false;
        }

    }

    void PutTileInPool(Tile target)
    {
        // Turn tiles keep their counter through a recycle.
        if (!target.turn)
        {
            //dont do the counter on special tiles, that would fuck with our timing
            target.tCounter = 0;
        }
        if (target.myType == Tile.TileType.PitRow)
        {
            target.continuePit = true;
        }
        //reset his parent, position, etc.    

        target.transform.parent = GetPoolGameObj();
        target.transform.position = poolPosition;
        target.available = true;
        target.playerAlreadyTurned = false;

        // Only tiles lent out under a changed type have their accessory and obstacle flags
        // cleared; Straight tiles always lose the obstacle flag next.
        if (target.currentType != target.myType)
        {
            target.needsAccessoryAdded = target.obstacle = false;
            target.currentType = target.myType;
        }

        if (target.myType == Tile.TileType.Straight)
        {
            target.obstacle = false;
        }

        if (target.ringGroup)
        {
            PutRingGroupBackInPool(target.ringGroup);
            target.ringGroup = null;
        }
        if (target.jumpRingGroup)
        {
            PutRingGroupBackInPool(target.jumpRingGroup);
            target.jumpRingGroup = null;
        }

        if (target.physicsObjects)
        {
            target.GetComponentInChildren<ResetPhysicsObject>().Reset();
        }

        foreach (Rigidbody body in target.rigidBodies)
        {
            body.isKinematic = true;
		}

        foreach (Collider col in target.colliders)
        {
            col.enabled = false;
        }

        if (target.billboardSprite)
        {
            target.billboardSprite.Off();
        }

        // Renderers go off last, after the rings, physics and billboard are reset.
        target.Renderers(false);
    }

    //same as put in pool but it takes note of the angle it is currently at, and globally places renderers off too
    public void ResetTile(Tile target, TileGenerator tileGen)
    {
        int yAngle;
        Vector3 eulerAngle = target.transform.eulerAngles;
        yAngle = (int)eulerAngle.y;
        target.playerAlreadyTurned = false;
        //need to reset the tile back to it's default angle
        if (yAngle == GameValues.tileLeft)
        {
            tileGen.RotateTile(target, TileGenerator.Direction.L, 90);
        }
        else if (yAngle == GameValues.tileTop)
        {
            tileGen.RotateTile(target, TileGenerator.Direction.F, 180);
        }
        else if (yAngle == GameValues.tileRight)
        {
            tileGen.RotateTile(target, TileGenerator.Direction.R, 270);
        }

        if (target.accessory)
        {
            //when we are recycling tiles auntie (don't do this for truck - pls don't do this at all)
            if (target.fatGuy != null && target.fatGuy.myType != FatGuyScript.FatGuyType.Truck && target.fatGuy.myType != FatGuyScript.FatGuyType.Manhole && target.fatGuy != null)
            {
                target.fatGuy.Renderers(false);
                target.fatGuy = null;
            }
            PutAccessoryBackInPool(target.accessory);
            target.accessory = null;
        }

        if (target.currentType != target.myType)
        {
            target.needsAccessoryAdded = target.obstacle = false;
            target.currentType = target.myType;
            target.slideCollider = null;
            target.obstacle = false;
        }

        //you need this here in case the generator can't find a slide in the right tileset and sets it to a straight tile, unless you wanna make more slide tiles or idk a thing which shouldnt be to hard
        if (target.myType != Tile.TileType.SlideAvoidDeath && target.myType != Tile.TileType.JumpSlideAvoidDeath)
        {
            target.slide = false;
        }

        target.continuePit = false;

        if (target.currentPowerUp)
        {
            target.currentPowerUp.RemoveFromScene(target);
        }
        //might not have to do this check by here, see what is faster
        if (target.blockingObject != null && !target.permanentBlockingObject)
        {
            target.blockingObject = null;
        }

        // Puts the tile back into its set and type list before resetting it; the list is keyed by
        // myType, so a tile lent out under another currentType still returns to its own list.
        tileSetToPool[target.myTileSet][target.myType].Add(target);
        this.PutTileInPool(target);
    }
    
    public TileAccessory GetAccessoryFromPool(TileGenerator.TileSet tileSet, Tile.TileType tileType, string accessoryName = "")
    {
        if (!tileSetToAccessoryPool.ContainsKey(tileSet)
            || !tileSetToAccessoryPool[tileSet].ContainsKey(tileType))
        {
            return null;
        }

        // When every accessory of this set and type has been handed out, the used list is poured
        // back into the pool and cleared, so accessories are reused in a cycle and never created
        // on demand.
        if (tileSetToAccessoryPool[tileSet][tileType].Count <= 0)
        {
            tileSetToAccessoryPool[tileSet][tileType].AddRange(tileSetToAccessoryUsed[tileSet][tileType]);
            tileSetToAccessoryUsed[tileSet][tileType].Clear();
        }
        if (tileSetToAccessoryPool[tileSet][tileType].Count > 0)
        {
            //if we selected a specific accessory, search and return that one
            if (accessoryName != string.Empty)
            {
                //search for that accessory (because this is used to change specific tile types for the first instances of the game).
                foreach (TileAccessory accessory in tileSetToAccessoryPool[tileSet][tileType])
                {
                    // A name match alone is not enough; the accessory must also still be flagged
                    // as in the pool, because handed-out accessories stay in the lists and the
                    // flag marks which are free.
                    if (accessory.name.Contains(accessoryName) && accessory.GetIsInPool())
                    {
                        return RemoveFromPool(accessory, tileSet, tileType);
                    }
                }
                //didn't find.. so better check in the list of used accessories
                foreach (TileAccessory accessory in tileSetToAccessoryUsed[tileSet][tileType])
                {
                    if (accessory.name.Contains(accessoryName) && accessory.GetIsInPool())
                    {
                        // Passes fromUsed so the accessory is not moved between lists again; it
                        // only has its in-pool flag cleared and stays in the used list.
                        return RemoveFromPool(accessory, tileSet, tileType, true);
                    }
                }
                UtilScript.LogError("Could not find the accessory we were searching for - " + accessoryName);
                return null;
            }

            //select a random index for the accessory
            int index = Random.Range(0, tileSetToAccessoryPool[tileSet][tileType].Count);
            TileAccessory candidate = tileSetToAccessoryPool[tileSet][tileType][index];
            // The random pick can land on an accessory that is flagged as out of the pool, so the
            // flag is checked and the code falls back to the first free one in list order.
            if (candidate.GetIsInPool())
            {
                //this has the exception of only allowing 1 beehive at one time
                if (candidate.name.Contains("Beehive"))
                {
                    // Returns null rather than trying another accessory, so this tile gets no
                    // accessory at all while the player has a beehive.
                    if (PlayerController.GetInstance.beehiveHead)
                    {
                        return null;
                    }
                }
                return RemoveFromPool(candidate, tileSet, tileType);
            }

            //if our random index was a bust return the first acessory in the list
            else
            {
                for (int i = 0; i < tileSetToAccessoryPool[tileSet][tileType].Count; i++)
                {
                    if (tileSetToAccessoryPool[tileSet][tileType][i].GetIsInPool())
                    {
                        candidate = tileSetToAccessoryPool[tileSet][tileType][i];

                        //this has the exception of only allowing 1 beehive at one time
                        if (candidate.name.Contains("Beehive"))
                        {
                            if (PlayerController.GetInstance.beehiveHead)
                            {
                                return null;
                            }
                        }

                        return RemoveFromPool(candidate, tileSet, tileType);
                    }
                }
            }
        }

        //no accessory found, so return empty handed
        return null;
    }

    TileAccessory RemoveFromPool(TileAccessory toRemove, TileGenerator.TileSet tileSet, Tile.TileType tileType, bool fromUsed = false)
    {
        // Moves the accessory from the pool list to the used list so later random picks in
        // GetAccessoryFromPool skip it until the pool runs dry and the lists are swapped back.
        if (!fromUsed)
        {
            tileSetToAccessoryPool[tileSet][tileType].Remove(toRemove);
            tileSetToAccessoryUsed[tileSet][tileType].Add(toRemove);
        }
        toRemove.SetIsInPool(false);
        return toRemove;
    }

    Tile GetTileFromPool(TileGenerator.TileSet tileSet, Tile.TileType tileType)
    {
        // Every non-terrain tile handed out counts down the pool-wide timer, even when the request
        // ends up returning null.
        if (tileType != Tile.TileType.TerrainTile)
            fatGuyTimer--;

        //we're going to have to redefine this cause we cant have kids tipping over on ai hell
        //so during different times of the game we might want to define different convert dicts


        //define our passed in variables so this won't change anything outside of itself
        Tile.TileType requestedType = tileType;

        //keep the straight tiles for road/yard, convert to stumble center if its a roof though
        //this is dependent on the first 66% of the game, so we cannot have a game with only 1 tile anymore

        //now do our replacements
        //check road
        //keep jumplean
        if (tileSet == TileGenerator.TileSet.Road)
        {
            // Road turns these types into plain Straight tiles; JumpLeanAvoidDeath is kept in
            // about two out of three requests and changed to Straight in the rest.
            if (tileType == Tile.TileType.StumbleCenter || tileType == Tile.TileType.CarRow || tileType == Tile.TileType.FastTurn || tileType == Tile.TileType.StumbleSide)
                tileType = Tile.TileType.Straight;

            else if (tileType == Tile.TileType.JumpLeanAvoidDeath &&
                                tileSet == TileGenerator.TileSet.Road &&
                                UnityEngine.Random.value > 0.66)
            {
                        tileType = Tile.TileType.Straight;
            }
        }

        //roof
        else if (tileSet == TileGenerator.TileSet.Roof)
        {
            if (tileType == Tile.TileType.JumpSlideAvoidDeath || tileType == Tile.TileType.SlideAvoidDeath || tileType == Tile.TileType.StumbleCenter)
                tileType = Tile.TileType.Straight;
        }

        //yard
        else if (tileSet == TileGenerator.TileSet.Yard)
        {
            if (tileType == Tile.TileType.JumpSlideAvoidDeath || tileType == Tile.TileType.JumpLeanAvoidDeath || tileType == Tile.TileType.StumbleCenter || tileType == Tile.TileType.JumpAvoidDeath || tileType == Tile.TileType.StumbleSide || tileType == Tile.TileType.SlideAvoidDeath)
                tileType = Tile.TileType.Straight;
        }

        //end special tile checks


        //make sure we have this tile in the pool
        if (!tileSetToPool.ContainsKey(tileSet) || !tileSetToPool[tileSet].ContainsKey(tileType))
        {
            return null;
        }

        if (tileSetToPool[tileSet][tileType].Count > 0)
        {
            //select random index in list
            int index = UnityEngine.Random.Range(0, tileSetToPool[tileSet][tileType].Count);

            //grab tile at that index
            Tile finalTile = tileSetToPool[tileSet][tileType][index];

            // Removing the tile from its list is what marks it as taken here; ResetTile adds it
            // back when it is recycled.
            tileSetToPool[tileSet][tileType].Remove(finalTile);

            //our fat guys and custom level tiles are trying to pass in their special types which only tiles in our gamespace should have, set appropriately and take the tile out of the pool

            //if the 2 types are different, than we did not pass in a special type such as  Hurdle, FatGuy, Custom etc.., do backfilling
            //but if they are the same, check if we passed in a Regular Tile type or a special type
            if (tileType != requestedType || (tileType != Tile.TileType.Exclude && tileSet == TileGenerator.TileSet.Yard))
            {
                //else we are passing in a special tile to be added, kick off the accessory adding logic
                if (requestedType != Tile.TileType.FastTurn && requestedType != Tile.TileType.Turn)
                {
                    finalTile.needsAccessoryAdded = true;
                }

                if (requestedType == Tile.TileType.CarRow)
                    finalTile.continuePit = true;

                if (requestedType == Tile.TileType.SlideAvoidDeath || requestedType == Tile.TileType.JumpSlideAvoidDeath)
                    finalTile.slide = true;

                finalTile.obstacle = true;
                // currentType keeps the type that was asked for while myType stays the pool type;
                // PutTileInPool and ResetTile use the difference to undo these flags.
                finalTile.currentType = requestedType;
            }
            return finalTile;
        }
        else
        {
            return null;
        }
    }

    //target name is only needed when looking up a specific tile
    public Tile GetTileFromPool(Vector3 newLocation, TileGenerator.TileSet currentTileSet, bool prevTileWasObstacle = false, Tile.TileFormat type = Tile.TileFormat.any, string targetName = "", bool allowTurns = true, bool prevTileStumble = false)
    {
        int counter = 0; //initialized to clear inner if statement the first time
        Tile.BuildInfo buildInfo;
        Tile newTile = null;

        //_______ THE TILE SET CHOOSER
        //you aren't grabbing a terrain type, you are selecting from a path set
        while (newTile == null)
        {
            // Gives up after about a hundred failed attempts and falls through to the backfill
            // below.
            if (counter++ > 100)
                break; //INFINITE LOOP TERMINATION BLOCK

            if (type == Tile.TileFormat.terrain)
            {
                TileGenerator.TileSet set = TileGenerator.TileSet.RoadTerrain;
                if (currentTileSet == TileGenerator.TileSet.Road)
                    set = TileGenerator.TileSet.RoadTerrain;
                else if (currentTileSet == TileGenerator.TileSet.Roof)
                    set = TileGenerator.TileSet.RoofTerrain;
                else
                    set = TileGenerator.TileSet.YardTerrain;

                newTile = GetTileFromPool(set, Tile.TileType.TerrainTile);

            }

            else if (type == Tile.TileFormat.any)
            {
                buildInfo = TileWeightManager.GetTile(currentTileSet, Tile.TileFormat.any, allowTurns);

                //grab from pool
                Tile tile = GetTileFromPool(buildInfo._tileSet, buildInfo._type);

                if (tile != null)
                {
                    newTile = tile;
                }
                else
                {
                    UtilScript.LogError("Couldn't find available tile of type " + buildInfo._type + ", we'll keep looking");
                }
            }


            else if (type == Tile.TileFormat.specific)
            {
                //prepare for an unholy amalgamation of colons and semicolons
                for (int i = 0; i < nameToTileDict[targetName].Count; i++)
                {
                    //find an avaliable tile
                    if (nameToTileDict[targetName][i].available)
                    {
                        newTile = nameToTileDict[targetName][i];
                        // Specific tiles are taken by name, so they must also be removed from the
                        // set and type list here or a random request could hand out the same tile
                        // again.
                        tileSetToPool[newTile.myTileSet][newTile.myType].Remove(newTile);
                        break;
                    }
                }
                if (newTile == null)
                {
                    {
                        UtilScript.LogError("Oh shit, specific tile could not be found, guess we'll loop till one comes available");
                    }
                }
            }

            else
            {
                //if new tile is not a terrain block or a queue spot, do the logic

                //snag us a new tile from the weight manager, passing in whether the previous tile was an obstacle
                //so the weight manager can decide what the following tile should be.
                buildInfo = TileWeightManager.GetTile(currentTileSet, type, allowTurns, prevTileWasObstacle);

                //grab from pool
                Tile tile = GetTileFromPool(buildInfo._tileSet, buildInfo._type);
                if (tile != null)
                {
                    newTile = tile;
                    // Leaves the loop straight away; the other branches end the loop through the
                    // newTile null check.
                    break;
                }
                else
                {
                    UtilScript.LogError("Couldn't find tile of type " + buildInfo._type + " in pool of inactive");
                }
            }
        }

        //this is very hasty programming
        if (newTile == null)
        {
            UtilScript.LogError("Oh oh, couldn't find a tile we needed (" + type + ", name = " + targetName + "), backfilling with anything we can finda");
            // Retries once with the any format, unless that was the format that just failed; then
            // there is no tile to give.
            Tile backupTile = type == Tile.TileFormat.any ? null : GetTileFromPool(newLocation, currentTileSet, prevTileWasObstacle, Tile.TileFormat.any, string.Empty);
            UtilScript.LogError("Got backup tile: " + backupTile);
            if (backupTile)
            {
                UtilScript.LogError("   backup tile is: " + backupTile.myType);
            }
            return backupTile;
        }

        // ____________ THE TILE DECORATION CHOOSING WORKFLOW
        //if the tile had to have an accessory on it for the workflow, fetch it now
        if (newTile.needsAccessoryAdded)
        {
            //check whether this path allows us to have accessories on it or not, important for preventing 2 obstacles in a row, which would suck
            //already already have trees on the ground so we don't need accessories
            if (!prevTileWasObstacle || (newTile.currentType == Tile.TileType.StumbleSide && newTile.myTileSet == TileGenerator.TileSet.Road && !prevTileStumble))
            {
                TileAccessory accessory = GetAccessoryFromPool(currentTileSet, newTile.currentType);

                //give the tile an accessory
                if (accessory != null)
                {
                    AddAccessoryToTile(newTile, accessory);
                }
                else
                {
                    //couldn't find an accessory for our tile, so this will happen when the set is changed - such as what happens in the tutorial, so change back to regular straight tile
					UtilScript.LogError("Accessory not found for set " + currentTileSet + " and type " + newTile.currentType);
                    //change the pit row back into what it is, so the pit row doesn't keep going
                    if (newTile.currentType == Tile.TileType.CarRow || newTile.currentType == Tile.TileType.PitRow)
                        newTile.continuePit = false;
                    newTile.currentType = Tile.TileType.Straight;
                    //bypass this straight tile directly into the ring adding part which was redundant before
                }
            }
        }


        // _________THE TILE ACTIVATION PART

        //give it it's new location
        newTile.transform.position = newLocation;
        // Clearing available lets the specific-name lookup skip this tile until PutTileInPool sets
        // it again.
        newTile.available = false;

        //activate the ring group if the tile has one
        if (newTile.ringGroup)
        {
            newTile.ringGroup.On();
        }

        //turn on all the renderers if the scenery object has no children, else we want them at 0 alpha to begin with
        if (newTile.sceneryObjects.Count > 0)
        {
            newTile.Smush();
        }
        else
        {
            newTile.Renderers(true);
        }

        return newTile;
    }

    public void AddAccessoryToTile(Tile target, TileAccessory accessory)
    {
        //get this out of the pool
        accessory.transform.parent = target.transform;

        //set our tile's slide collider to the traversable object, only if it's a traversable object
        if (accessory.slideCollider != null)
        {
            target.blockingObject = accessory.transform;
            target.slideCollider = accessory.slideCollider;
        }

        // Picks one of the accessory's preset local positions at random; an empty
        // possiblePlacements list makes this index throw.
        Vector3 pos = accessory.possiblePlacements[UnityEngine.Random.Range(0, accessory.possiblePlacements.Count)];
        accessory.transform.localPosition = pos;

        target.accessory = accessory;

        //if it has a fat guy than set that straight to it too
        if (accessory.fatGuy != null)
        {
            target.fatGuy = accessory.fatGuy;
            // The fat guy's animation reset runs as a coroutine on this manager, so it stops if
            // this object is disabled.
            StartCoroutine(target.fatGuy.ResetAnimation());
        }
    }

    public void PutRingGroupBackInPool(RingGroup ringGroup)
    {
        // Tiles with no ring group are handed in as null, and this call is then ignored.
        if (!ringGroup) return;

        ringGroup.Off();
        ringGroup.transform.parent = GetAccessoryPoolGameObj();
        ringGroup.transform.localPosition = Vector3.zero;
    }

    public RingGroup GetRingGroupFromPool()
    {
        for (int i = 0; i < ringGroups.Count; i++)
        {
            // The on flag decides which ring group is free; all nine can be in use, and then this
            // returns null.
            if (!ringGroups[i].on)
            {
                return ringGroups[i];
            }
        }
        return null;
    }
}
