using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// An obstacle or prop that TilePoolManager pools per tile set and puts on a tile of the type it
/// goes on, at one of its possible placements. The pool fills the collider and body lists when it
/// makes the copies and marks which copies are out on the track.
/// </summary>
public class TileAccessory : MonoBehaviour
{
	/// <summary>
	/// The tile type this accessory turns a straight tile into (StumbleSide, SlideAvoidDeath...).
	/// </summary>
	public Tile.TileType goesOnTileType = Tile.TileType.Straight;
	public int numberToPool = 1;
	/// <summary>
	/// Local positions on the tile; one is picked at random each time it is placed.
	/// </summary>
	public List<Vector3> possiblePlacements = new List<Vector3>();
	/// <summary>
	/// Set on obstacles the runner can slide under; the tile then treats it as its blocking object.
	/// </summary>
	public Collider slideCollider;
	public FatGuyScript fatGuy;
	/// <summary>
	/// Where a runner jumping onto the car lands (car deaths).
	/// </summary>
	public List<Transform> carTopPositions = new List<Transform>();

	[HideInInspector]
	public bool physicsObjects;
	[HideInInspector]
	public List<Rigidbody> rigidBodies = new List<Rigidbody>();
	[HideInInspector]
	public List<Collider> colliders = new List<Collider>();

	// Copies are made straight into the pool.
	private bool isInPool = true;

	public bool GetIsInPool()
	{
		return isInPool;
	}

	public void SetIsInPool(bool inPool)
	{
		isInPool = inPool;
	}
}
