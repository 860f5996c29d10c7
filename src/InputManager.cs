/*
 * Relays jump, slide, swipe and tilt input to the Controller on the same GameObject, found in
 * Start; tilt sets its g_tilt field instead of calling a method.
 */
using UnityEngine;

public class InputManager : MonoBehaviour {

	//VARIABLES
	Controller	g_controller;


	//INTERNAL METHODS
	void Start () {
		g_controller	= this.gameObject.GetComponent<Controller>();
	}

	public void jump(){
		g_controller.jump();
	}

	public void slide(){
		g_controller.slide();
	}

	public void tilt(float p_tilt){
		g_controller.g_tilt = p_tilt;
	}

	public void swipeLeft(){
		g_controller.swipeLeft();
	}

	public void swipeRight(){
		g_controller.swipeRight();
	}
}
