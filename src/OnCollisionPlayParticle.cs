/*
 * Plays a particle effect when the player collides with the object, then deactivates the effect's
 * game object once it stops. The triggered flag blocks repeat plays until then.
 */
using UnityEngine;
using System.Collections;

public class OnCollisionPlayParticle : MonoBehaviour {
	
	public ParticleSystem particles;
	bool triggered;
	
	void Awake() {
		
	}
	
	void OnCollisionEnter( Collision hit )
	{
		if(hit.gameObject.CompareTag("Player"))
		{
			if(particles != null && !particles.isPlaying && !triggered)
			{
				triggered = true;
				
				particles.gameObject.SetActiveRecursively(true);
				particles.Play();
				
				StartCoroutine( KillParticles() );
			}
		}
	}
	
	IEnumerator KillParticles()
	{
		while(particles != null && particles.isPlaying)
		{
			yield return new WaitForSeconds(0.1f);
		}
		
		particles.gameObject.SetActiveRecursively(false);
		triggered = false;
	}
	
	
	
}
