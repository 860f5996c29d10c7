/*
 * While a collider is inside the trigger, a coroutine sets the controller's offsetY every frame.
 * The value is interpolated between the heights of roofEnd and roofStart by the ratio of the
 * collider's horizontal distance from roofEnd to the start-to-end span. Each entry restarts the
 * coroutine, and it stops on exit or once the ratio goes past 1.
 */
using UnityEngine;
using System.Collections;

public class PhysicsTerrain : MonoBehaviour
{
		public Transform roofStart;
		public Transform roofEnd;
		public Controller m_controller;
		internal float minReachedHeight = 100;
		internal Vector3 maxDiff;
		internal float minHeight;
		internal float maxHeight;

		private void OnTriggerEnter (Collider other)
		{
				m_controller = other.transform.root.gameObject.GetComponent<Controller> ();
				// Measured before roofEnd is flattened, so the span includes the height
				// difference.
				// It stays flattened, so the heights are measured on the first entry only.
				if (maxDiff == Vector3.zero) {
						maxDiff = roofEnd.position - roofStart.position;			
						Vector3 yOnly = roofEnd.position;
						maxHeight = yOnly.y;
						yOnly.y = 0;				
						roofEnd.position = yOnly;
						yOnly = roofStart.position;
						minHeight = yOnly.y;
				}
				StopCoroutine ("Exec");
				StartCoroutine ("Exec", other);
		}

		IEnumerator Exec (Collider other)
		{
				
				bool execute = true;
				while (execute) {
						
						Vector3 temp_pos = other.transform.position;
						temp_pos.y = 0;
						Vector3 diff = roofEnd.position - temp_pos;
						// Example: with a span of 10 and a horizontal distance of 4, mgt is 0.4,
						// so the height lies 40% of the way from maxHeight to minHeight.
						float mgt = diff.magnitude / maxDiff.magnitude;
		
						float height = Mathf.Lerp (maxHeight, minHeight, mgt);
						Debug.Log (height);

						if (mgt > 1 || mgt < 0) {
								
								execute = false;
								StopCoroutine ("Exec");
						}

						m_controller.offsetY = height;
						
						yield return null;
				}
		}

		private void OnTriggerExit (Collider other)
		{
				StopCoroutine ("Exec");
		}
}
