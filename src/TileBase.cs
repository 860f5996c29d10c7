/*
 * Describes one track tile: its entry, centre and exit transforms, spawn weight, spacing rules,
 * and how it is placed, recycled or destroyed. Obstacles spawn on Start and again on each later
 * enable. Disposal waits collectDelay, then destroys the tile's root, hands the tile back to the
 * manager, or destroys only the tile.
 */
using UnityEngine;
using System.Collections;

public class TileBase : MonoBehaviour {

	//Transform pointers
	public						Transform	entryPoint;
	public 						Transform	center;
	public						Transform	exitPoint;

	public 						Transform[]	exitPoints;

	public						int tileProb;
	public						bool backTracking;
	public						int minLength;
	public						string data;
	public						float	collectDelay;
	public						WorldManager mgr;
	public						ObstacleManager o_mgr;
	public						bool rq_taskScheduler;
	public						bool supportObstacles;
	public						bool destroyOnDispose;
	public						GameObject obstacleRef;
	[HideInInspector]
	public						TileBase	childRef;

	public void setObjectPropriety(){
		data = string.Empty;
		// Encodes backtracking and minLength as flag#length, so true and 3 give "1#3".
		data += backTracking ? "1" : "0";
		data += "#" + minLength;
	}

	bool started;

	public void Start(){
		started = true;
		if(supportObstacles){
			obstacleRef = o_mgr.generateObstacles(this.gameObject);
		}
	}

	/// <summary>
	/// A tile reused from the pool gets new obstacles; the first enable comes before Start, which
	/// places the first ones.
	/// </summary>
	public void OnEnable(){
		if(supportObstacles && started){
			obstacleRef = o_mgr.generateObstacles(this.gameObject);
		}
	}

	public void setExitPoint(bool isRight){
		if(isRight){
			// Index 0 is the right exit and 1 the left; both branches then let the manager place
			// tiles queued behind this one.
			exitPoint	= exitPoints[0];
			mgr.executeScheduler(this.gameObject);
		}
		else{
			exitPoint	= exitPoints[1];
			mgr.executeScheduler(this.gameObject);
		}
	}

	public	void collect(){
		Destroy(obstacleRef);
		this.gameObject.SetActiveRecursively(false);
	}

	public void OnDisposeable(){
		StartCoroutine(p_dispose());
	}

	private IEnumerator p_dispose(){
		yield return new WaitForSeconds(collectDelay);
		if(destroyOnDispose){
			if(mgr != null){
				// Requests one more tile before the whole root hierarchy is destroyed.
				mgr.generatePath(1);
			}
			Destroy(this.gameObject.transform.root.gameObject);
		}
		else if(mgr != null){
			mgr.collect(this.gameObject);
		}
		else{
			Destroy(this.gameObject);
		}
	}

	public	void dirtyDispose(){
		// Walks down the childRef chain first, so the deepest tile goes to the manager and each
		// tile above disposes after its child.
		if(childRef != null){
			childRef.dirtyDispose();
			OnDisposeable();
		}
		else{
			mgr.dirtyDispose(this.gameObject);
		}
	}
}
