/*
 * Owns pausing and resuming. Pause swaps the GUI panel for the pause panel and zeroes
 * Time.timeScale; StartTime runs a 3-2-1 countdown in real time and then ramps the time scale back
 * up. One instance survives scene loads, caches the player, tile generator and HUD singletons, and
 * pauses on app suspend unless a menu, intro, load screen or death is in progress. DoCountdown
 * shows the same digit materials over a given duration.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PauseHandler : MonoBehaviour {
	private static PauseHandler myInstance;
	private bool isPaused;
	float baseTimeScale;

	GameHud gameHud;
    TileGenerator tileGenerator;
    PlayerController player;
    public OpeningAnimation openingAnimation;

    public delegate void PauseDelegate(bool isPaused);
    public static event PauseDelegate onPaused;
	
	public static PauseHandler GetInstance {
		get { return myInstance; }
	}
	
	public bool IsPaused {
		get { return isPaused; }
	}
	
	void Awake () {
		// Not read: StopTime keeps the scale to resume to in timeScaleBeforePause.
		baseTimeScale = 1.5f;
		myInstance = this;
		DontDestroyOnLoad(gameObject);
	}

    void Start() {
		Init();
	}

	
	/// <summary>
	/// StopTime calls this again when player is still null, so the singletons are fetched late.
	/// </summary>
	public void Init() {
		isPaused = false;
		player = PlayerController.GetInstance;
		tileGenerator = TileGenerator.GetInstance;
		gameHud = GameHud.GetInstance;
	}
	
	
	public void Pause() {
        gameHud.HidePanel(GameHud.Panels.GUIPanel);
        gameHud.ShowPanel(GameHud.Panels.PausePanel);
        StopTime(false);
        player.PauseLoopingSounds();

        //skip to music section after loading screen
        SoundManager.GetInstance.SkipToMusicLoop();
		// UnPause leaves this set; the countdown routine clears it once the digits finish.
		isPaused = true;
	}

    public void UnPause() {
        gameHud.HidePanel(GameHud.Panels.PausePanel);
        StartTime();
    }

    public Renderer countdownText;
    public Material countdownMaterial1;
    public Material countdownMaterial2;
    public Material countdownMaterial3;
    public AudioClip countdownSound;
    /// <summary>
    /// Digits are timed on realtimeSinceStartup because timeScale is 0 here, and a scaled
    /// WaitForSeconds would not advance.
    /// </summary>
    IEnumerator UnPauseRoutine()
	{
	    countdownText.enabled = true;
	    countdownText.material = countdownMaterial3;
        SoundManager.GetInstance.PlaySoundNoSource(countdownSound, SoundManager.GetInstance.GetSoundVol(), SoundManager.SoundType.GUISounds, 1, 0);
        yield return new WaitForEndOfFrame();
	    // i runs 3, 2, 1, 0; the sound for 3 is played before the loop.
	    for (int i = 3; i >= 0; i--)
        {
            if(i != 3)
            {
                SoundManager.GetInstance.PlaySoundNoSource(countdownSound, SoundManager.GetInstance.GetSoundVol(), SoundManager.SoundType.GUISounds, 1, 0);
            } 

	        if (i == 3)
            {
                countdownText.material = countdownMaterial3;
            }
            else if (i == 2)
            {
                countdownText.material = countdownMaterial2;
            }
            else if (i == 1)
            {
                countdownText.material = countdownMaterial1;
            }
            else 
	        {
	            // At i == 0 the text is hidden and the loop still waits 0.75 s, so the countdown
	            // lasts about 3 s.
	            countdownText.enabled = false;
	        }
	        yield return new WaitForEndOfFrame();
	        // Each digit shows for 0.75 s of real time, waited frame by frame (a loop that never yields
	        // would never see the clock move on).
	        float countdownEndTime = Time.realtimeSinceStartup + 0.75f;
	        while ( Time.realtimeSinceStartup < countdownEndTime )
            {
	            yield return null;
	        }
        }
        // The pause button comes back right away when a run has started; after the ramp it is
        // shown again unless the player is dead or dying.
        gameHud.inGameHud.pauseButton.gameObject.SetActive(false);
        player.ResumeLoopingSounds();
        countdownText.enabled = false;
        if(tileGenerator.startGame)
        {
            gameHud.inGameHud.pauseButton.gameObject.SetActive(true);
            gameHud.ShowPanel(GameHud.Panels.GUIPanel);
        }
	    // Cleared before the ramp, so IsPaused reads false while time is still speeding up.
	    isPaused = false;
		for(int x = 1; x <=10; x++){
			// With a saved scale of 1.5 the steps are 0.15, 0.3 and so on up to 1.5; each scaled
			// wait of 0.1 × scale lasts about 0.1 s of real time, about 1 s in total.
			Time.timeScale = timeScaleBeforePause*x/10;
            yield return new WaitForSeconds(0.1f*Time.timeScale);
		}
		Time.timeScale = timeScaleBeforePause;
        if (!player.isPlayingDeath && !player.dead)
        {
            gameHud.inGameHud.pauseButton.gameObject.SetActive(true);
        }
	}
	
	
	void OnApplicationPause(bool pause) {
        // Without the TutorialTriggers mapping, the LoadGame scene is loaded on both suspend and
        // resume.
        if (!ObjectFinder.mapping.ContainsKey(ObjectFinder.ObjectName.TutorialTriggers))
        {
            Application.LoadLevel("LoadGame");
        }
	    
		if (pause) {
            if (player)
            {
                if (player.isPlayingDeath || player.dead)
                {
                    return;
                }
            }
			// Pause runs only while time is moving and no load screen, menu, intro or overlay
			// panel is up; looping sounds pause either way.
			if (Time.timeScale != 0 && gameHud != null && openingAnimation != null 
				
				&& !gameHud.loadScreenIsUp
               
				&& !gameHud.resurrectPanel.IsShowing && !gameHud.inMainMenu 
				&& !openingAnimation.inIntro && !gameHud.gameOverPanel.IsShowing
				&& !gameHud.fbLeaderboardPanel.isShowing && !gameHud.optionsPanel.IsShowing
                && !gameHud.statsPanel.IsShowing
				) {
				Pause ();	
			}

            if (player)
            {
			    player.PauseLoopingSounds();

			}
		}
	}
	
	
	float timeScaleBeforePause;
	/// <summary>
	/// Scales above 1.5 are kept and anything else becomes 1.5: a scale of 1 resumes at 1.5, and a
	/// scale of 2 resumes at 2.
	/// </summary>
	public void StopTime(bool keepGui = false){
		timeScaleBeforePause = 1.5f;
		if(Time.timeScale > 1.5f){
			timeScaleBeforePause = Time.timeScale;
		}
		Time.timeScale = 0;
        
        if (player == null)
        {
            Init();
        }
	
        
        
        if(tileGenerator.startGame == false){
            gameHud.inGameHud.pauseButton.gameObject.SetActive(false);
        }
	}
	
	
	public void StartTime(){
		 GetInstance.StartCoroutine(UnPauseRoutine());
	}


    public UIButton retryButton;
    public SpriteText retryText;
    public UIButton mainMenuButton;
    private Vector3 mainMenuButtonOriginalPosition = new Vector3(0.0f, -0.8194122f, -0.1107092f);
    /// <summary>
    /// Three equal scaled-time waits, one per digit: a time of 3 shows 3, 2 and 1 for one second
    /// each, then hides the text.
    /// </summary>
    public void DoCountdown(float time)
    {
        countdownTime = time;
        // Started by name so that ResetCountdownText can stop it with the same string.
        StartCoroutine("DoCountdownRoutine");        
    }
    private float countdownTime;
    private IEnumerator DoCountdownRoutine()
    {
        countdownText.material = countdownMaterial3;
        countdownText.enabled = true;
        yield return new WaitForSeconds(countdownTime / 3);
        countdownText.enabled = true;
        countdownText.material = countdownMaterial2;
        yield return new WaitForSeconds(countdownTime / 3);
        countdownText.enabled = true;
        countdownText.material = countdownMaterial1;
        yield return new WaitForSeconds(countdownTime / 3);
        countdownText.enabled = false;
        countdownText.material = countdownMaterial3;
    }

    public void ResetCountdownText()
    {
        StopCoroutine("DoCountdownRoutine");
        countdownText.enabled = false;
        countdownText.material = countdownMaterial3;
    }
}
