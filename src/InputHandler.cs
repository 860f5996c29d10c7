using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Turns the runner's touches and keys into swipe events. Events wait in order until
/// GetInputEvent reads them, one per read; an event left unread too long is dropped.
/// </summary>
public class InputHandler : MonoBehaviour
{
	public enum InputEvent { None, SwipeLeft, SwipeRight, SwipeUp, SwipeDown }

	public static InputHandler instance;

	/// <summary>
	/// A touch that travels this share of the screen width counts as a swipe.
	/// </summary>
	public float swipeScreenFraction = 0.08f;
	/// <summary>
	/// Real seconds an unread event is kept.
	/// </summary>
	public float maxEventAge = 0.5f;

	private struct QueuedEvent
	{
		public InputEvent inputEvent;
		public float time;
	}

	private Queue<QueuedEvent> events = new Queue<QueuedEvent>();
	private bool tracking;
	private bool swipeSent;
	private int trackedFinger;
	private Vector2 touchStart;

	void Awake()
	{
		instance = this;
	}

	void Update()
	{
		ReadTouches();
		ReadKeys();
	}

	void ReadTouches()
	{
		foreach (Touch touch in Input.touches)
		{
			if (touch.phase == TouchPhase.Began)
			{
				tracking = true;
				swipeSent = false;
				trackedFinger = touch.fingerId;
				touchStart = touch.position;
				continue;
			}
			if (!tracking || touch.fingerId != trackedFinger)
			{
				continue;
			}

			Vector2 travel = touch.position - touchStart;
			// A swipe fires as soon as the finger has travelled far enough, so the runner reacts
			// before the finger is lifted; the rest of that touch is ignored.
			if (!swipeSent && travel.magnitude >= SwipeDistance())
			{
				swipeSent = true;
				Add(SwipeFor(travel));
			}

			if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
			{
				tracking = false;
			}
		}
	}

	void ReadKeys()
	{
		if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.A))
		{
			Add(InputEvent.SwipeLeft);
		}
		if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.D))
		{
			Add(InputEvent.SwipeRight);
		}
		if (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.W))
		{
			Add(InputEvent.SwipeUp);
		}
		if (Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.S))
		{
			Add(InputEvent.SwipeDown);
		}
	}

	float SwipeDistance()
	{
		return Screen.width * swipeScreenFraction;
	}

	/// <summary>
	/// The larger axis of travel decides; screen y grows upwards.
	/// </summary>
	static InputEvent SwipeFor(Vector2 travel)
	{
		if (Mathf.Abs(travel.x) > Mathf.Abs(travel.y))
		{
			return travel.x < 0 ? InputEvent.SwipeLeft : InputEvent.SwipeRight;
		}
		return travel.y < 0 ? InputEvent.SwipeDown : InputEvent.SwipeUp;
	}

	void Add(InputEvent inputEvent)
	{
		QueuedEvent queued;
		queued.inputEvent = inputEvent;
		queued.time = Time.realtimeSinceStartup;
		events.Enqueue(queued);
	}

	/// <summary>
	/// Returns the oldest unread event and consumes it, or None.
	/// </summary>
	public InputEvent GetInputEvent()
	{
		while (events.Count > 0)
		{
			QueuedEvent queued = events.Dequeue();
			if (Time.realtimeSinceStartup - queued.time <= maxEventAge)
			{
				return queued.inputEvent;
			}
		}
		return InputEvent.None;
	}

	/// <summary>
	/// Drops everything swiped during the intro, including a touch still in progress.
	/// </summary>
	public void CancelInputFromIntro()
	{
		events.Clear();
		tracking = false;
		swipeSent = false;
	}
}
