/*
 * Runs the collectables gallery. Collectable assets are loaded from Resources on Awake, and
 * unlocks are kept in KeychainPrefs under keys built from each item's streaker and death type.
 * Opening slides the panel in and loads the list once the slide ends; the list then sets
 * enableScrollButtons, and until then back and arrow input is ignored. Closing slides the panel
 * out and turns it off when that animation ends, while FixedUpdate shows or hides the arrows from
 * the scroll position each physics step.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CollectionManager : MonoBehaviour
{
	[HideInInspector]
	public List<Collectable> allCollectables = new List<Collectable>();
	public CollectionItemList scrollListObject = null;
	
	public UIButton backButton = null;
	
	public UIButton leftButton = null;
	public UIButton rightButton = null;
	
	/// <summary>
	/// Cleared on each open or close and set again by CollectionItemList once its entries are
	/// loaded.
	/// </summary>
	public bool enableScrollButtons = false;
	
	public delegate void OnBackClicked();
	public OnBackClicked backClickDelegate;
	
	public GameObject panelParent = null;
	
	public GenericDialog dialog = null;
	
	public SpriteText gemsCountText = null;
	
	private GameHud gameHud;
	public GameObject clippingCamera;

	public static CollectionManager instance;
	public static CollectionManager GetInstance {
		get { return instance; }
	}
	
	/// <summary>
	/// Set when opening begins and cleared only after the closing animation completes.
	/// </summary>
	public static bool collectionIsActive = false;
	
	void Awake()
	{
		if (instance != null)
		{
			Destroy(gameObject);
			return;
		}
		
		instance = this;
		
		// Start turns the panel off again one frame later, after the button delegates have
		// registered.
		panelParent.SetActive(true); //We have to explicitly turn on our children for the NGUI button delegates to be registered
		clippingCamera.SetActive(false);
		
		if (backButton)
		{
			backButton.AddInputDelegate(BackButtonDelegate);
		}
		
		if (leftButton)
		{
			leftButton.AddInputDelegate(LeftButtonDelegate);
		}
		
		if (rightButton)
		{
			rightButton.AddInputDelegate(RightButtonDelegate);
		}
		
		LoadCollectables();
	}
	
	//I Use this for initialization
	IEnumerator Start() 
	{
		gameHud = GameHud.GetInstance;
		
		if (gemsCountText)
		{
			InventoryManager.instance.RegisterConsumableText(InventoryManager.ComsumableType.Coins, gemsCountText);	
		}
		
		yield return null;
		
		panelParent.SetActive(false);
	}
	
	private void LoadCollectables()
	{
		UnityEngine.Object[] loaded = Resources.LoadAll("CollectionItems", typeof(Collectable));
		
		allCollectables.Clear();
		
		foreach (UnityEngine.Object o in loaded)
		{
			Collectable col = ((Collectable)o);
			
			// Missing streakers are logged but the item is still added, so it can only match
			// through FindCollectable's streaker test.
			if (string.IsNullOrEmpty(col.validStreaker))
			{
				UtilScript.LogError("Collectable is missing a valid streaker: "+col.name);
			}
			
			allCollectables.Add(col);
		}
	}
	
	/// <summary>
	/// Returns the first match in load order; an item whose streaker is "Any" matches every
	/// streaker with the same death type.
	/// </summary>
	public Collectable FindCollectable(string streaker, GameOverScript.DeathType deathType)
	{
		foreach (Collectable col in allCollectables)
		{
			if (col.validStreaker == streaker || col.validStreaker == "Any")
			{
				if (deathType == col.myDeathType)
				{
					return col;
				}
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Uses keychain prefs to check to see if we have collected the item for the specified type.
	/// </summary>
	public bool IsCollectionUnlocked(Collectable collectable)
	{		
		// The key joins streaker and death type, so two collectables sharing both share one unlock
		// flag.
		string keyname = "col_"+collectable.validStreaker+"_"+collectable.myDeathType+"_unlocked";
		
		if (KeychainPrefs.HasKey(keyname))
		{
			int val = KeychainPrefs.GetInt(keyname);
			
			if (val > 0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		else
		{
			return false;
		}
	}
	
	/// <summary>
	/// Marks this item and returns true only if every loaded collectable is now unlocked, such as
	/// when this was the last one missing.
	/// </summary>
	public bool MarkCollectionCompleted(Collectable collectable)
	{
		string keyname = "col_"+collectable.validStreaker+"_"+collectable.myDeathType+"_unlocked";
		KeychainPrefs.SetInt(keyname, 1);
		
		foreach (Collectable col in allCollectables)
		{
			if (IsCollectionUnlocked(col) == false)
			{
				return false;
			}
		}
		
		return true;
	}
	
	public void SetCollectionActive(bool active)
	{
		UtilScript.Log("DISABLESCROLL BUTTONS");
		
		// Locks input at the start of both opening and closing.
		enableScrollButtons= false;
		
		EZAnimation.EASING_TYPE easing = EZAnimation.EASING_TYPE.Linear;
		EZAnimation.Interpolator interp = EZAnimation.GetInterpolator(easing);
		
		if(active)
		{
			panelParent.SetActive(true);
			clippingCamera.SetActive(true);
			// Turned off when the gallery last closed.
			rightButton.enabled = true;
			
			AndroidBackButtonSupport.BackButtonPressed = BackButtonClicked;

			collectionIsActive = true;
			
			// The list is loaded only after this slide ends, through FinishedAnimatingToActive.
			AnimatePosition.Do(base.gameObject, EZAnimation.ANIM_MODE.To, new Vector3(0.0f, 0.0f, -5.5f), interp, .25f, 0.0f, null, FinishedAnimatingToActive);

		}
		else
		{
			GameHud.GetInstance.BringMainMenuBackIn();
			scrollListObject.UnloadListItems();
			
			// Slides off to the left; the panel and camera are turned off when the slide ends.
			AnimatePosition.Do(base.gameObject, EZAnimation.ANIM_MODE.To, new Vector3(-1.5f, 0.0f, -5.5f), interp, .25f, 0.0f, null, FinishedAnimatingToInactive);

		}
		// The left arrow starts hidden either way; FixedUpdate shows it once the list scrolls past
		// the start.
		leftButton.gameObject.SetActive(false);
	}
	
	private void FinishedAnimatingToActive(EZAnimation a)
	{
		scrollListObject.LoadListItems();
		
	}
	
	private void FinishedAnimatingToInactive(EZAnimation a)
	{
		panelParent.SetActive(false);
		clippingCamera.SetActive(false);
		
		collectionIsActive = false;
	}

	
	private void BackButtonDelegate(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.PRESS && enableScrollButtons)
		{
			BackButtonClicked();
		}
	}
	
	private void BackButtonClicked()
	{
		// The back key, like the back button, waits until the list has loaded.
		if (!enableScrollButtons)
		{
			return;
		}
		UtilScript.Log("Back clicked!");
		
		// Disabled while closing; opening turns it back on.
		rightButton.enabled = false;
		
		SetCollectionActive(false);

		// The main menu comes back through SetCollectionActive, and this then closes the store
		// without its own transition.
		GameHud.GetInstance.CloseStore( false);
	}
	
	private void LeftButtonDelegate(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.PRESS && enableScrollButtons)
		{
			// The enableScrollButtons check keeps arrows from acting on a list still being built.
			scrollListObject.ScrollLeft();
			
			gameHud.PlayButtonSound();
		}
	}
	
	private void RightButtonDelegate(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.PRESS && enableScrollButtons)
		{
			scrollListObject.ScrollRight();
			
			gameHud.PlayButtonSound();
		}
	}
	
	/// <summary>
	/// At the start the left arrow is hidden and the right one shown, and at the end the right arrow
	/// is hidden. Anywhere in between, both are shown.
	/// </summary>
	private void FixedUpdate()
	{
		// Runs each physics step, so arrows follow the scroll position even while it is animating.
		if (scrollListObject.list.ScrollPosition <= 0.0f)
		{
			leftButton.gameObject.SetActive(false);
			rightButton.gameObject.SetActive(true);
		}
		else if (scrollListObject.list.ScrollPosition >= 1.0f)
		{
			rightButton.gameObject.SetActive(false);
		}
		else
		{
			// Only calls SetActive when the state differs, so it does not reactivate objects on
			// every step.
			if (leftButton.gameObject.active == false)
			{
				leftButton.gameObject.SetActive(true);
				
			}
			
			if (rightButton.gameObject.active == false)
			{
				rightButton.gameObject.SetActive(true);
			}
		}
	}
	
}
