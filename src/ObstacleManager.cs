/*
 * Spawns a weighted random obstacle on a tile, choosing from the obstacle layer indexed by the
 * world manager's current layer. Start builds each layer's lookup table, so generateObstacles
 * depends on Start having run.
 */
using UnityEngine;

public class ObstacleManager : MonoBehaviour {

	//INSPECTOR PARAMETERS
	public WorldManager mgr;
	public ObstaclesLayers[] layers;

	//INTERNAL METHODS

	public void Start() {
		foreach(ObstaclesLayers l_layer in layers){
			l_layer.computeInternal();
		}
	}

	public GameObject generateObstacles(GameObject tile){
		GameObject obstacle;
		int l_c = layers[mgr.currentLayer].probabilityRange;
		// Integer Random.Range excludes the upper bound, so l_r covers 0..probabilityRange-1.
		int l_r = Random.Range(0,l_c);
		obstacle = layers[mgr.currentLayer].obstacles[layers[mgr.currentLayer].objectRandomizer[l_r]].obstacleObj;

		// A null obstacleObj slot places no obstacle.
		if(obstacle != null){
			GameObject instanceObject = Instantiate(obstacle,Vector3.zero,Quaternion.identity) as GameObject; 
			instanceObject.transform.parent = tile.transform;
			instanceObject.transform.localPosition	= Vector3.zero;
			instanceObject.transform.localRotation	= Quaternion.identity;
			return instanceObject;
		}
		return null;

	}


	//STRUCTS
	[System.Serializable]
	public class ObstaclesLayers{
		public string name;
		public Obstacle[] obstacles;
		public int[] objectRandomizer;
		public int probabilityRange;

		public void computeInternal(){
			probabilityRange = 0;
			for(int i=0;i < obstacles.Length;i++){
				probabilityRange += obstacles[i].ObjProbability;
			}
			// Each obstacle index fills ObjProbability slots: weights [2, 1] give range 3 and
			// table [0, 0, 1], so obstacle 0 is picked two times in three.
			objectRandomizer = new int[probabilityRange];
			int index = 0;
			for(int obj=0;obj < obstacles.Length;obj++){
				for(int orl=index;orl < index+obstacles[obj].ObjProbability; orl++){
					objectRandomizer[orl] = obj;
				}
				index += obstacles[obj].ObjProbability;
			}
		}

		[System.Serializable]
		public class Obstacle{
			public GameObject obstacleObj;
			public int ObjProbability;
		}
	}
}
