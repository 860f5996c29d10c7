/*
 * Plays each clip in the array in turn, waiting for each clip's length before switching to the
 * next.
 */
using UnityEngine;
using System.Collections;

public class PlayAnimations : MonoBehaviour {

	public AnimationClip[] clips;
	// Use this for initialization
	IEnumerator Start () {
	
		foreach(AnimationClip clip in clips)
		{
			gameObject.animation.clip = clip;
			gameObject.animation.Play();
			yield return new WaitForSeconds(clip.length);
		}			
	}
}
