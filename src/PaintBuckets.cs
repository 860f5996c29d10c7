using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Group of buckets; when one is hit, the others are flung away.
/// </summary>
public class PaintBuckets : MonoBehaviour {
	
	public List<Transform> buckets;
	List<Collider> colliders;
	List<Rigidbody> rigidbodies;
	
	bool _enabled;
	
	void Awake()
	{
		// Lists stay index-aligned with buckets, so a bucket without a Collider or Rigidbody adds
		// null and fails later.
		colliders = new List<Collider>();
		rigidbodies = new List<Rigidbody>();
		
		foreach(Transform bucket in buckets)
		{
			colliders.Add(bucket.GetComponent<Collider>());
			rigidbodies.Add(bucket.GetComponent<Rigidbody>());
		}
		
		_enabled = true;
	}
	
	public void Collided( Transform paintBucket, Collision hit )
	{
		if(!_enabled) return;
		
		//move us away from all other buckets
		for(int i=0; i<buckets.Count; i++)
		{
			if(buckets[i] != paintBucket)
			{
				//send bucket away
				Vector3 direction = hit.contacts[0].normal * -100;
				direction.y += 40;
				
				rigidbodies[i].AddForce( direction);
				
				//ignore future collisions
				colliders[i].enabled = false;
			}
		}
	}
	
	public void SetEnabled( bool enable )
	{
		//if we're enabling or disabling (not already set), do so
		if( (enable && !_enabled) || (!enable && _enabled) )
		{
			
			for(int i=0; i<buckets.Count; i++)
			{
				//re-enable collision detection
				colliders[i].enabled = enable;
			}
		}
		
		// Colliders change only on a real state change.
		_enabled = enable;
	}
}
