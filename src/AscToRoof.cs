using UnityEngine;
using System.Collections;

public class AscToRoof : MonoBehaviour
{
		public Transform roofStart;
		public Transform roofEnd;
		public Controller m_controller;
		internal float minReachedHeight = 100;
		internal Vector3 maxDiff;
		internal float minHeight;
		internal float maxHeight;
		public bool switched = false;

		private void OnTriggerEnter (Collider other)
		{
				m_controller = other.transform.root.gameObject.GetComponent<Controller> ();
				// The span is taken before roofEnd is flattened, so it includes the rise between
				// the two points.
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
						// mgt is 0 at roofEnd and 1 a full span away; span 10 and 5 away gives
						// 0.5, halfway between the heights.
						float mgt = diff.magnitude / maxDiff.magnitude;
						float height = Mathf.Lerp (maxHeight, minHeight, mgt);
						Debug.Log (mgt);
						// Once past one span the loop ends, but this frame's height is still
						// applied.
						if (mgt > 1 || mgt < 0) {
								execute = false;
								switched = false;
								StopCoroutine ("Exec");
						}
						m_controller.groundPos = height;
						yield return null;
				}
		}

		private void OnTriggerExit (Collider other)
		{
				StopCoroutine ("Exec");
				switched = false;
		}
}
