/*
 * Builds an object pool on a Layering store: each pool is a layer of template objects loaded from
 * Resources, and a layer named Static holds recycled instances. getFromPool prefers a recycled
 * instance whose name matches the template, otherwise returns the template itself for the caller
 * to instantiate, and flags which case applies. initStaticPool must run before getFromPool or
 * push, since staticPoolIndex stays 0 until then. getData runs a named TileBase method on a stored
 * template to read its properties.
 */
using UnityEngine;

public class ObjectPooling {

	//VARIABLES
	public					Layering objectPool;
	public					int staticPoolIndex;

	//STRUCTS/TYPES
	public enum LayerType{ active, collection, standBy };
	
	//STRUCTS
	public struct PoolObject{
		public bool 		isStatic;
		public GameObject 	g_object;
	}

	//METHODS
	public ObjectPooling(){
		// Creates the layer store at construction; calling init again replaces it and drops its
		// layers.
		init();
	}

	public void init () {	
		objectPool = new Layering();
		objectPool.init();
	}	

	public int newPool(string name){
		return objectPool.newLayer(name);
	}

	public void initStaticPool(){
		objectPool.newLayer("Static");
		staticPoolIndex = objectPool.getIndex("Static");
	}

	public void loadFromMemory(int layerIndex, string path,bool newLayer){
		//BUILD OBJECT ARRAY
		Object[] arrayObject = Resources.LoadAll(path,typeof(GameObject));

		//STUPID DEBUG;
		debug();
		int indexLayer = 0;
		if(newLayer){
			// With newLayer set, layerIndex is ignored and the objects go to a fresh layer with a
			// randomly numbered name.
			indexLayer = objectPool.newLayer("TempLayer" + Random.Range(-10000,32000) + Random.Range(-10000,32000));
		}

		//WRITE EVERY OBJECT TO THE POOL
		for(int i = 0; i < arrayObject.Length; i++){
			if(!newLayer){
				//PUSH TO PROPER LAYER
				objectPool.push(layerIndex,(GameObject)arrayObject[i]);
			}
			else{
				objectPool.push(indexLayer,(GameObject)arrayObject[i]);
			}
		}
	}

	public PoolObject getFromPool(int layerIndex, int index){
		//CREATE POOL OBJECT
		GameObject p_object = objectPool.pop(layerIndex, index);
		// Both layers trim the clone suffix on push, so a recycled copy matches its template by
		// name.
		GameObject p_static	= objectPool.popStatic(staticPoolIndex,p_object.name);
		PoolObject p_return = new PoolObject();
		if(p_static != null){
			p_return.g_object = p_static;
			p_return.isStatic = true;
			return p_return;
		}

		p_return.g_object = p_object;
		p_return.isStatic = false;
		return p_return;
	}

	public GameObject popNonStatic(int layerindex, string p_object){
		return objectPool.popByName(layerindex, p_object);
	}

	public void push(GameObject p_object){
		// Returns an object to the recycled layer; an object already held there is not added
		// twice.
		objectPool.push(staticPoolIndex,p_object);
	}

	public void debug(){
	}

	public void dispose(int layerOrigin, string ObjectID){
		objectPool.remove(layerOrigin,ObjectID);
	}

	public void switchPool(int layerOrigin, int layerDest, string obj){
		// obj must be the instance ID string of an object in the origin layer; it is removed there
		// and pushed to the destination.
		GameObject tempPushInstance = objectPool.pop(layerOrigin,obj);
		objectPool.remove(layerOrigin,tempPushInstance.GetInstanceID().ToString());
		objectPool.push(layerDest,tempPushInstance);
	}

	public int getIndex(string name){
		return objectPool.getIndex(name);
	}

	public int[] getLayerCount(){
		int[] returning = new int[objectPool.getSize()];
		for(int i = 0 ; i < returning.Length; i++){
			returning[i] = objectPool.getLayerCount(i);
		}

		return returning;
	}

	public int getLayerCount(int index){
		return objectPool.getLayerCount(index);
	}

	public int[] getLayerProb(int index){
		//POP LAYER;
		GameObject[] layerInstance = objectPool.pop(index);
		int[] returning	= new int[layerInstance.Length];

		for(int i = 0; i<returning.Length; i++){
			// Every object in the layer needs a TileBase; the result follows the layer's order.
			TileBase l_base = layerInstance[i].GetComponent<TileBase>();
			returning[i] = l_base.tileProb;
		}

		return returning;
	}

	public void update(GameObject tileObject,Transform anchor){
		//SET ACTIVE RECURSIVELY
		tileObject.SetActiveRecursively(true);
		
		//CHANGE DIRECTION
		tileObject.transform.eulerAngles = anchor.transform.eulerAngles;
		tileObject.transform.position = anchor.transform.position;
	}

	public void update_ref(GameObject tileObject,Transform anchor){
		//SET ACTIVE RECURSIVELY
		tileObject.SetActiveRecursively(true);
		
		//CHANGE DIRECTION
		tileObject.transform.eulerAngles = anchor.transform.eulerAngles;
		tileObject.transform.position = anchor.transform.position;
		TileBase l_tileBase = tileObject.GetComponent<TileBase>();
		// anchor must have a parent with a TileBase. That parent becomes the placed tile's
		// childRef.
		l_tileBase.childRef = anchor.transform.parent.GetComponent<TileBase>();
	}

	public string getData(string name,int indexLayer,int indexObject, WorldManager mgr, ObstacleManager o_mgr){
		GameObject	localReference	= objectPool.pop(indexLayer,indexObject);
		TileBase l_instancedBase	= localReference.GetComponent<TileBase>();

		l_instancedBase.mgr		= mgr;
		l_instancedBase.o_mgr	= o_mgr;
		System.Type classType = l_instancedBase.GetType();
		// GetMethod finds a public method by name, and Invoke with null arguments requires it to
		// take none; setObjectPropriety leaves a string such as "1#3" in data.
		System.Reflection.MethodInfo localInfo		=	classType.GetMethod(name);

		//CALL METHOD
		localInfo.Invoke(l_instancedBase,null);

		return l_instancedBase.data;
	}
}
