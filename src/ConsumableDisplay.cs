/*
 * Drives the HUD button and counter for the Coins consumable. Start hooks the button's input and
 * subscribes ConsumableChanged to inventory changes. A press calls tapDelegate, and if it returns
 * true, a half-second cooldown shows the explosion sprite and blocks further taps. The button's
 * look is chosen from six states by the Coins count and whether the pointer is down. Regeneration
 * code outside this class sets the countdown text through UpdateSecondsTillNextBomb and can
 * animate it with FadeRegen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

//Displays consumables (And kicks off their use)

public class ConsumableDisplay : MonoBehaviour
{
	// ===============================================================================================================================
	// Constants
	// ===============================================================================================================================
	
	//States of this button
	public const int RegularUpState = 0;
	/// <summary>
	/// Each level has an up and a down state, and the down value is always the up value plus one.
	/// </summary>
	public const int RegularDownState = 1;
	public const int LowUpState = 2;
	public const int LowDownState = 3;
	public const int EmptyUpState = 4;
	public const int EmptyDownState = 5;
	
	/// <summary>
	/// Seconds during which Cooldown ignores new presses and shows the explosion sprite.
	/// </summary>
	public const float CooldownTime = 0.5f;
	/// <summary>
	/// The top of the low band: UpdateState shows a count of 1 to this value in the low state.
	/// </summary>
	public const int BombCountLow = 5;
	
	// ===============================================================================================================================
	// Static Properties
	// ===============================================================================================================================
	
	public static ConsumableDisplay instance;
	
	// ===============================================================================================================================
	// Public Properties
	// ===============================================================================================================================
		
	public UIStateToggleBtn bombButton;
	
	public SpriteText bombCountText;
	
	public SpriteSharesSheet explosionSprite;
	
	public ThrobbingIcon bombEarnedThrobber;
	
	public SpriteText bombRegenCountdownText;
	
	public SpriteSharesSheet bombRegenBG;
	public float bombRegenBGRegularHeight = 1.78f;
	private bool bombRegenVisible = false;
	
	public Color regularTextColor;
	public Color lowTextColor;
	public Color emptyTextColor;
	
	private bool isDown = false;
	private bool isOnCooldown = false;
	
	/// <summary>
	/// Invoked on every press outside the cooldown; its return value decides whether the cooldown
	/// starts.
	/// </summary>
	public ConsumableCounterTapDelegate tapDelegate;
	
	// ===============================================================================================================================
	// Private Properties
	// ===============================================================================================================================
	
	private float animationTime = 0.0f;
	
	// ===============================================================================================================================
	// Base Unity Methods
	// ===============================================================================================================================
	
	void Start()
	{
		// The button is optional; without it, no input arrives and the later state updates skip
		// it.
		if(this.bombButton)
		{
			this.bombButton.AddInputDelegate(this.BombButtonDelegate);
		}
		
		if(this.explosionSprite)
		{
			this.explosionSprite.renderer.enabled = false;
		}
		
		this.bombRegenVisible = false;
		
		// The immediate call shows the current count before any change fires. It updates only the
		// text, so the button state waits for the first input or award.
		InventoryManager.instance.AddConsumableChangeDelegate(ConsumableChanged);
		
		ConsumableChanged();
	}
	
	void OnEnable()
	{
		// The instance is cleared while disabled, so callers that test it, such as the recharge
		// countdown, skip the display then.
		instance = this;
	}
	void OnDisable()
	{
		instance = null;
	}
	
	// ===============================================================================================================================
	// Public Methods
	// ===============================================================================================================================
	
	/// <summary>
	/// Enables button if true, disables if false.
	/// </summary>
	public void EnableButton(bool enable){
		// Any exception raised while toggling the control is swallowed, so callers never see a
		// failure here.
		try{
		if (this.bombButton){
            this.bombButton.controlIsEnabled = enable;
		}
		}catch{}
	}
	
	// ===============================================================================================================================
	// Private Methods
	// ===============================================================================================================================
	
	void BombButtonDelegate(ref POINTER_INFO pointer)
	{
		// Tap handling runs before the state switch, so a single PRESS both fires the tap and
		// marks the button as down.
		if(!this.isOnCooldown && pointer.evt == POINTER_INFO.INPUT_EVENT.PRESS)
		{
			if(this.tapDelegate())
			{
				StartCoroutine(this.Cooldown());
			}
		}
		
		// PRESS and DRAG show the down art. Any release, move-off or tap returns to up, and other
		// events change nothing.
		switch(pointer.evt)
		{
			case POINTER_INFO.INPUT_EVENT.PRESS:
			case POINTER_INFO.INPUT_EVENT.DRAG:
				this.isDown = true;
				this.UpdateState();
				break;
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
			case POINTER_INFO.INPUT_EVENT.MOVE_OFF:
			case POINTER_INFO.INPUT_EVENT.TAP:
				this.isDown = false;
				this.UpdateState();
				break;
			default:
				break;
		}
	}
	
	private void UpdateState()
	{
		// Thresholds on the Coins count: 0 or less is empty, 1 to 5 is low and 6 or more is
		// regular. For example, a count of 3 with the pointer down gives LowDownState, 3.
		int state = 0;
		
		if(InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Coins) <= 0)
		{
			state = this.isDown ? ConsumableDisplay.EmptyDownState : ConsumableDisplay.EmptyUpState;
		}
		else if (InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Coins) <= BombCountLow)
		{
			state = this.isDown ? ConsumableDisplay.LowDownState : ConsumableDisplay.LowUpState;
		}
		else
		{
			state = this.isDown ? ConsumableDisplay.RegularDownState : ConsumableDisplay.RegularUpState;
		}
		
		if(this.bombButton)
		{
			this.bombButton.SetState(state);
		}
	}
	
	public void ConsumableChanged()
	{
		int bombCount = InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Coins);
		
		// Only the text is refreshed here; ConsumableAwarded also recomputes the button state.
		this.bombCountText.Text = bombCount.ToString();
	}
	
	public void ConsumableAwarded()
	{
		if(this.bombEarnedThrobber)
		{
			this.bombEarnedThrobber.Throb(0.2f, 5, 2);
		}
		
		int bombCount = InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Coins);
		
		this.bombCountText.Text = bombCount.ToString();
		this.UpdateState();
	}
	
	
	private string SecondsToString(float input)
	{
		// The cast drops fractions. For example, 125.9 gives 2 minutes and 5 seconds, shown as
		// "2:05" because D2 pads seconds to two digits.
		int intValue = (int)input;
		
		int minutes = intValue / 60;
		int seconds = intValue % 60;
		
		return minutes.ToString() + ":" + seconds.ToString("D2");
	}
	
	/// <summary>
	/// Only timeLeft is used; the value is formatted by SecondsToString.
	/// </summary>
	public void UpdateSecondsTillNextBomb(bool visible, float timeLeft)
	{
		this.bombRegenCountdownText.Text = SecondsToString(timeLeft);
	}
	
	public IEnumerator FadeRegen(bool fadeIn, float animationDuration)
	{
		// The timer is a field, so it is reset at each start; a fade started while another runs
		// shares it.
		this.animationTime = 0.0f;
		
		// Snapping to the start values first makes the animation begin from a known height and
		// alpha whatever state it was left in.
		if(fadeIn)
		{
			if(this.bombRegenBG)
			{
				this.bombRegenBG.SetSize(this.bombRegenBG.width, 0.0f);
			}

			Color oldFill = this.bombRegenCountdownText.color;
			this.bombRegenCountdownText.SetColor(new Color(oldFill.r, oldFill.g, oldFill.b, 0.0f));
		}
		else
		{
			if(this.bombRegenBG)
			{
				this.bombRegenBG.SetSize(this.bombRegenBG.width, this.bombRegenBGRegularHeight);	
			}

			Color oldFill = this.bombRegenCountdownText.color;
			this.bombRegenCountdownText.SetColor(new Color(oldFill.r, oldFill.g, oldFill.b, 1.0f));
		}
		
		while(this.animationTime < animationDuration)
		{
			this.animationTime += Time.deltaTime;
			
			// Clamp01 stops the last frame's overshoot from pushing past full height. If the
			// duration is zero or less, the loop is skipped and only the final snap runs.
			float progression = Mathf.Clamp01(this.animationTime / animationDuration);
			
			if(!fadeIn)
			{
				progression = 1.0f - progression;
			}
			
			if(this.bombRegenBG)
			{
				this.bombRegenBG.SetSize(this.bombRegenBG.width, this.bombRegenBGRegularHeight * progression);
			}
			
			Color oldFill = this.bombRegenCountdownText.color;
			// Text alpha changes only in the upper half of progression. At progression 0.75 the
			// alpha is 0.5 and the height is 0.75 × 1.78 = 1.335. When fading out, values below
			// 0.5 leave the last alpha until the final snap sets 0.
			if(progression > 0.5f)
				this.bombRegenCountdownText.SetColor(new Color(oldFill.r, oldFill.g, oldFill.b, ((progression - 0.5f) / 0.5f)));
			yield return null; //Return after this frame
		}
		
		// The final snap sets exact end values, since the last frame's progression may fall short
		// of them.
		if(fadeIn)
		{
			if(this.bombRegenBG)
			{
				this.bombRegenBG.SetSize(this.bombRegenBG.width, this.bombRegenBGRegularHeight);
			}
			
			Color oldFill = this.bombRegenCountdownText.color; 
			this.bombRegenCountdownText.SetColor(new Color(oldFill.r, oldFill.g, oldFill.b, 1.0f));
		}
		else
		{
			if(this.bombRegenBG)
			{
				this.bombRegenBG.SetSize(this.bombRegenBG.width, 0.0f);
			}
			
			Color oldFill = this.bombRegenCountdownText.color;
			this.bombRegenCountdownText.SetColor(new Color(oldFill.r, oldFill.g, oldFill.b, 0.0f));
		}
	}
	
	// ===============================================================================================================================
	// Coroutines
	// ===============================================================================================================================
	
	private IEnumerator Cooldown()
	{
		// The flag goes up immediately, so further presses during the wait skip tapDelegate but
		// still update the button state.
		if(this.explosionSprite)
		{
			this.explosionSprite.renderer.enabled = true;
		}
		
		this.isOnCooldown = true;
		
		yield return new WaitForSeconds(CooldownTime);
		
		this.isOnCooldown = false;
		
		if(this.explosionSprite)
		{
			this.explosionSprite.renderer.enabled = false;
		}
	}
}
