/*
 * Holds a ring's value and collection flags, and caches its child mesh renderer and its collider
 * in Awake.
 */
using UnityEngine;

public class Ring : MonoBehaviour {
	
	[HideInInspector]
	public int _value;
	
	[HideInInspector]
	public bool collected;
	[HideInInspector]
	public bool movedToHud;
	
	[HideInInspector]
	public MeshRenderer myRenderer;
	[HideInInspector]
	public Collider myCollider;
		
	void Awake()
	{
		myRenderer = GetComponentInChildren<MeshRenderer>();
		myCollider = collider;
	}
}
