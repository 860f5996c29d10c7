/*
 * Opens or closes the stats panel when the attached button is tapped, playing a sound first. The
 * stats type refreshes the panel's numbers before bringing it in.
 */
using UnityEngine;

public class StatsButtons : MonoBehaviour 
{
	public enum ButtonType
	{
		stats,
		close
    }

    private UIButton menuButton;

	public UIBistateInteractivePanel statsPanel;

    public AudioClip buttonSound;
	private SoundManager soundManager;

    public ButtonType buttonType = ButtonType.stats;

	// Use this for initialization
	void Start () 
    {
        menuButton = GetComponent<UIButton>();
		
		menuButton.AddInputDelegate(MenuButtonDelegate);
		
		soundManager = SoundManager.GetInstance;
    }

    // Update is called once per frame
    void Update()
    {
    }
	
	void MenuButtonDelegate(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			SoundManager.GetInstance.PlaySoundNoSource(buttonSound, soundManager.GetSoundVol(), SoundManager.SoundType.GUISounds, 1, 0);
			
			// Refreshing before BringIn keeps the panel from showing stale values.
			switch(buttonType)
			{
				case ButtonType.stats:
					statsPanel.GetComponent<StatsScript>().UpdateStats();
					statsPanel.BringIn();
				break;
				case ButtonType.close:
					statsPanel.Dismiss();
				break;
			}
		}
	}
}
