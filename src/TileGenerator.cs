using UnityEngine;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// The endless track. Tiles are squares of tileLength whose transform sits at their centre on the
/// road's ground; the track starts at trackOrigin heading +z. A tile is taken from TilePoolManager
/// at the exit of the last one and turned to the track's heading; a turn tile turns the heading a
/// quarter to the side it opens on (exitLeft / exitRight as the prefab lies, runner entering from
/// the back) and gets a terrain tile in the closed way ahead. tilesAhead tiles are kept in front of
/// the runner and tilesBehind behind; older ones go back to the pool. ToRoof, ToYard and ToFrontYard
/// tiles switch the set the following tiles come from.
/// </summary>
public class TileGenerator : MonoBehaviour
{
	public enum Direction { F, L, R }

	public enum TileSet { Road, Normal = Road, RoadTerrain, Roof, RoofTerrain, Yard, YardTerrain }

	public float tileLength = 20f;
	public Vector3 trackOrigin = new Vector3(0f, -1.5f, 0f);
	public int tilesAhead = 5;
	public int tilesBehind = 1;
	/// <summary>
	/// Tiles laid between two turns at least, so the track never runs back into itself.
	/// </summary>
	public int minTilesBetweenTurns = 2;
	/// <summary>
	/// Run tiles laid between one power-up ending and the next being put out.
	/// </summary>
	public int powerupSpacing = 15;
	/// <summary>
	/// Names of the tutorial's tile prefabs, laid in this order from the start of a tutorial run.
	/// </summary>
	public string[] tutorialTiles = new string[0];
	public float tombstoneSideOffset = 2.5f;

	[HideInInspector]
	public Tile currentTile;
	[HideInInspector]
	public Tile nextTile;
	[HideInInspector]
	public Vector3 currentTileCenter;
	/// <summary>
	/// The set the runner is in; while a tile is being laid, the set it is laid from.
	/// </summary>
	[HideInInspector]
	public TileSet currentTileSet = TileSet.Road;
	/// <summary>
	/// While above zero, each tile laid is a straight and takes one off.
	/// </summary>
	[HideInInspector]
	public float forceStraights;
	[HideInInspector]
	public int powerupCounter;
	[HideInInspector]
	public bool startGame;
	/// <summary>
	/// Random tiles are laid only while on; otherwise the track goes on in plain straights.
	/// </summary>
	[HideInInspector]
	public bool tileGeneratorOn = true;
	[HideInInspector]
	public bool tutorial;
	[HideInInspector]
	public Transform poolGameObject;
	[HideInInspector]
	public Vector3 poolPosition = new Vector3(0, -100, 0);
	public Transform secondTileLocation;
	public Tombstone tombstone;
	[HideInInspector]
	public string tombstoneName;
	/// <summary>
	/// Holds the tutorial tiles' triggers: the tile pool unless the scene names another object.
	/// </summary>
	public GameObject tutorialTriggers;
	[HideInInspector]
	public TutorialTriggerMessage[] tutorialTriggerArray = new TutorialTriggerMessage[0];

	private class TrackPiece
	{
		public Tile tile;
		public int serial;
		public int yaw;
		public List<Tile> terrain = new List<Tile>();
	}

	private static TileGenerator myInstance;
	private TilePoolManager tilePoolManager;
	private PlayerController player;
	private List<TrackPiece> track = new List<TrackPiece>();
	private int headingYaw;
	private Vector3 nextCenter;
	private TileSet layingSet = TileSet.Road;
	private int tilesSinceTurn;
	private int laidCount;
	private Queue<string> tutorialQueue = new Queue<string>();
	private bool tutorialOnTrack;
	private int tutorialEndSerial;
	private Tile tombstoneTile;
	private Dictionary<TileSet, List<AudioClip>> tileSetLines = new Dictionary<TileSet, List<AudioClip>>();

	public static TileGenerator GetInstance
	{
		get
		{
			if (myInstance == null)
			{
				myInstance = (TileGenerator)FindObjectOfType(typeof(TileGenerator));
			}
			return myInstance;
		}
	}

	void Awake()
	{
		myInstance = this;
		if (secondTileLocation == null)
		{
			secondTileLocation = new GameObject("secondTileLocation").transform;
			secondTileLocation.parent = transform;
		}
		secondTileLocation.position = trackOrigin + Heading(0) * tileLength;
	}

	void Start()
	{
		tilePoolManager = TilePoolManager.GetInstance;
		player = PlayerController.GetInstance;
		poolPosition = tilePoolManager.poolPosition;
		if (ObjectFinder.mapping.ContainsKey(ObjectFinder.ObjectName.Pool))
		{
			poolGameObject = ObjectFinder.mapping[ObjectFinder.ObjectName.Pool].transform;
		}
		else
		{
			UtilScript.LogError("No tile pool object in the scene, pooling under the tile generator");
			poolGameObject = transform;
		}
		if (tutorialTriggers == null)
		{
			tutorialTriggers = poolGameObject.gameObject;
		}

		tilePoolManager.InitializePools(this);
		Init();
	}

	void FixedUpdate()
	{
		if (track.Count == 0 || player == null)
		{
			return;
		}
		FollowRunner();
		ExtendTrack();
		TrimTrack();
	}

	/// <summary>
	/// Gives every tile back and lays the track again from its origin: the tutorial's tiles first
	/// on a tutorial run. In the menu the runner jogs on plain road.
	/// </summary>
	public void Init()
	{
		if (tilePoolManager == null)
		{
			return;
		}
		ClearTrack();
		StartTrack(tutorial && !AtMenu() ? 0 : -1);
	}

	static bool AtMenu()
	{
		GameHud gameHud = GameHud.GetInstance;
		return gameHud == null || gameHud.openingAnimation == null || gameHud.openingAnimation.atMenu;
	}

	/// <summary>
	/// After a failed tutorial attempt: the track is laid again so that the tutorial tile numbered
	/// lastTutorialState is the second one, where the runner is put back.
	/// </summary>
	public void TutorialReset(int lastTutorialState)
	{
		ClearTrack();
		StartTrack(Mathf.Max(0, lastTutorialState - 1));
	}

	void ClearTrack()
	{
		LiftTombstone();
		foreach (TrackPiece piece in track)
		{
			GiveBack(piece);
		}
		track.Clear();
		currentTile = null;
		nextTile = null;
	}

	void StartTrack(int firstTutorialTile)
	{
		headingYaw = 0;
		nextCenter = trackOrigin;
		layingSet = TileSet.Road;
		tilesSinceTurn = 0;
		forceStraights = 0;
		powerupCounter = 0;
		tutorialQueue.Clear();
		tutorialOnTrack = firstTutorialTile >= 0;
		if (tutorialOnTrack)
		{
			for (int i = firstTutorialTile; i < tutorialTiles.Length; i++)
			{
				tutorialQueue.Enqueue(tutorialTiles[i]);
			}
			tutorialEndSerial = laidCount + tutorialQueue.Count - 1;
		}

		if (!LayNext())
		{
			UtilScript.LogError("The tile pool has no tile to start the track with");
			return;
		}
		SetCurrent(0);
		ExtendTrack();
	}

	// ---- following the runner ----

	void FollowRunner()
	{
		int current = Mathf.Max(0, IndexOf(currentTile));
		Vector3 runner = player.transform.position;
		for (int i = current; i < track.Count; i++)
		{
			if (OnTile(track[i].tile.transform.position, runner))
			{
				if (track[i].tile != currentTile)
				{
					SetCurrent(i);
				}
				return;
			}
		}
	}

	bool OnTile(Vector3 center, Vector3 point)
	{
		float half = tileLength / 2f;
		return Mathf.Abs(point.x - center.x) <= half && Mathf.Abs(point.z - center.z) <= half;
	}

	void SetCurrent(int index)
	{
		TileSet before = currentTileSet;
		currentTile = track[index].tile;
		nextTile = index + 1 < track.Count ? track[index + 1].tile : null;
		currentTileCenter = currentTile.transform.position;
		currentTileSet = TileWeightManager.PathSet(currentTile.myTileSet);
		if (player != null)
		{
			player.floor = FloorHeight(currentTile);
		}
		if (currentTileSet != before && startGame)
		{
			SayTileSetLine(currentTileSet);
		}
		// The tutorial is done once the runner is past its last tile.
		if (tutorial && startGame && tutorialOnTrack && track[index].serial > tutorialEndSerial)
		{
			FinishTutorial();
		}
	}

	int IndexOf(Tile tile)
	{
		for (int i = 0; i < track.Count; i++)
		{
			if (track[i].tile == tile)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Ends the forced tutorial: the run goes on with random tiles, and the next start of the game
	/// opens the menu (GameHud.Start plays at once only while StartupCount is 0, and the tutorial
	/// flags come from ShowTutorial and StartupCount).
	/// </summary>
	void FinishTutorial()
	{
		tutorial = false;
		tileGeneratorOn = true;
		KeychainPrefs.SetInt(OptionsPanelScript.TUTORIAL_KEY, 0);
		KeychainPrefs.SetInt("StartupCount", KeychainPrefs.GetInt("StartupCount", 0) + 1);
		KeychainPrefs.Save();
		UtilScript.Log("[TileGenerator] Tutorial finished");
		StatsTracking.logEvent("Tutorial Finished");
	}

	// ---- laying the track ----

	void ExtendTrack()
	{
		int current = Mathf.Max(0, IndexOf(currentTile));
		while (track.Count - 1 - current < tilesAhead)
		{
			if (!LayNext())
			{
				break;
			}
		}
		if (currentTile != null)
		{
			nextTile = current + 1 < track.Count ? track[current + 1].tile : null;
		}
	}

	void TrimTrack()
	{
		int current = IndexOf(currentTile);
		while (current > tilesBehind)
		{
			GiveBack(track[0]);
			track.RemoveAt(0);
			current--;
		}
	}

	void GiveBack(TrackPiece piece)
	{
		if (piece.tile == tombstoneTile)
		{
			LiftTombstone();
		}
		foreach (Tile terrain in piece.terrain)
		{
			tilePoolManager.ResetTile(terrain, this);
		}
		tilePoolManager.ResetTile(piece.tile, this);
	}

	/// <summary>
	/// Lays one tile at the track's open end. Returns false when the pool has none to give.
	/// </summary>
	bool LayNext()
	{
		// Rings, power-ups and the pool read currentTileSet while a tile is laid, so it names the
		// set being laid until the tile is in place.
		TileSet runnerSet = currentTileSet;
		currentTileSet = layingSet;
		try
		{
			Tile prevTile = track.Count > 0 ? track[track.Count - 1].tile : null;
			bool running = IsRunning();
			bool tutorialTile = false;
			Tile tile = null;
			int turn = 0;
			bool turnRead = false;

			if (tutorialQueue.Count > 0)
			{
				tile = TakeNamed(tutorialQueue.Dequeue());
				tutorialTile = tile != null;
			}
			if (tile == null && (!running || !tileGeneratorOn))
			{
				tile = Take(Tile.TileFormat.straight, true, false, false);
			}
			else if (tile == null)
			{
				bool prevObstacle = prevTile != null && BlocksRunner(prevTile);
				bool prevStumble = prevTile != null && (prevTile.currentType == Tile.TileType.StumbleSide || prevTile.currentType == Tile.TileType.StumbleCenter);
				bool allowTurns = tilesSinceTurn >= minTilesBetweenTurns;
				// After an obstacle only a free tile may follow.
				Tile.TileFormat format = prevObstacle ? Tile.TileFormat.straight : Tile.TileFormat.any;
				if (forceStraights > 0)
				{
					format = Tile.TileFormat.straight;
					forceStraights = Mathf.Max(0f, forceStraights - 1f);
				}
				tile = Take(format, prevObstacle, allowTurns, prevStumble);
				turn = tile != null ? TurnDirection(tile) : 0;
				turnRead = true;
				// A turn too soon after the last one, or one whose exit runs into the track, is
				// given back for a straight.
				if (turn != 0 && (!allowTurns || !ExitClear(turn)))
				{
					tilePoolManager.ResetTile(tile, this);
					tile = Take(Tile.TileFormat.straight, prevObstacle, false, prevStumble);
					turnRead = false;
				}
			}
			if (tile == null)
			{
				return false;
			}
			if (!turnRead)
			{
				turn = TurnDirection(tile);
			}

			Place(tile, prevTile, running, tutorialTile, turn);
			return true;
		}
		finally
		{
			currentTileSet = runnerSet;
		}
	}

	Tile Take(Tile.TileFormat format, bool prevObstacle, bool allowTurns, bool prevStumble)
	{
		if (!HasFreeTiles(layingSet, null))
		{
			UtilScript.LogError("No free tiles left in the " + layingSet + " pool");
			return null;
		}
		return tilePoolManager.GetTileFromPool(nextCenter, layingSet, prevObstacle, format, string.Empty, allowTurns, prevStumble);
	}

	Tile TakeNamed(string tileName)
	{
		List<Tile> named;
		if (!tilePoolManager.nameToTileDict.TryGetValue(tileName, out named) || !named.Exists(t => t.available))
		{
			UtilScript.LogError("No free tile named " + tileName + " for the tutorial");
			return null;
		}
		return tilePoolManager.GetTileFromPool(nextCenter, layingSet, false, Tile.TileFormat.specific, tileName);
	}

	bool HasFreeTiles(TileSet tileSet, Tile.TileType? type)
	{
		Dictionary<Tile.TileType, List<Tile>> byType;
		if (!tilePoolManager.tileSetToPool.TryGetValue(tileSet, out byType))
		{
			return false;
		}
		foreach (KeyValuePair<Tile.TileType, List<Tile>> entry in byType)
		{
			if ((type == null || entry.Key == type.Value) && entry.Value.Count > 0)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Turns the tile to the heading, switches it on and, on a run, puts out its rings and maybe a
	/// power-up; then moves the open end of the track on to its exit.
	/// </summary>
	void Place(Tile tile, Tile prevTile, bool running, bool tutorialTile, int turn)
	{
		TrackPiece piece = new TrackPiece();
		piece.tile = tile;
		piece.serial = laidCount++;
		piece.yaw = headingYaw;
		track.Add(piece);

		if (headingYaw != 0)
		{
			RotateTile(tile, FacingOf(headingYaw), headingYaw);
		}
		Activate(tile, prevTile);
		if (running)
		{
			PlaceRings(tile, prevTile);
			if (!tutorialTile && !tutorial)
			{
				PlacePowerup(tile);
			}
		}

		if (turn != 0)
		{
			LayTerrain(piece, tile.transform.position + Heading(headingYaw) * tileLength, headingYaw);
			headingYaw = Wrap(headingYaw + 90 * turn);
			tilesSinceTurn = 0;
		}
		else
		{
			tilesSinceTurn++;
		}
		nextCenter = tile.transform.position + Heading(headingYaw) * tileLength;
		layingSet = SetAfter(tile, layingSet);
	}

	/// <summary>
	/// -1 for a left turn, 1 for a right one, 0 for a tile that goes straight on, read from the exits
	/// of a tile fresh from the pool (lying as its prefab, entered from the back). A tile open to
	/// both sides is given one of them at random.
	/// </summary>
	int TurnDirection(Tile tile)
	{
		if (!tile.turn)
		{
			return 0;
		}
		if (tile.exitLeft && tile.exitRight)
		{
			return Random.value < 0.5f ? -1 : 1;
		}
		if (tile.exitLeft)
		{
			return -1;
		}
		if (tile.exitRight)
		{
			return 1;
		}
		UtilScript.LogError("Turn tile " + tile.name + " has no side exit; the track goes straight on");
		return 0;
	}

	/// <summary>
	/// Whether the tile after a turn laid at the open end would find its place free.
	/// </summary>
	bool ExitClear(int turn)
	{
		return !Occupied(nextCenter + Heading(Wrap(headingYaw + 90 * turn)) * tileLength);
	}

	bool Occupied(Vector3 center)
	{
		foreach (TrackPiece piece in track)
		{
			if (OnTile(piece.tile.transform.position, center))
			{
				return true;
			}
			foreach (Tile terrain in piece.terrain)
			{
				if (OnTile(terrain.transform.position, center))
				{
					return true;
				}
			}
		}
		return false;
	}

	void LayTerrain(TrackPiece piece, Vector3 center, int yaw)
	{
		TileSet terrainSet = TileWeightManager.TerrainSet(layingSet);
		if (Occupied(center) || !HasFreeTiles(terrainSet, Tile.TileType.TerrainTile))
		{
			return;
		}
		Tile terrain = tilePoolManager.GetTileFromPool(center, layingSet, false, Tile.TileFormat.terrain);
		if (terrain == null)
		{
			return;
		}
		if (yaw != 0)
		{
			RotateTile(terrain, FacingOf(yaw), yaw);
		}
		Activate(terrain, null);
		piece.terrain.Add(terrain);
	}

	static TileSet SetAfter(Tile tile, TileSet tileSet)
	{
		switch (tile.myType)
		{
		case Tile.TileType.ToRoof:
			return TileSet.Roof;
		case Tile.TileType.ToYard:
			return TileSet.Yard;
		case Tile.TileType.ToFrontYard:
			return TileSet.Road;
		}
		return tileSet;
	}

	bool IsRunning()
	{
		GameHud gameHud = GameHud.GetInstance;
		return startGame && gameHud != null && !gameHud.inMainMenu;
	}

	/// <summary>
	/// The tile stands in the runner's way: an obstacle type or a pick-up on it.
	/// </summary>
	static bool BlocksRunner(Tile tile)
	{
		return TileWeightManager.IsObstacleType(tile.currentType) || tile.currentPowerUp != null;
	}

	/// <summary>
	/// Switches on what the pool switched off: colliders, movable bodies, billboards, the backing
	/// truck, paint buckets, backyard fences (up only between two backyards) and tutorial triggers.
	/// </summary>
	void Activate(Tile tile, Tile prevTile)
	{
		foreach (Collider col in tile.colliders)
		{
			col.enabled = true;
		}
		foreach (Rigidbody body in tile.rigidBodies)
		{
			body.isKinematic = !tile.physicsObjects;
		}
		if (tile.accessory != null)
		{
			foreach (Collider col in tile.accessory.colliders)
			{
				col.enabled = true;
			}
			foreach (Rigidbody body in tile.accessory.rigidBodies)
			{
				body.isKinematic = !tile.accessory.physicsObjects;
			}
		}
		if (tile.billboardSprite != null)
		{
			tile.billboardSprite.On();
		}
		if (tile.truckBackupScript != null)
		{
			tile.truckBackupScript.Reset();
		}
		if (tile.bucketsScript != null)
		{
			tile.bucketsScript.SetEnabled(true);
		}
		if (tile.fenceScript != null)
		{
			tile.fenceScript.SetEnabled(prevTile != null && TileWeightManager.PathSet(prevTile.myTileSet) == TileSet.Yard);
		}
		foreach (TutorialTriggerMessage trigger in tile.GetComponentsInChildren<TutorialTriggerMessage>())
		{
			trigger.Reset();
		}
	}

	void PlaceRings(Tile tile, Tile prevTile)
	{
		if (tile.ringLayout == RingGroup.RingLayout.NoRings || tile.ringSpawnPoint == null)
		{
			return;
		}
		RingGroup rings = TakeRingGroup(tile);
		if (rings == null)
		{
			return;
		}
		tile.ringGroup = rings;
		// False when the row had to stay flat; the tile's layout is then not applied.
		bool free = rings.ShiftAsNecessary(tile, prevTile);
		if (!rings.on || !free)
		{
			return;
		}

		if (tile.ringLayout == RingGroup.RingLayout.OnlyJump)
		{
			rings.ApplyLayout(RingGroup.RingLayout.OnlyJump);
			return;
		}
		rings.ApplyLayout(RingGroup.RingLayout.OnlyFlat);
		if (tile.ringLayout == RingGroup.RingLayout.FlatAndJump)
		{
			RingGroup arch = TakeRingGroup(tile);
			if (arch != null)
			{
				tile.jumpRingGroup = arch;
				arch.ShiftAsNecessary(tile, prevTile);
				arch.transform.localPosition = rings.transform.localPosition;
				arch.ApplyLayout(RingGroup.RingLayout.OnlyJump);
			}
		}
	}

	RingGroup TakeRingGroup(Tile tile)
	{
		RingGroup rings = tilePoolManager.GetRingGroupFromPool();
		if (rings == null)
		{
			return null;
		}
		rings.transform.parent = tile.transform;
		rings.transform.localRotation = Quaternion.identity;
		return rings;
	}

	/// <summary>
	/// Every run tile counts; once powerupSpacing have gone by, the next free straight gets a
	/// power-up that is neither out on the track nor the runner's.
	/// </summary>
	void PlacePowerup(Tile tile)
	{
		powerupCounter++;
		if (powerupCounter < powerupSpacing || tile.turn || tile.forbidPowerUp || tile.currentType != Tile.TileType.Straight
			|| tile.accessory != null || tile.currentPowerUp != null || (player != null && player.anyPowerUpActive))
		{
			return;
		}
		PowerupControl powerup = FreePowerup();
		if (powerup == null)
		{
			return;
		}
		powerup.AddToScene(tile, headingYaw);
		powerupCounter = 0;
	}

	/// <summary>
	/// An idle power-up of a kind picked at random among the kinds that have one idle; a mount only
	/// while the runner rides none.
	/// </summary>
	PowerupControl FreePowerup()
	{
		PowerupManager manager = PowerupManager.instance;
		if (manager == null)
		{
			return null;
		}
		List<PowerupManager.PowerupType> kinds = new List<PowerupManager.PowerupType>();
		foreach (PowerupControl powerup in manager.powerups)
		{
			if ((!powerup.isMount || player == null || player.currMount == null) && !kinds.Contains(powerup.powerupType) && manager.GetIdlePowerup(powerup.powerupType) != null)
			{
				kinds.Add(powerup.powerupType);
			}
		}
		return kinds.Count > 0 ? manager.GetIdlePowerup(kinds[Random.Range(0, kinds.Count)]) : null;
	}

	/// <summary>
	/// Turns a tile degrees clockwise (seen from above) about its centre, and its exit flags with
	/// it, so they name its open sides in world terms. dir is the way the tile faces on the track
	/// (F along the starting axis either way); TilePoolManager passes it when turning a tile back.
	/// </summary>
	public void RotateTile(Tile target, TileGenerator.Direction dir, int degrees)
	{
		int yaw = Wrap(Mathf.RoundToInt(target.transform.eulerAngles.y) + degrees);
		target.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
		target.rotation = yaw;

		for (int quarter = Wrap(degrees) / 90; quarter > 0; quarter--)
		{
			bool forward = target.exitForward;
			target.exitForward = target.exitLeft;
			target.exitLeft = target.exitBack;
			target.exitBack = target.exitRight;
			target.exitRight = forward;
		}
	}

	static int Wrap(int degrees)
	{
		return ((degrees % 360) + 360) % 360;
	}

	static Vector3 Heading(int yaw)
	{
		switch (Wrap(yaw))
		{
		case 90:
			return Vector3.right;
		case 180:
			return Vector3.back;
		case 270:
			return Vector3.left;
		default:
			return Vector3.forward;
		}
	}

	static Direction FacingOf(int yaw)
	{
		switch (Wrap(yaw))
		{
		case 90:
			return Direction.R;
		case 270:
			return Direction.L;
		default:
			return Direction.F;
		}
	}

	float FloorHeight(Tile tile)
	{
		return TileWeightManager.PathSet(tile.myTileSet) == TileSet.Roof ? GameValues.roofFloor : GameValues.roadYardFloor;
	}

	/// <summary>
	/// The height of the tile's floor above its base, in whole units.
	/// </summary>
	public int GetFloorForTile(Tile tile)
	{
		return Mathf.RoundToInt(FloorHeight(tile));
	}

	// ---- distance markers ----

	/// <summary>
	/// A marker is pending from the moment it is put out until the runner has left it behind.
	/// </summary>
	public bool TombstonePending()
	{
		return tombstoneName != null;
	}

	/// <summary>
	/// Stands the marker beside the first tile ahead of the runner that is no turn and holds no
	/// power-up. Refused while another is pending or when no tile ahead will do.
	/// </summary>
	public bool ShowTombstone(string friendName)
	{
		if (TombstonePending() || tombstone == null)
		{
			return false;
		}
		for (int i = IndexOf(currentTile) + 1; i < track.Count; i++)
		{
			Tile tile = track[i].tile;
			if (tile.turn || tile.currentPowerUp != null)
			{
				continue;
			}
			int yaw = track[i].yaw;
			Vector3 position = tile.transform.position + Heading(yaw + 90) * tombstoneSideOffset + Vector3.up * FloorHeight(tile);
			// It faces the runner coming up the track.
			tombstone.Place(tile, position, Quaternion.Euler(0f, Wrap(yaw + 180), 0f), friendName);
			tombstoneTile = tile;
			tombstoneName = friendName;
			return true;
		}
		return false;
	}

	void LiftTombstone()
	{
		if (tombstone != null && tombstone.IsActive())
		{
			StartCoroutine(tombstone.BackToPool());
		}
		tombstoneTile = null;
		tombstoneName = null;
	}

	// ---- sounds ----

	/// <summary>
	/// Loads the lines heard when the runner reaches the roofs or the backyards: the streaker's
	/// (voice by streaker, as PlayerController.LoadVO picks it) and the chaser's.
	/// </summary>
	public void LoadSounds(string currStreaker, bool zombieChaser)
	{
		string streakerVoice = "Male";
		if (currStreaker.Contains("AfroStreaker"))
		{
			streakerVoice = "AfroStreaker";
		}
		else if (currStreaker.Contains("HotBlonde"))
		{
			streakerVoice = "Female";
		}
		string chaserVoice = zombieChaser ? "Zombie" : "Male";

		tileSetLines.Clear();
		foreach (TileSet tileSet in new TileSet[] { TileSet.Roof, TileSet.Yard })
		{
			List<AudioClip> lines = new List<AudioClip>();
			foreach (Object clip in Resources.LoadAll("Sounds/VO/Player/" + streakerVoice + "/" + tileSet, typeof(AudioClip)))
			{
				lines.Add((AudioClip)clip);
			}
			foreach (Object clip in Resources.LoadAll("Sounds/VO/Chaser/" + chaserVoice + "/" + tileSet, typeof(AudioClip)))
			{
				lines.Add((AudioClip)clip);
			}
			tileSetLines[tileSet] = lines;
		}
	}

	void SayTileSetLine(TileSet tileSet)
	{
		List<AudioClip> lines;
		SoundManager soundManager = SoundManager.GetInstance;
		if (soundManager == null || !tileSetLines.TryGetValue(tileSet, out lines) || lines.Count == 0)
		{
			return;
		}
		soundManager.PlaySoundNoSource(lines[Random.Range(0, lines.Count)], soundManager.GetSoundVol(), SoundManager.SoundType.VO);
	}

	/// <summary>
	/// The laid tiles in order, the runner's marked '>' and the next '+', then the tile picks so
	/// far.
	/// </summary>
	public string PrintTileMap()
	{
		StringBuilder map = new StringBuilder("Track: " + track.Count + " tiles, laying " + layingSet + " heading " + headingYaw);
		foreach (TrackPiece piece in track)
		{
			Tile tile = piece.tile;
			map.Append("\n").Append(tile == currentTile ? "> " : tile == nextTile ? "+ " : "  ");
			map.Append(piece.serial + " " + tile.name + " " + tile.myTileSet + "/" + tile.currentType + " at " + tile.transform.position + " facing " + piece.yaw);
			if (tile.turn)
			{
				map.Append(" turn");
			}
			if (tile.accessory != null)
			{
				map.Append(" with " + tile.accessory.name);
			}
			foreach (Tile terrain in piece.terrain)
			{
				map.Append(" + " + terrain.name);
			}
		}
		map.Append("\n").Append(WeightingProfiler.instance.Report());
		return map.ToString();
	}
}
