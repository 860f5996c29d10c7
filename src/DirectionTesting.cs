using UnityEngine;

public class DirectionTesting : MonoBehaviour {

	public GameObject temp1;
	public GameObject temp2;
	public GameObject temp3;
	public float clamp;
		// Update is called once per frame
		void Update () {
		// clamp 0 gives temp2's position, 1 gives temp3's; Lerp clamps values beyond.
		temp1.transform.position = Vector3.Lerp(temp2.transform.position,temp3.transform.position,clamp);
		}
}
