/*
 * Plays sounds listed by Resources path, reusing GameObjects that carry AudioSources. play either
 * uses a given object or takes an idle one from audioSources, creating a new object when neither
 * gives a source. It records every source in activePool under a layer index, so updateAudio can
 * set the volume of a whole layer. Non-persistent sounds start a RegisterEvent coroutine that
 * waits for the clip to end and then calls Dispose. Dispose releases the clip and returns
 * pool-owned objects, deactivated, to the idle pool, up to an optional limit. A separate
 * dictionary stores float lists under integer handles.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AudioManager : MonoBehaviour {
	
	/// <summary>
	/// With layering on, sounds and layer are parallel lists: sounds[i] was pushed with layer[i],
	/// so every add or remove on one list must be matched on the other.
	/// </summary>
	internal class SoundPool
	{
		
		internal List<GameObject> sounds;
		internal List<int> layer;

		public bool supportsLayering;
		
		public SoundPool()
		{
			sounds = new List<GameObject>();
			layer = new List<int>();
		}
		
		public int capacity 
		{
			get{
				return sounds.Count;
			}
		}
		
		public void push(GameObject temp)
		{
			sounds.Add(temp);
		}

		/// <summary>
		/// Does nothing when layering is off, which keeps the idle pool free of layer entries.
		/// </summary>
		public void push(int layerIndex, GameObject temp)
		{
			if (supportsLayering) 
			{
				layer.Add(layerIndex);
				sounds.Add (temp);
			}
		}
		
		/// <summary>
		/// Takes the oldest idle object, after dropping those destroyed meanwhile; an entry lacking an
		/// AudioSource stays in the pool and null is returned.
		/// </summary>
		public AudioSource pop()
		{
			while(sounds.Count > 0 && sounds[0] == null) sounds.RemoveAt(0);
			GameObject l_obj = (sounds.Count > 0) ? sounds[0] :null;
			
			if(l_obj != null)
			{
				AudioSource l_asrc = l_obj.GetComponent<AudioSource>();
				
				if(l_asrc)
				{
					sounds.RemoveAt(0);
					l_obj.active = true;
				}
				
				return l_asrc;
			}
			
			return null;
		}
		
		/// <summary>
		/// Returns the AudioSource of each entry tagged with the layer; the list is empty when
		/// layering is off or nothing matches.
		/// </summary>
		public List<AudioSource> pop(int layerIndex)
		{
			List<AudioSource> children = new List<AudioSource>();
			if (supportsLayering) 
			{
				for(int i = 0; i < layer.Count; i++)
				{
					if( layerIndex == layer[i] )
					{
						children.Add( sounds[i].GetComponent<AudioSource>() );
					}
				}
			}
			return children;
		}
		
		public void dispose(GameObject obj)
		{
			// Removing at i without stepping back skips the next entry, so only non-adjacent
			// duplicates of an object are all removed.
			for(int i = 0; i < sounds.Count; i++)
			{
				if(sounds[i] == obj)
				{
					if(supportsLayering)
					{
						sounds.RemoveAt(i);
						layer.RemoveAt(i);
					}
					else
					{
						sounds.RemoveAt(i);
					}
				}
			}
		}
		
	}
	
	/// <summary>
	/// Idle, deactivated objects waiting for reuse, without layers.
	/// </summary>
	internal SoundPool audioSources;
	/// <summary>
	/// Sources started by play, tagged by layer; Dispose also searches it to decide whether a clip
	/// is still in use.
	/// </summary>
	internal SoundPool activePool;
	
	internal bool hasLimit = false;
	internal int i_limit;
	
	public string[] Sounds;
	
	/// <summary>
	/// Write-only; setting it once turns on the cap that Dispose applies to the idle pool.
	/// </summary>
	public int limit
	{
		set
		{
			i_limit = value;
			hasLimit = true;
		}
	}
	
	public Dictionary<int,List<float>> handles = new Dictionary<int,List<float>>();
	
	public void Awake()
	{
		audioSources = new SoundPool();
		audioSources.supportsLayering = false;

		activePool = new SoundPool();
		activePool.supportsLayering = true;
	}

	/// <summary>
	/// Picks the source in this order: the AudioSource on param.l_ref (added if absent), else an
	/// idle pooled one, else a freshly created object.
	/// </summary>
	public AudioSource play(int index, AudioParam param)
	{
		AudioClip l_aclip = (AudioClip)Resources.Load(Sounds[index],typeof(AudioClip));
				
		AudioSource l_asrc;
		if (param.l_ref == null)
		{
			l_asrc = audioSources.pop();
		}
		else
		{
			l_asrc = param.l_ref.GetComponent<AudioSource>();
			if (l_asrc == null)
			{
				l_asrc = param.l_ref.AddComponent<AudioSource>();
			}
		}
		
		if(!l_asrc)
		{
			GameObject l_cache = new GameObject("TempAudio" + Time.timeSinceLevelLoad.ToString() + Random.Range(1,100));
			l_cache.AddComponent<AudioSource>();
			l_asrc = l_cache.GetComponent<AudioSource>();
		}

		// Every played source is tracked here, pooled or not, so updateAudio and Dispose can find
		// it.
		activePool.push(param.pushLayer, l_asrc.gameObject);

		// A parent transform wins: the source is attached and centred on it. Only when there is no
		// reference object at all is param.position used.
		if (param.pl_ref != null) 
		{
			l_asrc.gameObject.transform.parent = param.pl_ref;
			l_asrc.gameObject.transform.localPosition = Vector3.zero;
		}
		else if(!param.l_ref)
		{
			l_asrc.gameObject.transform.position = param.position;
		}

		l_asrc.clip = l_aclip;
		setAudioSrcProp(l_asrc, param);
		
		// Persistent sounds get no release coroutine, so their objects stay in activePool.
		if(!param.isPersistent)
		{
			param.s_ref = l_asrc.gameObject;
			StartCoroutine("RegisterEvent",param);
		}
		
		l_asrc.Play();

		return l_asrc;
	}
	
	public AudioSource play(int index, int layerIndex, AudioParam param)
	{
		param.pushLayer = layerIndex;
		return play (index, param);
	}

	public void updateAudio(int layerIndex, AudioParam param)
	{
		List<AudioSource> aSources = activePool.pop( layerIndex );
		foreach ( AudioSource child in aSources )
		{
			child.volume = param.volume;
		}
  	}
	
	/// <summary>
	/// Plays the clips one after another, waiting each clip's length before starting the next;
	/// param needs at least as many entries as indexToPlay.
	/// </summary>
	public IEnumerator play(List<int> indexToPlay, List<AudioParam> param)
	{
		int i = 0;
		while( i < indexToPlay.Count)
		{
			AudioSource l_asrc = play(indexToPlay[i],param[i]);
			AudioClip l_ac = l_asrc.clip;
			yield return new WaitForSeconds(l_ac.length);
			i++;
		}
	}
	
	public IEnumerator play(List<int> indexToPlay, List<AudioParam> param,int handle)
	{
		int i = 0;
		while( i < indexToPlay.Count)
		{
			AudioSource l_asrc = play(indexToPlay[i],param[i]);
			AudioClip l_ac = l_asrc.clip;
			yield return new WaitForSeconds(l_ac.length);
			i++;
		}
	}
	
	public int createHandle()
	{
		// Example: 16 seconds in gives 4 plus 1 to 999; a key in use is stepped past.
		int l_handle = (int)Mathf.Sqrt(Time.timeSinceLevelLoad) + Random.Range(1,1000);
		while(handles.ContainsKey(l_handle)) l_handle++;
		handles.Add( l_handle, new List<float>());
		
		return l_handle;
	}
	
	public void updateHandle(int handleIndex, List<float> handleData)
	{
		this.handles[handleIndex] = handleData;
	}
	
	public void disposeHandle(int handle)
	{
		handles.Remove(handle);
	}
	
	public List<float> getHandle(int handle)
	{
		// Throws KeyNotFoundException for a handle never created or already disposed.
		return handles[handle];
	}
	
	internal void  setAudioSrcProp( AudioSource l_asrc, AudioParam param)
	{
		l_asrc.volume = param.volume;
		l_asrc.loop = param.isLoop;
	}
	
	
	internal IEnumerator RegisterEvent( AudioParam param)
	{
		GameObject p_object = param.s_ref;
		AudioSource l_source = p_object.GetComponent<AudioSource>();
		
		l_source.Play();
		
		// Looping sources are never released by this coroutine.
		if(!l_source.loop)
		{
        	while (l_source.isPlaying)
        	{
           		 yield return null;
        	}
			Dispose(p_object,param);
		}
	}
	
	internal void Dispose(GameObject p_object, AudioParam param)
	{
		AudioSource l_asrc = p_object.GetComponent<AudioSource>();
		
		if(l_asrc)
		{
			AudioClip l_aclip = l_asrc.clip;
			
			l_asrc.clip = null;
			// The clip was cleared from this source just above, so the source does not count as
			// still using it; the s check skips destroyed entries.
			if(l_aclip && !activePool.sounds.Exists(s => s && s.GetComponent<AudioSource>().clip == l_aclip))
			{
				// The clip is unloaded once no tracked source holds it, so the next play loads it
				// again from Resources.
				Resources.UnloadAsset(l_aclip);
			}		
			
			activePool.dispose(p_object);

			// Only objects taken from the pool or created by play are recycled; an object supplied
			// through l_ref keeps its AudioSource and stays active.
			if( param.l_ref == null )
			{
				if(hasLimit)
				{
					// Example: with limit 3 and three idle objects already pooled, a fourth
					// finished object is destroyed instead of pooled.
					if( audioSources.capacity < i_limit)
					{
						audioSources.push(p_object);
						p_object.active = false;				
					}
					else
					{
						Destroy(p_object);
					}
				}
				else
				{
					audioSources.push(p_object);
					p_object.active = false;
				}
			}
		}
	}



	
}
