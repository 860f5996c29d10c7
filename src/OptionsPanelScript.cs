/*
 * Keeps the options panel's sound, music, subtitle, tutorial and notification controls in step
 * with values stored in KeychainPrefs and with SoundManager. Awake seeds missing tutorial and
 * subtitle keys and applies the tutorial choice to TileGenerator. Start wires the input delegates,
 * then deactivates the panel one frame later. OnEnable refreshes every control from stored values
 * each time the panel opens, and OnDisable saves them. Toggle buttons use state 0 for on and 1 for
 * off. Slider values are stored as they are but multiplied by volumeScalingFactor before reaching
 * SoundManager. The Facebook button appears only while connected and logs out when pressed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class OptionsPanelScript : MonoBehaviour
{
	public GameObject panelContents;
	public GameObject restoreButton;
	
	/// <summary>
	/// Chooses where closing leads: the main menu when true, the pause panel otherwise.
	/// </summary>
	public bool backToMain = true;
	/// <summary>
	/// Stored value 1 means shown and 0 hidden; Awake writes 1 for a missing key.
	/// </summary>
	public static string TUTORIAL_KEY = "ShowTutorial";
    public static string SUBTITLE_KEY = "ShowSubtitles";

    public UISlider musicSlider;
    public UISlider soundSlider;
    public UIStateToggleBtn musicToggleButton;
    public UIStateToggleBtn soundToggleButton;
    public UIStateToggleBtn captionToggleButton;
    public UIStateToggleBtn tutorialToggleButton;
    public UIStateToggleBtn tutorialOnButton;
    public UIStateToggleBtn tutorialOffButton;
    public UIStateToggleBtn subtitleOnButton;
    public UIStateToggleBtn subtitleOffButton;
    public UIButton pickImageButton;
    public UIButton defaultImageButton;
    public UIButton closeButton;
    public UIButton fbButton;
    public SpriteText fbText;
    public UIStateToggleBtn notificationsButton;

    /// <summary>
    /// Filled in Start, so the button and slider delegates depend on Start having run first.
    /// </summary>
    private SoundManager soundManager;
    public OpeningAnimation openingAnimation;
    public Texture blackBoxTexture;
    public SpriteText gemsCountText;

    public GenericDialog dialog;
	
	/// <summary>
	/// Runs before Start and before any OnEnable refresh, so the key defaults exist before
	/// SetTutorialFlags and OnEnable read them.
	/// </summary>
	void Awake ()
	{
		panelContents.SetActive(true);

		restoreButton.SetActive(false);
        
		if (!KeychainPrefs.HasKey(TUTORIAL_KEY))
        {
			KeychainPrefs.SetInt(TUTORIAL_KEY, 1);
        }

        if (!KeychainPrefs.HasKey(SUBTITLE_KEY))
        {
            KeychainPrefs.SetInt(SUBTITLE_KEY, 1);
        }

		SetTutorialFlags();

        // A slider takes the stored volume as both its value and default only when one was saved;
        // otherwise it keeps its inspector value.
        if (soundSlider && KeychainPrefs.HasKey(SoundManager.SOUND_PARAM))
        {
            soundSlider.Value = KeychainPrefs.GetFloat(SoundManager.SOUND_PARAM);
            soundSlider.defaultValue = KeychainPrefs.GetFloat(SoundManager.SOUND_PARAM);
        }

        if (musicSlider && KeychainPrefs.HasKey(SoundManager.MUSIC_PARAM))
        {
            musicSlider.Value = KeychainPrefs.GetFloat(SoundManager.MUSIC_PARAM);
            musicSlider.defaultValue = KeychainPrefs.GetFloat(SoundManager.MUSIC_PARAM);
        }
	}

	private void RestoreClicked()
	{
		GameHud.GetInstance.PlayButtonSound();
		Debug.Log("Restore Clicked");
		InAppPurchaseManager.instance.RestorePurchase();
		
	}
	
    /// <summary>
    /// Optional controls are wired only when assigned; fbButton and fbText are used without a
    /// check, so they must be set.
    /// </summary>
    IEnumerator Start()
    {
        soundManager = SoundManager.GetInstance;

        if (musicToggleButton)
        {
            musicToggleButton.AddInputDelegate(MusicButtonDelegate);
        }

        if (soundToggleButton)
        {
            soundToggleButton.AddInputDelegate(SoundButtonDelegate);
        }

        if (captionToggleButton)
        {
            captionToggleButton.AddInputDelegate(SubtitleToggleDelegate);
        }

        if (tutorialToggleButton)
        {
            tutorialToggleButton.AddInputDelegate(TutorialToggleDelegate);
        }

        if (tutorialOnButton)
        {
            tutorialOnButton.AddInputDelegate(TutorialToggleDelegate);
        }

        if (tutorialOffButton)
        {
            tutorialOffButton.AddInputDelegate(TutorialToggleDelegate);
        }

        if (subtitleOnButton)
        {
            subtitleOnButton.AddInputDelegate(SubtitleToggleDelegate);
        }

        if (subtitleOffButton)
        {
            subtitleOffButton.AddInputDelegate(SubtitleToggleDelegate);
        }
        

        if (notificationsButton)
        {
            notificationsButton.AddInputDelegate(NotificationToggleDelegate);

            // Enabled notifications show state 0 and disabled ones state 1, matching the other
            // toggles.
            var isEnabled = LocalNotificationsManager.Instance.IsLocalNotificationsEnabled();
            notificationsButton.SetState(isEnabled ? 0 : 1);
        }

		fbButton.AddInputDelegate(FbButtonDelegate);
		InitFbButtons();

        if (musicSlider)
        {
            musicSlider.AddValueChangedDelegate( SaveMusicDelegate );
        }

        if (soundSlider)
        {
            soundSlider.AddValueChangedDelegate( SaveSoundDelegate );
        }

        if (closeButton)
        {
            closeButton.AddInputDelegate( CloseDelegate );
        }

        if (gemsCountText)
        {
            InventoryManager.instance.RegisterConsumableText (InventoryManager.ComsumableType.Coins, gemsCountText);
        }
        // The panel stays active for one frame after wiring and then hides itself; later
        // activations run OnEnable to refresh the controls.
        yield return null;
        gameObject.SetActive( false );
    }

    /// <summary>
    /// When stored sound is non-zero, only the sound toggle is updated and its slider keeps its
    /// current value. Music instead copies the stored value into its slider.
    /// </summary>
    void OnEnable()
    {
		InitFbButtons();

        float soundVal = KeychainPrefs.GetFloat(SoundManager.SOUND_PARAM);

        if (soundVal == 0)
        {
            if (soundToggleButton)
            {
                soundToggleButton.SetState(1);
            }

            if (soundSlider)
            {
                soundSlider.Value = 0;
            }
        }
        else
        {
            if (soundToggleButton)
            {
                soundToggleButton.SetState(0);
            }
        }

        float musicVal = KeychainPrefs.GetFloat(SoundManager.MUSIC_PARAM);

        if (musicVal == 0)
        {
            if (musicToggleButton)
            {
                musicToggleButton.SetState(1);
            }

            if (musicSlider)
            {
                musicSlider.Value = 0;
            }
        }
        else
        {
            if (musicToggleButton)
            {
                musicToggleButton.SetState(0);
            }

            if (musicSlider)
            {
                musicSlider.Value = musicVal;
            }
        }

        if (captionToggleButton)
        {
            // Subtitles count as on unless the key exists and holds 0, so a missing key shows
            // state 0.
            if (KeychainPrefs.HasKey(SUBTITLE_KEY) && KeychainPrefs.GetInt(SUBTITLE_KEY) == 0)
            {
                captionToggleButton.SetState(1);
            }
            else
            {
                captionToggleButton.SetState(0);
            }
        }

        if (tutorialToggleButton)
        {
            if (KeychainPrefs.HasKey(TUTORIAL_KEY) && KeychainPrefs.GetInt(TUTORIAL_KEY) == 0)
            {
                tutorialToggleButton.SetState(1);
            }
            else
            {
                tutorialToggleButton.SetState(0);
            }
        }

    }

    /// <summary>
    /// Writes out every pref changed while the panel was open.
    /// </summary>
    private void OnDisable()
    {
        KeychainPrefs.Save();
    }

    /// <summary>
    /// State 1 after toggling means muted. With a slider present, the stored value is left to the
    /// slider; without one it is written here directly.
    /// </summary>
    void SoundButtonDelegate( ref POINTER_INFO ptr )
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
        {
            int state = soundToggleButton.ToggleState();

            if (state == 1)
            {
                soundManager.SetSoundVol(0f);

                if (soundSlider)
                {
                    soundSlider.Value = 0;
                }
                else
                {
                    KeychainPrefs.SetFloat(SoundManager.SOUND_PARAM, 0);
                }
            }
            else
            {
                // Unmuting restores full scaled volume. With volumeScalingFactor 0.8, sound goes
                // to 0.8 and the slider to 1.
                soundManager.SetSoundVol(soundManager.volumeScalingFactor);

                if (soundSlider)
                {
                    soundSlider.Value = 1;
                }
                else
                {
                    KeychainPrefs.SetFloat(SoundManager.SOUND_PARAM, 1);
                }
            }
            
			GameHud.GetInstance.PlayButtonSound();
        }
    }

    void MusicButtonDelegate( ref POINTER_INFO ptr )
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
        {
            int state = musicToggleButton.ToggleState();

            if (state == 1)
            {
                soundManager.SetMusicVol(0f);

                if (musicSlider)
                {
                    musicSlider.Value = 0;
                }
                else
                {
                    KeychainPrefs.SetFloat(SoundManager.MUSIC_PARAM, 0);
                }
            }
            else
            {
                soundManager.SetMusicVol(SoundManager.GetInstance.volumeScalingFactor);

                if (musicSlider)
                {
                    musicSlider.Value = 1;
                }
                else
                {
                    KeychainPrefs.SetFloat(SoundManager.MUSIC_PARAM, 1);
                }
            }

			GameHud.GetInstance.PlayButtonSound();
        }
    }

    /// <summary>
    /// Hides this panel first, then opens either the main menu or the pause panel according to
    /// backToMain.
    /// </summary>
    void CloseDelegate(ref POINTER_INFO ptr )
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
        {
            GameHud.GetInstance.HidePanel(GameHud.Panels.OptionsPanel);
			if(backToMain)
			{
				GameHud.GetInstance.GoToMainMenu(false);
			}
			else
			{
				GameHud.GetInstance.ShowPanel(GameHud.Panels.PausePanel, null, true);
			}
        }
    }

    /// <summary>
    /// Shared by the combined toggle and the separate on and off buttons, so each press flips the
    /// stored tutorial choice once.
    /// </summary>
    void TutorialToggleDelegate( ref POINTER_INFO ptr )
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
        {
            TriggerTutorialButton();
			GameHud.GetInstance.PlayButtonSound();
        }
    }

    void SubtitleToggleDelegate(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
        {
            SubtitleButton();
            GameHud.GetInstance.PlayButtonSound();
        }
    }

    void NotificationToggleDelegate(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
        {
            GameHud.GetInstance.PlayButtonSound();
            // The toggle returns the new enabled state, which drives both the button state and
            // which dialog text is shown.
            var isEnabled = LocalNotificationsManager.Instance.ToggleLocalNotificationsEnabled();
            notificationsButton.SetState(isEnabled ? 0 : 1);
			if(isEnabled)
				dialog.ShowOk("Notifications", "You will now be notified when you receive [#EA6D10]FREE[#FFFFFF] goodies from us. \nLike [#FAF200]spins[#FFFFFF], [#31A8FF]gems[#FFFFFF], or [#AAFF55]BUCKS[#FFFFFF]!", "Ok", null);
			else
				dialog.ShowOk("Notifications", "You will no longer be notified when you receive [#EA6D10]FREE[#FFFFFF] goodies from us. \nLike [#FAF200]spins[#FFFFFF], [#31A8FF]gems[#FFFFFF], or [#AAFF55]BUCKS[#FFFFFF]!", "Ok", null);
        }
    }

    /// <summary>
    /// Example: slider 0.5 with volumeScalingFactor 0.8 sets music volume 0.4 and stores 0.5. The
    /// toggle shows off only when the slider is exactly 0.
    /// </summary>
    public void SaveMusicDelegate( IUIObject obj )
    {
        soundManager.SetMusicVol(musicSlider.Value * soundManager.volumeScalingFactor);
        KeychainPrefs.SetFloat(SoundManager.MUSIC_PARAM, musicSlider.Value);

        if (musicToggleButton)
        {
            if (musicSlider.Value == 0)
            {
                musicToggleButton.SetState(1);
            }
            else
            {
                musicToggleButton.SetState(0);
            }
        }
    }

    public void SaveSoundDelegate( IUIObject obj )
    {
        soundManager.SetSoundVol(soundSlider.Value * soundManager.volumeScalingFactor);
        KeychainPrefs.SetFloat(SoundManager.SOUND_PARAM, soundSlider.Value);

        if (soundToggleButton)
        {
            if (soundSlider.Value == 0)
            {
                soundToggleButton.SetState(1);
            }
            else
            {
                soundToggleButton.SetState(0);
            }
        }
    }

	/// <summary>
	/// Set by TriggerTutorialButton and read by SetTutorialFlags, where true stops a first launch
	/// from forcing the tutorial.
	/// </summary>
	private bool playerDisabledTutorial = false;
	/// <summary>
	/// The tutorial runs when the stored key is 1 or the startup count is 0. Example: key 0, no
	/// StartupCount, player not opted out gives count 0, so tutorial mode is on. The combined
	/// toggle is flipped only when its StateName differs from the wanted one. TileGenerator is
	/// switched between tutorial and generated tiles, and the return value reports tutorial mode.
	/// </summary>
	public bool SetTutorialFlags()
	{
		int startupCount;
		
		if(KeychainPrefs.HasKey("StartupCount"))
		{
			startupCount = KeychainPrefs.GetInt("StartupCount", 0);
		}
		else
		{
			startupCount = 0;
		}
		
		//if player has chosen to turn the tutorial off
		if(playerDisabledTutorial)
			startupCount = -1;
		
		if(KeychainPrefs.GetInt(TUTORIAL_KEY) == 1 || startupCount == 0)
		{
			if(tutorialToggleButton && tutorialToggleButton.StateName != "On")
				tutorialToggleButton.ToggleState();
			
			TileGenerator.GetInstance.tileGeneratorOn = false;
			TileGenerator.GetInstance.tutorial = true;
			
			return true;
		}
		else
		{
			if(tutorialToggleButton && tutorialToggleButton.StateName != "Off")
				tutorialToggleButton.ToggleState();
			
			TileGenerator.GetInstance.tileGeneratorOn = true;
			TileGenerator.GetInstance.tutorial = false;
			
			return false;
		}
	}

	/// <summary>
	/// Flips both separate buttons together and inverts the stored key. A missing key or 1 becomes
	/// 0 with the player marked as opted out; 0 becomes 1. tutorialToggleButton must be assigned,
	/// and TileGenerator is not updated here.
	/// </summary>
	public void TriggerTutorialButton()
	{
		if (tutorialOffButton)
		{
			tutorialOffButton.ToggleState();
		}

		if (tutorialOnButton)
		{
			tutorialOnButton.ToggleState();
		}
		
		if (KeychainPrefs.HasKey(TUTORIAL_KEY) && KeychainPrefs.GetInt(TUTORIAL_KEY) == 0)
		{
			playerDisabledTutorial = false;
			KeychainPrefs.SetInt(TUTORIAL_KEY, 1);
			tutorialToggleButton.SetState(0);
		}
		else
		{
			playerDisabledTutorial = true;
			KeychainPrefs.SetInt(TUTORIAL_KEY, 0);
			tutorialToggleButton.SetState(1);
			
		}
	}

    /// <summary>
    /// Same pattern for subtitles: a missing key counts as on, so the first press stores 0 and
    /// shows the caption toggle as off.
    /// </summary>
    public void SubtitleButton()
    {
        if (subtitleOffButton)
        {
            subtitleOffButton.ToggleState();
        }

        if (subtitleOnButton)
        {
            subtitleOnButton.ToggleState();
        }

        if (KeychainPrefs.HasKey(SUBTITLE_KEY) && KeychainPrefs.GetInt(SUBTITLE_KEY) == 0)
        {
            KeychainPrefs.SetInt(SUBTITLE_KEY, 1);
            captionToggleButton.SetState(0);
        }
        else
        {
            KeychainPrefs.SetInt(SUBTITLE_KEY, 0);
            captionToggleButton.SetState(1);
        }
    }
	
	/// <summary>
	/// Logs out only when connected. The button is refreshed at once and again in CompleteFbLogout
	/// when SocialManager reports the logout done.
	/// </summary>
	void FbButtonDelegate(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
		{
            if (SocialManager.instance.IsConnectedToFB())
            {
                SocialManager.instance.DoFacebookLogout( CompleteFbLogout );
            }

            InitFbButtons();
		}
	}
	
	/// <summary>
	/// Button and label are shown only when SocialManager exists and is connected. The label uses
	/// the "options_fblogout" translation, falling back to "Logout".
	/// </summary>
	void InitFbButtons()
	{
        if (SocialManager.instance != null &&
            SocialManager.instance.IsConnectedToFB())
        {
			fbButton.gameObject.SetActiveRecursively(true);
			fbText.gameObject.SetActiveRecursively(true);

			var logout = "";

            if (Localization.Translator.Instance.TryGetString("options_fblogout", out logout))
            {
				fbText.Text = logout;
            } else {
				fbText.Text = "Logout";
            }
		} else {
			fbButton.gameObject.SetActiveRecursively(false);
			fbText.gameObject.SetActiveRecursively(false);
		}
		

	}

    public void CompleteFbLogout()
    {
        InitFbButtons();
    }
}
