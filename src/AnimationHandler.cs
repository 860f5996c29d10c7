/*
 * Keeps named sets of animation clips and swaps them onto a Unity Animation component. Each set is
 * loaded from a Resources prefab whose AnimationCollector lists the clips. Awake creates every
 * set's dictionary and loads the default set. Later, update, append and switchLayer load other
 * sets by index and move currentAnim. Within a set, a clip is found by key through a dictionary
 * filled at load, or by array index.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimationHandler : MonoBehaviour {
	
	[System.Serializable]
	public class miniAnim
	{
		public string resourcesPath;
		public string tag;
	}
	
	[System.Serializable]
	public class Anim
	{		
		public string name;
		public miniAnim m_hdata;
		public string[] keys;
		
		internal AnimationClip[] m_clips;
		internal GameObject animationRef;
		internal Dictionary<string,AnimationClip> animationData;
		
		public void init()
		{
			animationData = new Dictionary<string,AnimationClip>();
		}
		
		public void dispose()
		{
			m_clips = new AnimationClip[0];
			animationData.Clear();
		}
		
		/// <summary>
		/// Reloads from scratch, so init must already have run: dispose empties the array and the
		/// dictionary, and keys from an earlier load cannot collide. Each key maps to the first
		/// clip whose name ends with it. For example, keys run and jump with clips heroRun and
		/// heroJump map run to heroRun. Setting j to the length stops the scan after that first
		/// match, and a key with no match is left out.
		/// </summary>
		public void load()
		{
			dispose();
			
			animationRef = (GameObject)Resources.Load( m_hdata.resourcesPath, typeof(GameObject) );
			AnimationCollector l_AC = animationRef.GetComponent<AnimationCollector>();

			l_AC.update(ref m_clips);
			
			for(int i = 0; i < keys.Length; i++)
			{
				for( int j = 0; j < m_clips.Length; j++ )
				{
					if( m_clips[j].name.EndsWith(keys[i]) )
					{
						animationData.Add(keys[i],m_clips[j]);
						j = m_clips.Length;
					}
					
				}
			}
			
		}
		
		/// <summary>
		/// Returns null for a key that matched no clip at load, since TryGetValue leaves the out
		/// value at its default.
		/// </summary>
		public AnimationClip pop(string key)
		{
			AnimationClip l_clip;
			
			animationData.TryGetValue( key, out l_clip );
			
			return l_clip;
		}
		
		public AnimationClip pop(int key)
		{
			return m_clips[key];
		}
		
		public Dictionary<string,AnimationClip> pop()
		{
			return animationData;
		}
	}

	public int defaultAnim;
	public int currentAnim;
	public Anim[] AnimationData;
	
	internal int currentLayer;
	
	
	// Use this for initialization
	void Awake () {
		
		foreach(Anim l_anim in AnimationData)
		{
			l_anim.init();
		}
		
		this.currentAnim = defaultAnim;
		AnimationData[defaultAnim].load();
	}
	

	
	public Dictionary<string,AnimationClip> pop()
	{
		return AnimationData[this.currentAnim].pop();
	}
	
	public AnimationClip pop(string key)
	{
		return AnimationData[this.currentAnim].pop(key);
	}
	
	/// <summary>
	/// Removes the current set's clips by the full names they were added under, then adds the new set's.
	/// </summary>
	public void update( Animation p_anim, int layer)
	{
		// The old clips are removed while currentAnim still points at the old set, before the new
		// set is loaded and made current.
		foreach(AnimationClip l_clip in AnimationData[currentAnim].m_clips)
		{
			p_anim.RemoveClip(l_clip.name);
		}
		
		AnimationData[layer].load();
		
		currentAnim = layer;
		
		foreach (AnimationClip l_clip in AnimationData[currentAnim].m_clips) {			
			p_anim.AddClip(l_clip,l_clip.name);
		}
	}
	
	/// <summary>
	/// Adds another set's clips without removing any and without changing currentAnim, so keyed
	/// lookups still read the current set.
	/// </summary>
	public void append( Animation p_anim, int layer)
	{
		AnimationData[layer].load();
		
		foreach (AnimationClip l_clip in AnimationData[layer].m_clips) {			
			p_anim.AddClip(l_clip,l_clip.name);
		}
	}
	
	public void update( Animation p_anim)
	{
		AnimationData[currentAnim].load();
		foreach (AnimationClip l_clip in AnimationData[currentAnim].m_clips) {
			
			p_anim.AddClip(l_clip,l_clip.name);
		}
	}
	
	/// <summary>
	/// Loads the new set before disposing the old one; the current layer is only reloaded.
	/// </summary>
	public void switchLayer(int layer)
	{
		AnimationData[layer].load();
		if(layer != currentAnim) AnimationData[currentAnim].dispose();
		
		
		currentAnim = layer;
	}
	
	
	public void play(string key, Animation animComp )
	{
		animComp.clip = AnimationData[currentAnim].pop(key);
		animComp.Play();

	}
	
	public void crossfade(string key, Animation animComp, float t )
	{
		animComp.clip = AnimationData[currentAnim].pop(key);
	}
}
