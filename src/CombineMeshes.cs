/*
 * Merges the meshes of all child MeshFilters, its own included, into one new mesh on this object's
 * MeshFilter, then hides the children.
 */
using UnityEngine;

[RequireComponent (typeof (MeshFilter))]
[RequireComponent (typeof (MeshRenderer))]
public class CombineMeshes : MonoBehaviour {
	void Awake() {
		MeshFilter mf = GetComponent<MeshFilter>();
		// With this object at the origin and unrotated, the children's world matrices serve as the
		// combined mesh's local space.
		transform.position = Vector3.zero;
		transform.rotation = Quaternion.identity;
	
		MeshFilter[] filters_ = GetComponentsInChildren<MeshFilter>();
		CombineInstance[] combine = new CombineInstance[filters_.Length];
	
		for (int i = 0; i < filters_.Length; i ++) {
			combine[i].mesh = filters_[i].sharedMesh;
			combine[i].transform = filters_[i].transform.localToWorldMatrix;
			filters_[i].gameObject.active = false;
		}
		
		GetComponent<MeshFilter>().mesh = new Mesh();
		GetComponent<MeshFilter>().mesh.CombineMeshes (combine);
		
		// Its own MeshFilter is among the filters deactivated above, so the object is switched
		// back on here.
		gameObject.active = true;
		mf.transform.localPosition = Vector3.zero;
	}
}
