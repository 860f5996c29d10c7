/*
 * Maps W, S, A and D presses to jump, slide, left and right, and held Q or E to tilt 1 or -1.
 */
using UnityEngine;

public class WindowsInput : MonoBehaviour {

	//VARIABLES
	private InputManager	g_manager;

	//INTERNAL METHODS
	void Start () {
		g_manager	= this.gameObject.GetComponent<InputManager>();
	}
	
	void Update () {
		if(Input.GetKeyDown(KeyCode.W)){
			g_manager.jump();
		}

		if(Input.GetKeyDown(KeyCode.S)){
			g_manager.slide();
		}

		if(Input.GetKeyDown(KeyCode.A)){
			g_manager.swipeLeft();
		}

		if(Input.GetKeyDown(KeyCode.D)){
			g_manager.swipeRight();
		}

		// Tilt resets to 0 on frames with neither key held; Q wins when both are held.
		if(Input.GetKey(KeyCode.Q)){
			g_manager.tilt(1.0f);
		}
		else if(Input.GetKey(KeyCode.E)){
			g_manager.tilt(-1.0f);
		}
		else{
			g_manager.tilt(0.0f);
		}
	}
}
