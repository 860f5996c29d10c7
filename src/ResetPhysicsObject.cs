using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Restores listed objects to their local pose from Awake.
/// </summary>
public class ResetPhysicsObject : MonoBehaviour {
	
	public List<Transform> objects;
	
	[HideInInspector]
	List<Vector3> positions;
	[HideInInspector]
	List<Quaternion> rotations;
		
	void Awake()
	{
		positions = new List<Vector3>();
		rotations = new List<Quaternion>();
		
		foreach( Transform obj in objects)
		{
			// Null entries are skipped here but not in objects, so after one, indexes in positions
			// no longer match objects.
			if(obj)
			{
				positions.Add( obj.localPosition );
				rotations.Add( obj.localRotation );
			}
		}
		
	}
	
	public void Reset()
	{
		for(int i=0; i<objects.Count; i++)
		{
			if(objects[i] && positions != null)
			{
				objects[i].localPosition = positions[i];
				objects[i].localRotation = rotations[i];
			}
		}
		
	}
}
