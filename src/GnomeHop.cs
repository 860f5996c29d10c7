/*
 * Bobs a gnome up and down on a repeating timer. Each Hop call starts one rise-and-fall coroutine
 * unless one is already running, and StopHopping cancels both the timer and the coroutine and
 * drops the gnome back to y = 0.
 */
using UnityEngine;
using System.Collections;

public class GnomeHop : MonoBehaviour {
	
	Transform myTransform;
	
	public bool _enabled;
	
	public bool hopping;
	
	public bool chaser;
	
	void Awake()
	{
		myTransform = transform;
	}
	
	public void StartHopping()
	{
		_enabled = true;
		
		//put gnome down
		myTransform.localPosition = new Vector3( myTransform.localPosition.x, 0, myTransform.localPosition.z );
		
		// The first hop comes after 0.5–1.5 s, then repeats every 0.25–1 s.
		InvokeRepeating("Hop", Random.Range(.5f,1.5f), Random.Range(.25f,1f));
	}
	
	public void StopHopping()
	{
		_enabled = false;
		
		//put gnome down
		myTransform.localPosition = new Vector3( myTransform.localPosition.x, 0, myTransform.localPosition.z );
		
		CancelInvoke("Hop");
		StopAllCoroutines();
		// Reset here because StopAllCoroutines may cut HopRoutine off before it clears the flag.
		hopping = false;
	}
	
	void Hop()
	{
		if(!hopping)
			StartCoroutine( HopRoutine() );
	}
	
	IEnumerator HopRoutine()
	{
		hopping = true;
		
		//hop up
		int randomIndex = Random.Range(10,15);
		
		// randomIndex is 10–14. With 12 steps, the gnome rises 0.48 times up.y and falls the same
		// amount, ending where it started.
		for(int i=0; i<randomIndex; i++)
		{
			myTransform.localPosition += Vector3.Scale( new Vector3( 0,0.04f,0), myTransform.up );
			
			if(!chaser)
				yield return new WaitForSeconds(0.025f);
			else
				yield return new WaitForSeconds(0.0005f);
		}
		
		for(int i=0; i<randomIndex; i++)
		{
			myTransform.localPosition -= Vector3.Scale( new Vector3( 0,0.04f,0), myTransform.up );
			
			if(!chaser)
				yield return new WaitForSeconds(0.025f);
			else
				yield return new WaitForSeconds(0.0005f);
		}
		
		hopping = false;
	}
}
