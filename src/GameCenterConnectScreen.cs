/*
 * A popup whose Awake wires its two buttons. Connect only plays the button sound on press, close
 * plays it and hides the popup on tap, and Activate shows it again.
 */
using UnityEngine;

public class GameCenterConnectScreen : MonoBehaviour {
	
	public UIButton closeButton;
	public UIButton connectButton;
	
	// Use this for initialization
	void Awake () {
		connectButton.AddInputDelegate(ConnectDelegate);
		closeButton.AddInputDelegate(CloseDelegate);
	}
	
	public void Activate () {
		gameObject.SetActive(true);
	}
	
	public void ConnectDelegate(ref POINTER_INFO pointer) {
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.PRESS) {
			GameHud.GetInstance.PlayButtonSound();
		}
	}
	
	public void CloseDelegate(ref POINTER_INFO pointer) {
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP) {
			GameHud.GetInstance.PlayButtonSound();
			gameObject.SetActive(false);
		}
	}
}
