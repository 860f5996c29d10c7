/*
 * Keeps named layers, each an ordered list of GameObjects, and offers lookup, insertion and
 * removal by layer name or by layer index. Name-based calls resolve the name through layerExist
 * and do nothing, or return null, when the layer is absent; index-based calls go straight to the
 * list. Objects inside a layer are found by instance ID written as a decimal string, by exact
 * name, or by name with clone suffix characters trimmed. init must run before any other call,
 * since the layer list is only created there.
 */
using System.Collections.Generic;
using UnityEngine;
public class Layering 
{
	//STRUCTS
	[System.Serializable]
	public class LayerBase {
		public List<GameObject> 	container;
		public string 				name;
		//METHODS
		////////////// CORE METHODS ///////
		public void init(){
			container = new List<GameObject>();
		}
		
		/// <summary>
		/// Skips an object already held, matched by instance ID, so duplicates are never stored;
		/// the rename below changes the object's own name.
		/// </summary>
		public void push(GameObject pushInstance){
			if(exists(pushInstance))
				return;
			// TrimEnd removes any trailing run of the characters in "(Clone)", so "Rock(Clone)"
			// becomes "Rock".
			pushInstance.name = pushInstance.name.TrimEnd("(Clone)".ToCharArray());
			container.Add(pushInstance);
		}
		
		public void push(GameObject[] obj){
			foreach(GameObject pushInstance in obj){
				push(pushInstance);
			}
		}
		
		/// <summary>
		/// Compares against GetInstanceID formatted as a decimal string, logging each ID scanned,
		/// and returns the first match or null.
		/// </summary>
		public GameObject pop(string InstanceId){
			foreach(GameObject element in container){
				Debug.Log(element.GetInstanceID().ToString());
				if(element.GetInstanceID().ToString() == InstanceId){
					return element;
				}
			}
			return null;
		}
		
		public GameObject popByName(string p_name){
			foreach(GameObject element in container){
				if(element.name == p_name){
					return element;
				}
			}
			return null;
		}
		
		public GameObject popScene(string name){
			foreach(GameObject element in container){
				// Trims the same character set as push, so a name read from an instantiated copy
				// matches the stored object.
				name = name.TrimEnd("(Clone)".ToCharArray());
				if(element.name == name){
					return element;
				}
			}
			return null;
		}
		
		public GameObject pop(int index){
			
			// No range check here; index must lie in 0..Count-1.
			return container[index];
		}
		
		public bool exists(GameObject objectInstance){
			// Linear scan by instance ID, so identity rather than name decides duplicates.
			foreach(GameObject element in container){
				if(element.GetInstanceID() == objectInstance.GetInstanceID()){
					return true;
				}
			}
			return false;
		}
		
		public void remove(string name){
			for(int i=0;i < container.Count;i++){
				// Matches by instance ID string, the same test dispose(string) uses.
				if(container[i].GetInstanceID().ToString() == name){
					container.RemoveAt(i);
				}
			}
		}
		
		public void dispose(){
			container.Clear();	
		}
		
		public void dispose(string obj){
			for(int i=0;i < container.Count;i++){
				if(container[i].GetInstanceID().ToString() == obj){
					container.RemoveAt(i);
				}
			}
		}
	}
	
	//VARIABLES
	private			List<LayerBase> layers;
	public			bool			isEnabled;
	
	//METHODS
	////////// CORE METHODS /////////
	internal layerData layerExist(string name){
		// Linear search by layer name; the first match wins, and a miss yields exists false with
		// index -1.
		layerData localData = new layerData();
		//init local data
		for(int i=0;i < layers.Count;i++){
			if(name == layers[i].name){
				localData.exists	= true;
				localData.index		= i;
				return localData;
			}
		}
		localData.exists	= false;
		localData.index		= -1;
		return localData;
	}
	
	public int getInstanceID(string name){
		// Returns the layer's list position for the name, or -1 when absent.
		layerData localData = layerExist(name);
		if(localData.exists)
			return localData.index;
		
		return -1;
	}
	
	public int getSize(){
		return layers.Count;
	}

	public int objectCount(int index){
		return layers[index].container.Count;
	}
	
	public double sizeOf(int index){
		return 0.0;
	}
	
	////////// LAYERING OBJECT INTERFACE ///////// 
	//GENERAL
	public int getLayerCount(int index){
		// Indexes at or above the layer count report 0 instead of throwing.
		if(layers.Count > index){
			return layers[index].container.Count;
		}
		return 0;
	}

	public void init(){
		// Replaces the list, dropping any existing layers without clearing them.
		layers = new List<LayerBase>();
	}
	
	public int newLayer(string name){
		layerData localData = layerExist(name);
		// A name already present adds nothing; for a new name the returned value is the index of
		// the added layer.
		if(!localData.exists){
			layers.Add(new LayerBase());
			layers[layers.Count-1].name = name;
			layers[layers.Count-1].init();
		}
		return layers.Count-1;
	}
	
	public void dumpLayer(string name){
		layerData localData = new layerData();
		localData = layerExist(name);
		if(localData.exists){
			// Clears the layer before removing it; layers after it shift down one place, so
			// indexes stored for them no longer match.
			layers[localData.index].dispose();
			layers.RemoveAt(localData.index);
		}
	}
	
	public void remove(int index,string obj){
		layers[index].remove(obj);
	}
	
	public void push(string layerName,GameObject obj){
		layerData localData = new layerData();
		localData	= layerExist(layerName);
		// Unknown layer names are ignored.
		if(localData.exists){
			layers[localData.index].push(obj);
		}
	}
	
	public void push(int layerIndex,GameObject[] obj){
		foreach(GameObject pushObj in obj){
			push(layerIndex,pushObj);
		}
	}
	
	public void push(int index,GameObject obj){
		layers[index].push(obj);
	}
	
	public int getIndex(string name){
		layerData localData = layerExist(name);
		return localData.index;
	}
	
	public void push(string layerName,GameObject[] obj){
		layerData localData = new layerData();
		localData				= layerExist(layerName);
		
		if(localData.exists){
			foreach(GameObject pushObj in obj){
				layers[localData.index].push(pushObj);
			}
		}
	}
	
	public void dispose(string layerName,string obj){
		layerData localData = new layerData();
		localData				= layerExist(layerName);
		
		if(localData.exists){
			layers[localData.index].dispose(obj);
		}
	}
	
	public void dispose(int layerIndex,string obj){
		layers[layerIndex].dispose(obj);
	}
	
	public void dispose(string layerName){
		layerData localData = new layerData();
		localData				= layerExist(layerName);
		
		if(localData.exists){
			layers[localData.index].dispose();
		}
	}
	
	public void dispose(){
		foreach(LayerBase l_layer in layers){
			l_layer.dispose();
		}
		layers.Clear();
	}
	
	public GameObject pop(string layerName,string identifier){
		layerData localData = new layerData();
		localData				= layerExist(layerName);
		
		if(localData.exists){
			return layers[localData.index].pop(identifier);
		}
		return null;
	}
	
	public GameObject popStatic(int layerIndex,string identifier){
		// Looks up by trimmed name, so a recycled copy is found by the name of the object it was
		// made from.
		return layers[layerIndex].popScene(identifier);
	}
	
	public GameObject pop(int layerIndex,string identifier){
		return layers[layerIndex].pop(identifier);
	}
	
	public GameObject pop(int layerIndex,int identifier){
		return layers[layerIndex].pop(identifier);
	}
	
	public GameObject popByName(int layerIndex,string p_name){
		return layers[layerIndex].popByName(p_name);
	}
	
	public GameObject[] pop(int layerIndex){
		// Returns a new array holding the layer's current contents; later pushes and removals do
		// not change it.
		GameObject[] returning = new GameObject[layers[layerIndex].container.Count];
		for(int i = 0; i < returning.Length; i++){
			returning[i] = layers[layerIndex].container[i];
		}
		return returning;
	}

	////////// DEBUGGING ///////////
	public enum ActionType{ error, info, warning };
	public enum SearchType{ byName, byID };
	//TYPES
	
	public struct parseData {
		public ActionType 	actionType;
		public string 		data;
	}
	public System.Collections.Generic.List<DebugData> debugInfo{ get; set; }
	//VARIABLES
	public void initDebug(){
		debugInfo = new List<DebugData>();
	}
	
	//STRUCTS
	public struct DebugData {
		public List<string> layerNames;
		public List<string> actionList;
		public void parseAction(string action){
			
		}
	}
	/// <summary>
	/// Result of layerExist: true with the layer's index, or false with -1.
	/// </summary>
	internal struct layerData {
		public bool exists;
		public int index;
	}
}
