/*
 * Sends hitBox to whatever touches it and knocks this box away with an impulse.
 */
using UnityEngine;

public class BoxLogic : MonoBehaviour {

	private void OnTriggerEnter(Collider other){	
		other.transform.root.gameObject.SendMessage ("hitBox");
		rigidbody.AddForce((transform.position-other.transform.position ) * 1 ,ForceMode.Impulse);
	}

}
