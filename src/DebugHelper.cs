/*
 * Two unlabeled buttons call the manager's generatePath(1) and collect(test).
 */
using UnityEngine;

public class DebugHelper : MonoBehaviour {

	public WorldManager manager;
	public GameObject test; 
	void OnGUI(){
		if (GUI.Button ((new Rect (1, 1, 200, 30)), " ")) {
			manager.generatePath (1);
		}
		if (GUI.Button ((new Rect (1, 31, 200, 30))," ")) {
			manager.collect(test);
		}

	}
}
