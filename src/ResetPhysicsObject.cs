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
			// A null entry keeps its place with a blank pose, so indexes in positions match objects.
			if(obj)
			{
				positions.Add( obj.localPosition );
				rotations.Add( obj.localRotation );
			}
			else
			{
				positions.Add( Vector3.zero );
				rotations.Add( Quaternion.identity );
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
