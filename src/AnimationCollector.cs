/*
 * Holds a clip array set in the inspector and hands it out through update's ref parameter.
 */
using UnityEngine;

public class AnimationCollector : MonoBehaviour {

	
	public AnimationClip[] clips;
	
	public void update(ref AnimationClip[] p_clips)
	{
		p_clips = this.clips;
	}
}
