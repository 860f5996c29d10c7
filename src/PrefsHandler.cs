/*
 * Exposes the selected character index, which currentCharacter always reports as 0.
 */
using UnityEngine;

public class PrefsHandler : MonoBehaviour {


	//ACCESORS
	public  int g_character{
		get	{ return currentCharacter(); }
	}

	//METHODS
	public int currentCharacter(){
		return 0;
	}
}
