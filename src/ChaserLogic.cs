/*
 * Places this object between two markers by a 0..1 value that eases toward its target by at most
 * delta each frame.
 */
using UnityEngine;

public class ChaserLogic : MonoBehaviour
{
	public Transform maxDist;
	public Transform minDist;
	public float delta;
	
	
	internal float p_madness;
	internal float abs_madness;
	
	/// <summary>
	/// Get returns the eased value; set stores the target.
	/// </summary>
	public float madness {
		
		get{
			return p_madness;	
		}
		set{
			abs_madness = value;	
		}
	}
	
	private void Update ()
	{
		p_madness = Mathf.MoveTowards (p_madness, abs_madness, delta);
		transform.position = Vector3.Lerp (maxDist.position, minDist.position, p_madness);
	}

	
	public void updateBy (float val)
	{
		madness += val;
		madness = Mathf.Clamp01 (madness);
	}
}
