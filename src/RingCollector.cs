/*
 * Marks a ring that enters this trigger as arrived, so RingCollect credits it on its next Update,
 * and stops the gem manager from sparkling it.
 */
using UnityEngine;

public class RingCollector : MonoBehaviour {

	void Start() {
	}
	
	void OnTriggerEnter(Collider collision) {
		if(collision.gameObject.collider.CompareTag("Ring")) {
			Ring aRing = collision.gameObject.GetComponent<Ring>();
			if(!aRing.movedToHud) {
				collision.gameObject.GetComponent<Ring>().movedToHud = true;
			}
			GemParticleManager gemManager = GemParticleManager.instance;
			if(gemManager) {
				gemManager.gemsToSparkle.Remove(aRing.transform);
			}
		}
	}
}
