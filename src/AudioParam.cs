/*
 * Bundles the settings AudioManager.play reads for one sound. The constructors choose where it
 * plays: at a world position, on a GameObject whose AudioSource is used, or parented to a
 * Transform. Volume defaults to 1 and the layer to 0.
 */
using UnityEngine;

public class AudioParam {


	public bool isLoop;
	public bool isPersistent;
	public float volume;

	public Vector3 position;
	public GameObject l_ref;
	public Transform pl_ref;
	/// <summary>
	/// Set by AudioManager.play to the object that is actually playing.
	/// </summary>
	public GameObject s_ref;
	public int pushLayer;

	public bool isRef;

	public AudioParam(Vector3 p_position)
	{
		pushLayer = 0;
		isLoop = false;
		volume = 1;
		isPersistent = false;
		position = p_position;
	}
	
	public AudioParam(GameObject g_ref)
	{
		pushLayer = 0;
		isLoop = false;
		volume = 1;
		isPersistent = false;
		l_ref = g_ref;
	}
	
	public AudioParam(float p_volume, bool p_isLoop, bool p_persistent, Vector3 p_position)
	{
		pushLayer = 0;
		isLoop = p_isLoop;
		volume = p_volume;
		isPersistent = p_persistent;
		position = p_position;
	}
	
	public AudioParam(float p_volume, bool p_isLoop, bool p_persistent, GameObject g_ref)
	{
		pushLayer = 0;
		isLoop = p_isLoop;
		volume = p_volume;
		isPersistent = p_persistent;
		l_ref = g_ref;
	}
	
	public AudioParam(float p_volume, bool p_isLoop, bool p_persistent, Transform p_ref)
	{
		pushLayer = 0;
		isLoop = p_isLoop;
		volume = p_volume;
		isPersistent = p_persistent;
		pl_ref = p_ref;
	}
}
