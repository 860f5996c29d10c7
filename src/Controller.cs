/*
 * Drives the runner: it moves this object forward each frame, places the spawned character between
 * two lane markers by tilt, and handles jumps, slides, turns and obstacle hits. Start loads the
 * selected character from Resources, attaches its animations through AnimationHandler and
 * registers itself with the character's PhysicsCallBack. Height and ground level change through
 * coroutines that step yPos, offsetY or the y position toward a target over frames. The jumping
 * and sliding flags exclude each other, gate the actions and obstacle checks, and choose the
 * animation execParam plays. Sounds go through AudioManager.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Controller : MonoBehaviour {
	
	/// <summary>
	/// Units per second the character falls back in applyGravity.
	/// </summary>
	const float gravity = 3.8f;
	
	public string[] players;
	
	private bool started;
	
	public float g_xOffset;
	public WorldManager g_manger;
	public AudioManager a_manager;
	public AnimationHandler animHandler;
	
	public ChaserLogic chaserLogic;
	
	public float speed;
	public float jumpForce;
	public float slideForce;
	public float obstacleSlowdown;
	public float g_volume;
	
	/// <summary>
	/// The slideCount value that triggers the alternate slide in slide.
	/// </summary>
	private const int minSlideForBurn = 3;
	
	PrefsHandler prefHandler;
	
	[HideInInspector]
	public float tilt;
	[HideInInspector]
	public Vector3 g_temp;
	[HideInInspector]
	public bool isSlideing;
	[HideInInspector]
	public bool isJumping;
	
	private int selectedCharacter;
	private int selectedChaser;
	
	private bool canTurn;
	private Vector3 g_cache;
	internal bool hasTurned;
	internal GameObject turnTrigger;
	
	internal Transform maxLeft;
	internal Transform maxRight;
	internal Transform charRef;
	internal Transform turnCenter;
	
	internal Animation char_anim;
	internal string lastPlayed;
	internal bool hasMount;
	
	internal float cacheYPos;
	internal float yPos;
	internal float ctilt;
	
	private float actualgPos;
	internal int slideCount = 0;
	
	public float offsetY = 0;

    internal bool canSetTilt = true;
	
	/// <summary>
	/// Writes are ignored while setTilt's timer runs, so input cannot override the tilt forced by a
	/// stumble.
	/// </summary>
	[HideInInspector]
	public float g_tilt
	{
		get
		{
			return tilt;
		}
		set
		{
			if(canSetTilt)
			{
				tilt = value;
			}
		}
	}
	
	/// <summary>
	/// Setting it, to either value, also calls OnStart, which replays the run crossfade and the
	/// start sounds.
	/// </summary>
	public bool g_started
	{
		get
		{
			return started;
		}
		set
		{
			started = value;
			OnStart();
		}
	}
	
	/// <summary>
	/// Setting it moves the object at once, while setGroundLevel eases it there instead.
	/// </summary>
	public float groundPos
	{
		get
		{
			return actualgPos;	
		}
		set
		{
			actualgPos = value;
			setGround(value);
		}
	}
	
	void Start () {
		
		// Moves maxLeft by +g_xOffset and maxRight by -g_xOffset along their own x axes.
		foreach (Transform l_trans in transform)
		{
			if( l_trans.name == "maxLeft" )
			{
				l_trans.Translate(g_xOffset,0,0,Space.Self);
				maxLeft = l_trans;
			}
			if( l_trans.name == "maxRight" )
			{
				l_trans.Translate(-g_xOffset,0,0,Space.Self);
				maxRight = l_trans;
			}
		}
		
		g_manger.generatePath(4);

		g_temp = transform.position;

		prefHandler = gameObject.GetComponent<PrefsHandler>();
		selectedCharacter = prefHandler.g_character;

		// Must come after the markers are found, because once started is true Update uses charRef
		// and both markers.
		GameObject temp = (GameObject)Resources.Load(players[selectedCharacter]);
		
		GameObject temp_ref = (GameObject)Instantiate(temp, transform.position,this.transform.localRotation); 
		temp_ref.transform.parent = transform;
		charRef = temp_ref.transform;
		
		char_anim = temp_ref.GetComponent<Animation>();
		
		// Loads the current set onto the new Animation, then adds set 1 beside it.
		animHandler.update(char_anim);
		animHandler.append(char_anim,1);

		PhysicsCallBack phCaller = charRef.GetComponent<PhysicsCallBack>();
		phCaller.callback = this;
		
		// Sets the field rather than g_started, so OnStart runs once, on the explicit call below.
		started = true;
		char_anim.Play("run");
		lastPlayed = "run";
		
		OnStart();
	}
	
	/// <summary>
	/// Stopping first keeps a single easing coroutine running, so two targets do not fight.
	/// </summary>
	public void setGroundLevel( float x)
	{
		StopCoroutine("updateGroundPlane");
		StartCoroutine("updateGroundPlane", x);
	}
	
	public void setPlayerOffset( float x)
	{
		StopCoroutine("updatePlayerOffset");
		StartCoroutine("updatePlayerOffset", x);
	}

	public void setGround( float target)
	{
		Vector3 temp = transform.position;
		temp.y = target;
		this.transform.position = temp;
	}
	
	public IEnumerator updatePlayerOffset( float target)
	{
		float current = -100;
		current = offsetY;
		
		while( target != current)
		{
			// Steps by at most 4 * speed each frame.
			current = Mathf.MoveTowards(current,target,4 * speed);
			offsetY = current; 
			Debug.Log("Target:" + target + "/Current" + current);
			yield return null;
		}
	}
	
	/// <summary>
	/// Steps y by at most 0.5 per frame, not per second; for example, going from 0 to 2 takes four
	/// frames.
	/// </summary>
	public IEnumerator updateGroundPlane( float target)
	{
		float current = -100;

			
		while(target != current)
		{
			Vector3 tempPos = transform.position;
			
			current = tempPos.y;
			current = Mathf.MoveTowards(current,target,0.5f);
			tempPos.y = current;
			this.transform.position = tempPos;
			yield return null;
		}
	}
	
	
	/// <summary>
	/// ctilt maps tilt from -1..1 to 0..1: tilt -1 gives 0 (maxLeft), 0 gives 0.5 and 1 gives 1
	/// (maxRight). With a step of 1 it gets there in one frame. The height is yPos plus offsetY.
	/// </summary>
	void Update()
	{
		if (started)
		{
			Vector3 localPos = charRef.localPosition;
			ctilt = Mathf.MoveTowards(ctilt, (tilt / 2) + 0.5f, 1.0f);
			localPos = Vector3.Lerp(maxLeft.transform.localPosition, maxRight.transform.localPosition, ctilt);
			localPos.y = yPos + offsetY;

			charRef.localPosition = localPos;

			// Forward motion is along this object's own z, so a 90 degree turn changes the running
			// direction.
			transform.Translate(new Vector3(0, 0, speed * Time.deltaTime), Space.Self);
		}
	}
	
	
	/// <summary>
	/// Queues the two start sounds through the sequential play coroutine; the second loops and is
	/// persistent, so it is never released.
	/// </summary>
	public void OnStart()
	{
		char_anim.CrossFade("run",0.2f);
		
		List<int> l_indexes = new List<int>();
		List<AudioParam> l_params = new List<AudioParam>();
		
		l_indexes.Add(99);
		l_indexes.Add(100);
		
		l_params.Add( new AudioParam( g_volume,false,false,this.gameObject ) );
		l_params.Add( new AudioParam( g_volume,true,true,this.gameObject ) );
		
		StartCoroutine(a_manager.play(l_indexes,l_params));
	}
	

	
	public void jump()
	{
		if(!isSlideing & !isJumping)
		{
			isJumping = true;
			// Remembers the height to land back on.
			cacheYPos = yPos;
			StartCoroutine(addJumpForce());
		}
	}
	
	/// <summary>
	/// Speed rises by 2 for the whole jump and drops back in applyGravity. Example: with jumpForce
	/// 1 the rise at 1.9 per second takes about 0.53 seconds, and the fall at 3.8 takes about 0.26
	/// seconds.
	/// </summary>
	public IEnumerator addJumpForce()
	{
		speed = speed + 2;
		StartCoroutine(playAnim("jump"));
		float targetHeight = jumpForce + yPos;
		
		while(yPos != targetHeight)
		{
			yPos = Mathf.MoveTowards(yPos,targetHeight,1.9f * Time.deltaTime);
			
			yield return null;
		}
		
		StartCoroutine(applyGravity());
		
	}
	
	public IEnumerator applyGravity()
	{
		while(yPos != cacheYPos)
		{
			yPos = Mathf.MoveTowards(yPos,cacheYPos,Time.deltaTime * gravity);
			yield return null;
		}
		
		// isJumping clears only on landing, so no slide or second jump can start mid-air.
		isJumping = false;
		speed = speed - 2;
	}
	
	public void slide()
	{
		if(!isJumping & !isSlideing)
		{
			isSlideing = true;

			// Every fourth slide, counted from 0, plays the special animation and sound; -1 here
			// brings the count back to 0 with the increment below.
			if( slideCount == minSlideForBurn)
			{
				slideCount = -1;
				StartCoroutine(playAnim("slideEnter","slideStay","buttFire",2,2));
				a_manager.play(25,new AudioParam(g_volume,false,false,transform));
				// isSlideing clears 2.5 seconds later in both branches, regardless of how long the
				// animations run.
				StartCoroutine( setSlide( false,2.5f));
			}
			else
			{
				StartCoroutine(playAnim("slideEnter","slideStay","slideExit",2));
				a_manager.play(26,new AudioParam(g_volume,false,false,transform));
				StartCoroutine( setSlide( false,2.5f));
			}

			slideCount++;
		}
	}
	
	public IEnumerator setSlide(bool val,float t)
	{
		yield return new WaitForSeconds(t);
		isSlideing = val;
	}

	/// <summary>
	/// Inside a turn trigger, snaps to the tile's center and rotates -90 degrees about y, once per
	/// trigger, since hasTurned resets on leaving it. Elsewhere the swipe is a stumble to the left
	/// unless mounted.
	/// </summary>
	public void swipeLeft()
	{
		
		if(canTurn & !isSlideing & !isJumping )
		{
			TileBase temp = turnTrigger.GetComponent<TileBase>();
			
			// When the tile asks for it, the chosen side goes to setExitPoint, true for left and
			// false for right.
			if(temp.rq_taskScheduler)
			{
				temp.setExitPoint(true);
			}
			if(!hasTurned)
			{
				transform.position = turnCenter.position;
				
				Vector3 oldRot = transform.eulerAngles;
				
				oldRot.y -= 90.0f;
				
				transform.eulerAngles = oldRot;
				
				g_temp = turnTrigger.transform.position;
				
				hasTurned = true;
				
			}
		}
		else if(!isSlideing & !isJumping)
		{
			if(!hasMount)
			{
				// Locks g_tilt for half a second while tilt is forced to the left edge.
				StartCoroutine(setTilt(0.5f));
				tilt = -1;
				StartCoroutine(playAnim("smallStumble"));
			}
		}
	}
	
	public void swipeRight()
	{
		if(canTurn )
		{
			
			TileBase temp = turnTrigger.GetComponent<TileBase>();
			
			if(temp.rq_taskScheduler)
			{
				temp.setExitPoint(false);
			}
			if(!hasTurned)
			{
				transform.position = turnCenter.position;
				
				Vector3 oldRot = transform.eulerAngles;
				
				oldRot.y += 90.0f;
				
				transform.eulerAngles = oldRot;
				
				g_temp = turnTrigger.transform.position;
				
				hasTurned = true;
				
			}
		}
		else
		{
			if(!hasMount)
			{
				StartCoroutine(setTilt(0.5f));
				tilt = 1;
				StartCoroutine(playAnim("smallStumble"));
			}
		}
	}
	
	/// <summary>
	/// Crossfades to the clip and back to lastPlayed 0.1 seconds before it ends; the clip must be
	/// on char_anim.
	/// </summary>
	public IEnumerator playAnim(string animName)
	{
		AnimationClip temp_clip = char_anim.GetClip(animName);
		
		float t = temp_clip.length;

		char_anim.CrossFade(animName,0.2f);
		yield return new WaitForSeconds(t - 0.1f);
		char_anim.CrossFade(lastPlayed,0.2f);
	}
	
	/// <summary>
	/// The middle clip is held for t seconds, and the end clip plays for its own length.
	/// </summary>
	public IEnumerator playAnim(string start,string middle, string end, float t )
	{
		AnimationClip temp_1 = char_anim.GetClip(start);
		char_anim.CrossFade(start,0.2f);
		yield return new WaitForSeconds(temp_1.length);
		
		char_anim.CrossFade(middle,0.2f);
		
		yield return new WaitForSeconds(t);
		
		char_anim.CrossFade(end,0.2f);
		
		AnimationClip temp_3 = char_anim.GetClip(end);
		
		yield return new WaitForSeconds(temp_3.length);
		char_anim.CrossFade(lastPlayed,0.2f);	
	}
	
	/// <summary>
	/// Holds the end clip for t2 seconds instead of for its length.
	/// </summary>
	public IEnumerator playAnim(string start,string middle, string end, float t, float t2)
	{
		AnimationClip temp_1 = char_anim.GetClip(start);
		
		char_anim.CrossFade(start,0.2f);
		yield return new WaitForSeconds(temp_1.length);
		
		char_anim.CrossFade(middle,0.2f);
		
		yield return new WaitForSeconds(t);
		
		char_anim.CrossFade(end,0.2f);
		
		yield return new WaitForSeconds(t2);
		char_anim.CrossFade(lastPlayed,0.2f);	
	}

    public IEnumerator setTilt(float time)
	{
        canSetTilt = false;
        yield return new WaitForSeconds(time);
        canSetTilt = true;
	}
	
	/// <summary>
	/// Leaving an exit point sends OnDisposeable up the tile's parent chain; leaving a turn trigger
	/// closes the turn window.
	/// </summary>
	public void OnTriggerExit(Collider other)
	{
		
		if(other.CompareTag("exitpoint"))
		{
			other.transform.parent.SendMessageUpwards("OnDisposeable");
			g_temp = other.gameObject.transform.position;
		}
		
		if(other.CompareTag("turn"))
		{
			canTurn = false;
			hasTurned = false;
		}
	}

	IEnumerator doRaycast()
	{
		while (true)
		{
			if ( Physics.Raycast(transform.position, transform.TransformDirection(Vector3.forward), 0.5f)) 
			{
				started = false;
				speed = 0;
			}
			
			Debug.DrawRay (transform.position, transform.TransformDirection(Vector3.forward));
			
			yield return null;
		}
	}

	
	public void OnTriggerEnter(Collider other)
	{
		if(other.CompareTag("turn"))
		{
			canTurn = true;
			turnTrigger = other.gameObject;
			turnCenter = other.gameObject.GetComponent<TileBase>().center;
		}
	}
	
	//Generalized Obstacle Exec
	//Return false if the object cannot perform the action
	//Return true if the object can perform the action
	public bool execParam (GeneralObstacle.ObstacleParam param)
	{
		// Example: a jumping requirement met while sliding returns false before any animation or
		// sound.
		switch (param.conditional)
		{
		case GeneralObstacle.ConditionalRq.jumping:
			if (!isJumping)
				return (false);
			break;
		case GeneralObstacle.ConditionalRq.slideing:
			if (!isSlideing)
				return (false);
			break;
		case GeneralObstacle.ConditionalRq.jumpingOrSlideing:
			if (!isJumping && !isSlideing)
				return (false);
			break;
		default:
			break;
		}
		
		// Neither flag plays animName, sliding plays animName_Slideing, and jumping plays
		// animName_Jumping.
		if(!isSlideing & !isJumping)
		{
			char_anim.CrossFade(param.animName);
		}
		else if(!isJumping)
		{
			char_anim.CrossFade(param.animName_Slideing);
		}
		else
		{
			char_anim.CrossFade(param.animName_Jumping);
		}
		
		// -1 means no sound.
		if(param.soundIndex != -1)
		{
			if(param.refObj != null)
			{
				a_manager.play(param.soundIndex,
						new AudioParam(g_volume,false,false,param.refObj));
			}
			else
			{
				a_manager.play(param.soundIndex,
						new AudioParam(g_volume,false,false,transform.position));
			}
		}

		return (true);
	}
	
	/// <summary>
	/// Ignores execParam's result, so the chaser moves even when the condition fails.
	/// </summary>
	public void slowdown (GeneralObstacle.ObstacleParam param)
	{	
		execParam(param);
		chaserLogic.updateBy(param.slowdownVal);
	}
	
	public void die (GeneralObstacle.ObstacleParam param)
	{
        // Clearing started stops Update from moving and placing the character; the execParam
        // result is ignored.
        started = false;
		execParam(param);
		a_manager.play(98,new AudioParam(g_volume,false,false,this.gameObject));
	}
	
	public void hitBox()
	{
		// Lowers speed by obstacleSlowdown; nothing in this class raises it back.
		speed = speed - obstacleSlowdown;
		StartCoroutine (playAnim("smallStumble"));
	}
}
