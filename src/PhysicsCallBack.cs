/*
 * Passes its trigger enter and exit events on to the assigned Controller.
 */
using UnityEngine;

public class PhysicsCallBack : MonoBehaviour
{

		public Controller callback;
	
		private void OnTriggerEnter (Collider other)
		{
				callback.OnTriggerEnter (other);
		}

		private void OnTriggerExit (Collider other)
		{
				callback.OnTriggerExit (other);
		}
}
