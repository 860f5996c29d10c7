/*
 * Drives the sign's attract animation and prize flash. Title and Lights loop forever by restarting
 * themselves. AwardPrize stops both loops, flashes everything, then restarts them. Reset stops
 * every coroutine and hides all renderers.
 */
using UnityEngine;
using System.Collections;

public class SpinToWinLights : MonoBehaviour 
{
	public SpriteSharesSheet blinker1,blinker2,blinker3,blinker4,blinker5,blinker6;
	public Renderer text;	
	private float normalTextOnTime = 2f,normalTextOffTime = 0.5f,flashTextOnTime = 1f,flashTextOffTime = 0.25f,normalTimeToBlink = 0.3f,flashTimeToBlink = 0.15f;
	private int timesToFlash = 3;
	
	public IEnumerator Title()
    {
        text.renderer.enabled = true;
        yield return new WaitForSeconds(normalTextOnTime);
        text.renderer.enabled = false;
		yield return new WaitForSeconds(normalTextOffTime);
		// Restarting by name keeps the loop going: 2 s on, 0.5 s off. Because it is started with a
		// string, the StopCoroutine("Title") call in AwardPrize can stop it.
		StartCoroutine("Title");
    }
	
	public IEnumerator Lights()
    {
        // A chase across the six blinkers, 0.3 s per step, with one blank step after blinker4, two
        // after blinker5 and one after blinker6; a full cycle is ten waits, or 3.0 s.
        blinker1.renderer.enabled = true;
        yield return new WaitForSeconds(normalTimeToBlink);
        blinker1.renderer.enabled = false;
		blinker2.renderer.enabled = true;
        yield return new WaitForSeconds(normalTimeToBlink);
        blinker2.renderer.enabled = false;
		blinker3.renderer.enabled = true;
		yield return new WaitForSeconds(normalTimeToBlink);
        blinker3.renderer.enabled = false;
		blinker4.renderer.enabled = true;
		yield return new WaitForSeconds(normalTimeToBlink);
        blinker4.renderer.enabled = false;
		yield return new WaitForSeconds(normalTimeToBlink);
		blinker5.renderer.enabled = true;
		yield return new WaitForSeconds(normalTimeToBlink);
        blinker5.renderer.enabled = false;
		yield return new WaitForSeconds(normalTimeToBlink);
		yield return new WaitForSeconds(normalTimeToBlink);
		blinker6.renderer.enabled = true;
		yield return new WaitForSeconds(normalTimeToBlink);
        blinker6.renderer.enabled = false;
		yield return new WaitForSeconds(normalTimeToBlink);
		StartCoroutine("Lights");
    }
	
	public IEnumerator AwardPrize()
    {
		StopCoroutine("Title");
		StopCoroutine("Lights");
		// Three flashes of 1 s on and 0.25 s off, 3.75 s in all, before the loops restart.
		for(int i=0;i<timesToFlash;i++)
		{
			text.renderer.enabled = true;
			blinker1.renderer.enabled = true;
	        blinker2.renderer.enabled = true;
	        blinker3.renderer.enabled = true;
	        blinker4.renderer.enabled = true;
			blinker5.renderer.enabled = true;
			blinker6.renderer.enabled = true;
	        yield return new WaitForSeconds(flashTextOnTime);
	        text.renderer.enabled = false;
			blinker1.renderer.enabled = false;
	        blinker2.renderer.enabled = false;
	        blinker3.renderer.enabled = false;
	        blinker4.renderer.enabled = false;
			blinker5.renderer.enabled = false;
			blinker6.renderer.enabled = false;
			yield return new WaitForSeconds(flashTextOffTime);
		}
		StartCoroutine("Title");
		StartCoroutine("Lights");		
    }
	
	public void Reset()
	{
		// Stops the flash and both loops before hiding the renderers, so no running coroutine can
		// switch them back on.
		StopAllCoroutines();
		
		blinker1.renderer.enabled = false;
        blinker2.renderer.enabled = false;
        blinker3.renderer.enabled = false;
        blinker4.renderer.enabled = false;
		blinker5.renderer.enabled = false;
		blinker6.renderer.enabled = false;
        text.renderer.enabled = false;
	}
}
