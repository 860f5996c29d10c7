/*
 * Registers its own transform with RingCollect as the point vacuumed rings fly to.
 */
using UnityEngine;

public class VacuumCollector : MonoBehaviour {

	RingCollect ringCollector;
	
	// Use this for initialization
	void Start () {
		ringCollector = RingCollect.GetInstance;
		ringCollector.SetSuctionPoint(transform);
	}
	
	/// <summary>
	/// On contact it moves the ring from the vacuum list to the HUD list and starts the 0.15 s
	/// timeout that ends the flight.
	/// </summary>
	void OnTriggerEnter(Collider collision) {
		if(collision.gameObject.collider.CompareTag("Ring")) {
			Ring aRing = collision.gameObject.GetComponent<Ring>();
			StartCoroutine(ringCollector.RingTimeout(aRing));
			if(ringCollector.collecting.Contains(aRing)) {
				ringCollector.collecting.Remove(aRing);
			}
			if(!ringCollector.collectingToHud.Contains(aRing)) {
				ringCollector.collectingToHud.Add(aRing);
			}
		}
	}
}
