/*
 * Sends an ObstacleParam set in the inspector to the method named by methodName on the root of
 * whatever enters the trigger; if no receiver has that method, nothing happens.
 */
using UnityEngine;

public class GeneralObstacle : MonoBehaviour {
	public string methodName;
	
	public ObstacleParam param;
	
	public enum ConditionalRq{
		none, slideing, jumpingOrSlideing, jumping
	};


	[System.Serializable]
	public class ObstacleParam{
		public ConditionalRq conditional;		
		public float slowdownVal;
		public string animName;	
		public string animName_Slideing;
		public string animName_Jumping;
		public int soundIndex = -1;	
		public GameObject refObj;
	}
	
	void OnTriggerEnter (Collider other) 
	{
		Transform root = other.transform.root;		
		root.gameObject.SendMessage(methodName, param,SendMessageOptions.DontRequireReceiver);
	}		
}
