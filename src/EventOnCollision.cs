/*
 * On any collision, sends OnDie up the other object's hierarchy.
 */
using UnityEngine;

public class EventOnCollision : MonoBehaviour {
	void OnCollisionEnter(Collision other){
		other.gameObject.SendMessageUpwards ("OnDie");
	}
}
