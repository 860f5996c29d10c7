/*
 * On any trigger entry, logs a hit with the time since the level loaded.
 */
using UnityEngine;

public class DieOnTrigger : MonoBehaviour {
	void OnTriggerEnter(Collider other){
		Debug.Log ("Got Hit" + Time.timeSinceLevelLoad);
	}
}
