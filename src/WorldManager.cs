using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Streams track tiles end to end. Each tile is placed on the current exit and becomes the next
/// exit. Layers are the themed sections.
/// </summary>
public class WorldManager : MonoBehaviour {
	//CLASSES
	[System.Serializable]
	public class LayerObjectRandomizer{
		public int 	layerIndex;
		public 		int[] randomizer;	
	}

	[System.Serializable]
	public class cState{
		public 		Transform lastExitPoint;
		public 		int[] 	  layerCount;
	}

	[System.Serializable]
	public class LayeringOrder{
		public		string pathToData;
		public		string layerName;
		public		float layerPriority;
		public		string defaultStartObj;
		public		string defaultEndObj;
		public		int minSPR;
		public		GameObject defaultStartObjHandle;
		public		GameObject defaultEndObjHandle;

		public void setHandle(GameObject handle, int type){
			if(type == 0){
				defaultStartObjHandle = handle;
			}
			else{
				defaultEndObjHandle = handle;
			}
		}

		public GameObject getStartObj(){
			return defaultStartObjHandle;
		}

		public GameObject getEndObj(){
			return defaultEndObjHandle;
		}
	}

	[System.Serializable]
	public class ObjectPropriety{
		public		bool backTracking;
		public		int minLength;
		public		int objectIndex;
	}

	public class ObjectPair{
		public int m_layer;
		public int m_object;
		
		public ObjectPair(int p_layer, int p_object){
			m_layer = p_layer;
			m_object = p_object;
		}
    }

	public class Task{
		public List<GameObject>	m_refObj;
		public int m_id;

		public Task(int p_id){
			m_refObj = new List<GameObject>();
			m_id = p_id;
		}

		public Task(){
			m_refObj = new List<GameObject>();
			m_id = UnityEngine.Random.Range(1,35600);
		}
	}

	public 		ObstacleManager o_mgr;

	public		Controller						controller;
	//VARIABLES
	public		LayeringOrder[]					LayerData;

	//MAIN BITCHES HERE
	public 		ObjectPooling					objectPool;

	//DEBUG ACTION RECORD
	public		cState							currentState;
	public		int								currentLayer;
	public		int								cSPR;
	private		int								currentPathSize;
	public		char[]							layerRandomizer;
	public		LayerObjectRandomizer[]			objectRandomizer;
	public		string							selectionHistory;
	public		ObjectPropriety[][]				objectPropriety;

	//BOOLEAN
	internal	List<ObjectPair>				objectPairs;
	internal	bool							cacheAction;
	internal	int								oldLayer;
	public 		GameObject						exitPoints;
	public		GameObject						startPosition;

	/// <summary>
	/// Resource layers must exist before the Static layer, so that LayerData index i equals pool
	/// layer i.
	/// </summary>
	void Awake(){
		objectPairs = new List<ObjectPair>();
		//OVERRIDE ON THIS METHOD
		exitPoints = startPosition;
		objectPool = new ObjectPooling();
		objectPool.init();
		//LOAD LAYERS
		//load from memory using path
		populatePool();
		objectPool.initStaticPool();
	}

	public void populatePool(){
		//POPULATE
		for(int i=0;i < LayerData.Length; i++){
			//CREATE LAYERS
			int layerIndex = objectPool.getIndex(LayerData[i].layerName);
			objectPool.loadFromMemory(layerIndex,LayerData[i].pathToData,true);
		}

		currentState.layerCount = objectPool.getLayerCount();
		buildRandomizer();
	}
	
	/// <summary>
	/// Adds up to steps tiles. Returns false when it stops early after queuing a pick or placing a
	/// start connector, and true otherwise.
	/// </summary>
	public bool generatePath(int steps){
		for(int pathPos = 0; pathPos < steps;pathPos++){
			//SELECTION LOGIC
			TileBase	l_tile	= exitPoints.GetComponent<TileBase>();

			// Once a tile asks for the scheduler, later picks are queued until executeScheduler
			// runs.
			if(l_tile.rq_taskScheduler){
				cacheAction	= true;
			}

			//SMALL PATH CONDITION//
			if(cSPR > LayerData[currentLayer].minSPR & !cacheAction){
				//COPY CURRENT TO OLD
				oldLayer	= currentLayer;
				//CHOOSE RANDOM LAYER
				currentLayer = UnityEngine.Random.Range(0,objectRandomizer.Length);
				selectionHistory	= string.Empty;
				cSPR				= 0;

				//ONLY GENERATE THE CONNECTIONS WHEN THE LAYER CHANGED;
				if(oldLayer != currentLayer){
					//GENERATE THE EXIT CONNECTION FIRST
					if(LayerData[oldLayer].getEndObj() != null){
						fastGenerate(LayerData[oldLayer].getEndObj(),l_tile.exitPoint);
						l_tile	= exitPoints.GetComponent<TileBase>();	
					}				
					if(LayerData[currentLayer].getStartObj() != null){
						fastGenerate(LayerData[currentLayer].getStartObj(),l_tile.exitPoint);
						// No regular tile is added in this call once a connector is placed.
						return false;
					}
				}
			}
			
			//SELECTION LOGIC
			bool proper		= true;
			int probability = 0;
			int index		= 0;
			int tries		= 0;
			// After a hundred picks that fail the spacing rule the last one is taken, since a
			// layer of backtracking objects can have no pick that passes.
			while(proper && tries++ < 100){
				//choose at random from 0 to probabilityRange
				probability	= UnityEngine.Random.Range(0,100);
				index		= objectRandomizer[currentLayer].randomizer[probability];

				//check for the choosen object's propriety in the pool
				//if it is a backtrackeable object, evaluate for the last N and append it if not;
				if(objectPropriety[currentLayer][index].backTracking){
					// The distance is the number of characters since the pick's last occurrence; each
					// pick is one character, '0' plus its index, so index 10 is ':'.
					// With history "3172", pick 7 gives 4-2=2 and passes only if 2 > minLength.
					if(selectionHistory.Length - selectionHistory.LastIndexOf((char)('0' + index)) > objectPropriety[currentLayer][index].minLength){
						proper = false;
					}
				}
				else{
					proper = false;
				}
			}

			//WRTITE SELECTION HISTORY
			selectionHistory	+= (char)('0' + index);

			//INCREMENT SMALL PATH RULE INDICATOR
			cSPR++;

			//PUSH TO SCHEDULER
			if(cacheAction){
				// Queued picks are placed later by executeScheduler, from the exit chosen through
				// TileBase.setExitPoint.
				objectPairs.Add(new ObjectPair(currentLayer,index));
				return false;
			}

			ObjectPooling.PoolObject newObject	= objectPool.getFromPool(currentLayer,index);

			//REPOSITION IT
			Transform	localRef	=	l_tile.exitPoint;
			
			//CHECK IF POPED FROM STATIC POOL
			if(newObject.isStatic){
				objectPool.update(newObject.g_object,localRef);
				// Removing the instance from Static keeps it from being handed out twice.
				objectPool.dispose(objectPool.staticPoolIndex, newObject.g_object.GetInstanceID().ToString());
				exitPoints	= newObject.g_object;
			}
			else{
				//POP TO SCENE
				GameObject instanceObject = Instantiate(newObject.g_object,Vector3.zero,Quaternion.identity) as GameObject; 
				objectPool.update(instanceObject,localRef);
				exitPoints = instanceObject;
			}
		}
		return true;
	}

	public void fastGenerate(GameObject tile_obj, Transform child){
		GameObject instanceObject = Instantiate(tile_obj,Vector3.zero,Quaternion.identity) as GameObject;
		objectPool.update(instanceObject,child);
		exitPoints = instanceObject;
	}

	/// <summary>
	/// Lays all queued picks end to end from the given tile's exit, in queue order. Then it clears
	/// the queue and releases the hold.
	/// </summary>
	public void executeScheduler(GameObject p_exitPoint){
		cacheAction = false;
		foreach(ObjectPair pair in objectPairs){
			int cl_layer 					= pair.m_layer;
			int cl_object 					= pair.m_object;
			Transform	localRef		= p_exitPoint.GetComponent<TileBase>().exitPoint;
			//PULL PROPER OBJECT OF THE POOL;
			ObjectPooling.PoolObject newObject	= objectPool.getFromPool(cl_layer,cl_object);
			//CHECK IF POPED FROM STATIC POOL
			if(newObject.isStatic){
				objectPool.update(newObject.g_object,localRef);
				objectPool.dispose(objectPool.staticPoolIndex, newObject.g_object.GetInstanceID().ToString());
				p_exitPoint = newObject.g_object;
				exitPoints = newObject.g_object;
			}
			else{
				//POP TO SCENE
				GameObject instanceObject = Instantiate(newObject.g_object,Vector3.zero,Quaternion.identity) as GameObject; 
				objectPool.update(instanceObject,localRef);
				p_exitPoint = instanceObject;
				exitPoints = instanceObject;
			}
		}
		objectPairs.Clear();
	}

	public void dirtyDispose(GameObject p_object){
		
	}
	
	/// <summary>
	/// The new tile is generated before this one is parked, so a tile is never reused in the same
	/// step that spends it.
	/// </summary>
	public void collect(GameObject p_object){
		//ON ANY WORLD STEP; CALL TO GENERATE A NEW PATH FROM THE POOL;
		generatePath(1);
		p_object.SendMessage("collect");
		objectPool.push(p_object);
	}

	internal void buildRandomizer(){
		objectRandomizer	= new LayerObjectRandomizer[LayerData.Length];
		objectPropriety		= new ObjectPropriety[LayerData.Length][];

		//FOR EACH LAYER BUILD THE ARRAYS
		for(int i=0;i < LayerData.Length;i++){
			//PROPRIETY BUILD
			objectPropriety[i]	= new ObjectPropriety[objectPool.getLayerCount(i)];
			
			for(int q=0;q < objectPropriety[i].Length;q++){
				//CALL GET FROM POOL;
				string objectProp = objectPool.getData("setObjectPropriety",i,q,this,o_mgr);
				// Splits on '#'. Expects data such as "0#2" from setObjectPropriety.
				string[] proprietyFields = objectProp.Split("#"[0]);
				
				this.objectPropriety[i][q]	= new ObjectPropriety();
				//FILL PROPRIETY
				this.objectPropriety[i][q].backTracking	= (proprietyFields[0] == "1")?true:false;
				this.objectPropriety[i][q].minLength	= int.Parse(proprietyFields[1]);
				this.objectPropriety[i][q].objectIndex	=	q;
			}

			//SET UP DEFAULTS PROPRIETY
			if(LayerData[i].defaultStartObj != string.Empty){
				//GET INSTANCE BY ID FROM LAYER
				GameObject l_default = objectPool.popNonStatic(i, LayerData[i].defaultStartObj);
				LayerData[i].setHandle(l_default,0);
			}
			
			if(LayerData[i].defaultEndObj != string.Empty){
				//GET INSTANCE BY ID FROM LAYER
				GameObject l_default = objectPool.popNonStatic(i, LayerData[i].defaultEndObj);
				LayerData[i].setHandle(l_default,1);
			}
		}

		//CHANCE ALGORITHM..
		//RANDOMIZER#1
		for(int i=0;i < LayerData.Length; i++){
			objectRandomizer[i] = new LayerObjectRandomizer();
			//BUILD RANDOMIZER OF 100
			objectRandomizer[i].randomizer = new int[100];

			objectPool.debug();
			//POP LAYER SIZE;
			int[] currentLayerOBJProb		= objectPool.getLayerProb(i);
			objectRandomizer[i].layerIndex	= i;
			int index = 0;
			for(int q=0;q < currentLayerOBJProb.Length;q++){
				//POP ELEMENT PROB;
				for(int y=0;y < currentLayerOBJProb[q]; y++){
					objectRandomizer[i].randomizer[index] = q;
					index++;
				}
			}
		}
	}
}
