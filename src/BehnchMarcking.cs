/*
 * Each frame, times a loop of Mathf.Asin calls whose count the on-screen button raises by 150, and
 * shows the elapsed milliseconds in a label.
 */
using UnityEngine;
using System.Diagnostics;

public class BehnchMarcking : MonoBehaviour
{
	public int extraExeutionTime ;
	public int cycles;

	void OnGUI(){
		if (GUI.Button (new Rect (1, 1, Screen.width, 40), "Add 150 cycles")) {
			cycles +=150;
		}
		GUI.Label (new Rect (1, 50, Screen.width,40), "Time Cycles Miliseconds:" + extraExeutionTime);
	}
	void Update ()
	{
		// A new stopwatch is made every frame, so each reading covers only this frame's loop.
		System.Diagnostics.Stopwatch SW = new System.Diagnostics.Stopwatch ();
		SW.Start ();
		for (int i = 0; i < cycles; i++) {
			if (cycles % 2 == 0) {
				float YTest = 12.3f;
				float ZTest = 12.3f;
				float nX = 12.3f;
				float nY = 12.3f;
				float nZ = 12.3f;
				float TestTheta = 12.3f;
			TestTheta = Mathf.Asin (nZ);
			} else {
				float YTest = 12.3f;
				float ZTest = 12.3f;
				float nX = 12.3f;
				float nY = 12.3f;
				float nZ = 12.3f;
				float TestTheta = 12.3f;
				TestTheta=Mathf.Asin (nZ);
			}
		}
		SW.Stop ();
		// Elapsed.Milliseconds is only the millisecond component (0 to 999) of the span, so a 1.2
		// s frame shows 200.
		extraExeutionTime = SW.Elapsed.Milliseconds;
	}
}
