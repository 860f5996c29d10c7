/*
 * Starts the run animation, then after five seconds blends the stumble over the spine while the
 * run is masked to the hip joint.
 */
using UnityEngine;
using System.Collections;

public class AnimationMixTest : MonoBehaviour
{
		public Transform hipJoint;
		public Transform spineJoint;
		public Transform masterJoint;
		bool mixed=false;
		// Use this for initialization
		void Start ()
		{
				
				animation.Play ("tricycleRun");
		}
	
		// Update is called once per frame
		void Update ()
		{
				if(!mixed&&Time.time>5)  StartCoroutine("PlayBlended");
		}

	IEnumerator PlayBlended(){
					// Set before anything yields so Update, which polls every frame, starts this
					// coroutine only once.
					mixed=true;	
					animation["beehiveStumble"].AddMixingTransform(spineJoint);					
					animation["tricycleRun"].AddMixingTransform (hipJoint);
					animation.Blend ("beehiveStumble");
					yield return new WaitForSeconds(animation["beehiveStumble"].length);
					animation["tricycleRun"].AddMixingTransform (masterJoint);
	}
}
