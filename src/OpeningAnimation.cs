/*
 * Runs the switch from the main menu into a run by playing the house intro. The player waits at
 * the menu, then PlayAnimationRoutine sets up the player, chaser, camera and house animation. It
 * starts side coroutines for sounds, subtitles, window smoke and a camera push. Then it runs a
 * fixed-step camera and time-scale sweep and hands control to normal play. The flags
 * playLongIntro, playZombieIntro, fatGuyActive and showSubtitles are set in that routine before
 * the coroutines that read them start. Start must run first to cache singletons and load the
 * girlfriend clips, and Restart re-initialises the scene before the next intro.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class OpeningAnimation : MonoBehaviour
{
    /// <summary>
    /// Cached from the PlayerController singleton in Start; PlayAnimationRoutine uses a local of
    /// the same name taken from the player object's component.
    /// </summary>
    private PlayerController playerScript;
    private TileGenerator tileGeneratorScript;

    public Chaser chaserScript;
    public GameHud gameHud;
    private RingCollect ringCollect;
    public Transform chaserMasterJoint;
    private PauseHandler pauseHandler;

    /// <summary>
    /// Transform of the PlayerController singleton, set in Start and moved directly during the
    /// intro sweep.
    /// </summary>
    private Transform player;
    public Transform chaser;
    public Animation houseAnimation;
    public Animation animationTrigger;
    public SpriteSharesSheet windowNotSmash;
    public SpriteSharesSheet windowSmash;

    /// <summary>
    /// Found with FindObjectOfType in Start and used for the window sprites' render camera and
    /// StopShaking, while the serialized cameraArm is used for positioning.
    /// </summary>
    private CameraArm camArm;

    public ParticleSystem fallSmoke;

    public Transform chaserShadow;
    public Transform mainCam;
    public Transform mainCamPos;
    public CameraArm cameraArm;

    private SoundManager soundManager;

    public AudioClip doorSlam;
	public AudioClip[] thudSounds;
    public AudioClip windowOpen;

    /// <summary>
    /// Filled by LoadSounds; the index PlayIntroVO picks into this list is also the girlfriend
    /// subtitle index.
    /// </summary>
    private List<AudioClip> girlSounds;

    public AudioClip gnomeGiggleSound;
	public AudioClip chaserGrowl;
	
	/// <summary>
	/// When true, the intro sweep yields on every fourth step instead of every second, so it needs
	/// half as many waits; it is cleared at the end of the sweep.
	/// </summary>
	private bool skip = false;
    /// <summary>
    /// True from the start of the house animation until the sweep ends; Update only places blob
    /// shadows while it is set.
    /// </summary>
    private bool playing = false;
	/// <summary>
	/// Passed back into GetRandomVO as the previous pick.
	/// </summary>
	private int lastChaserVO = 0;	//try not to repeat clips
	private int lastGirlfriendVO = 0;

    /// <summary>
    /// True for the whole of PlayAnimationRoutine, cleared after the run counters are reset.
    /// </summary>
    public bool inIntro = false;

    public bool showSubtitles = true;

    public FatGuyScript fatGuy;
    private bool fatGuyActive = false;

    public AudioClip stairsSound;
    public AudioClip stairsDownSound;
    public AudioClip yellSound;
    public AudioClip doorSound;
    public AudioClip longIntroChaserVO;
    public AudioClip longIntroGirlfriendVO;
    /// <summary>
    /// Recomputed at every intro; read by PlaySounds and PlayAnimationRoutine to stretch timings.
    /// </summary>
    private bool playLongIntro = false;

    private bool playZombieIntro;
    public Transform[] zombieWaypoints;
    public AudioClip zombieDoorCrashSound;
    public AudioClip[] zombieBrainsSounds;

    public Vector3 originalPosition = new Vector3(-6.740494f, 6.15772f, 3.342785f);
    private Quaternion originalRotation = Quaternion.Euler(new Vector3(20f, 150f, 0));
    private Vector3 streakerMenuPosition = new Vector3(0F, -1.5f, 1);
    /// <summary>
    /// The menu position at z 1 keeps the player in view, and StartGame moves him back to z -5,
    /// where he stays hidden until the intro shows him.
    /// </summary>
    private Vector3 streakerStartPosition = new Vector3(0F, -1.5f, -5);

    public bool atMenu = true; //start in the menu until a player touches the start game button

    private int longIntroChaserVOIndex = 7;
    private int longIntroGirlfriendVOIndex = 2;

    /// <summary>
    /// BackToMenu runs before the singletons are cached, which is why it reads
    /// PlayerController.GetInstance directly.
    /// </summary>
    public void Start()
    {
        BackToMenu();
        playerScript = PlayerController.GetInstance;
        tileGeneratorScript = TileGenerator.GetInstance;
        ringCollect = RingCollect.GetInstance;
        player = playerScript.gameObject.transform;
        soundManager = SoundManager.GetInstance;
        pauseHandler = PauseHandler.GetInstance;

        camArm = FindObjectOfType(typeof(CameraArm)) as CameraArm;

        // Inspector references are optional; empty ones are filled from the ObjectFinder mapping,
        // so these entries must exist when the fields are left blank.
        if (!houseAnimation)
        {
            houseAnimation = ObjectFinder.mapping[ObjectFinder.ObjectName.HouseAnimation].GetComponent<Animation>();
        }
        if (!windowSmash)
        {
            windowSmash = ObjectFinder.mapping[ObjectFinder.ObjectName.WindowSmash].GetComponent<SpriteSharesSheet>();
        }
        if (!windowNotSmash)
        {
            windowNotSmash = ObjectFinder.mapping[ObjectFinder.ObjectName.WindowNotSmash].GetComponent<SpriteSharesSheet>();
        }
        // Both window sprites render with the camera arm's camera, so the smashed and unsmashed
        // versions line up on screen.
        windowSmash.renderCamera = windowNotSmash.renderCamera = camArm.myCamera.camera;

        LoadSounds();
    }

    /// <summary>
    /// Detaches the camera and shows the player running at the menu spot. Any current mount is
    /// shown and placed 12 units ahead of the second tile, raised by 1 unless it is a Pogo, which
    /// gets an offset of 0.
    /// </summary>
    public void BackToMenu()
    {
        atMenu = true;
        Camera.main.transform.parent = null;
        PlayerController.GetInstance.PlayRunAnimation();
        PlayerController.GetInstance.playerRenderer.enabled = true;
        PlayerController.GetInstance.transform.position = streakerMenuPosition;

        PowerupControl currMount = PowerupManager.instance.GetCurrentMount();
        if (currMount != null)
        {
            currMount.Renderers(true);
            float offsetAmt = currMount.powerupType == PowerupManager.PowerupType.Pogo ? 0 : 1f;
            currMount.transform.position = TileGenerator.GetInstance.secondTileLocation.position + new Vector3(0, offsetAmt, 12);
        }
    }

    /// <summary>
    /// Hides the player behind the house at z -5; PlayAnimationRoutine calls this first and later
    /// turns the renderer back on when the house animation starts.
    /// </summary>
    public void StartGame()
    {
        atMenu = false;
        cameraArm.SetCameraPositionRotation();
        PlayerController.GetInstance.playerRenderer.enabled = false;
        PlayerController.GetInstance.transform.position = streakerStartPosition;
    }

    /// <summary>
    /// Rebuilds the list from every AudioClip under Sounds/VO/GirlfriendStart in the order
    /// Resources.LoadAll returns them; that order decides which subtitle each clip gets.
    /// </summary>
    public void LoadSounds()
    {
        girlSounds = new List<AudioClip>();
        Object[] girlRes = Resources.LoadAll("Sounds/VO/GirlfriendStart", typeof(AudioClip));
        for (int i = 0; i < girlRes.Length; i++)
        {
            girlSounds.Add(girlRes[i] as AudioClip);
        }
    }

    /// <summary>
    /// Called from Restart to re-fetch the main camera, level the camera arm and reset gem
    /// particles.
    /// </summary>
    public void Init()
    {
        mainCam = Camera.main.transform;
        cameraArm.transform.rotation = Quaternion.identity;

        GemParticleManager.instance.Reset();
    }

    /// <summary>
    /// Hides the pause button for the length of the intro.
    /// </summary>
    public void PlayAnimation()
    {
        StartCoroutine(PlayAnimationRoutine());
        gameHud.inGameHud.pauseButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Records the long intro as seen, so later runs only replay it in the tutorial. It chains the
    /// chaser line, stairs, door and girlfriend line, then the yell. Waits are multiplied by
    /// Time.timeScale because WaitForSeconds counts scaled time while clips play in real time: a 2
    /// s clip at timeScale 1.5 waits 3 scaled seconds, which is 2 real seconds. The door wait is
    /// cut by 0.2 s so the girlfriend line overlaps its tail.
    /// </summary>
    IEnumerator PlayLongIntro()
    {
        KeychainPrefs.SetInt("SeenLongMaleIntro", 1);
        soundManager.PlaySoundNoSource(longIntroChaserVO, soundManager.GetSoundVol(), SoundManager.SoundType.VO);
        // The extra 0.15 s keeps the subtitle up slightly past the clip.
        StartCoroutine(Subtitles(longIntroChaserVO.length + 0.15f, longIntroChaserVOIndex, true));

        yield return new WaitForSeconds((longIntroChaserVO.length + 0.15f ) * Time.timeScale);
        soundManager.PlaySoundNoSource(stairsSound, soundManager.GetSoundVol(), SoundManager.SoundType.VO);
        yield return new WaitForSeconds(stairsSound.length * Time.timeScale);
        soundManager.PlaySoundNoSource(doorSound, soundManager.GetSoundVol(), SoundManager.SoundType.VO);
        yield return new WaitForSeconds((doorSound.length - 0.2f) * Time.timeScale);
        soundManager.PlaySoundNoSource(longIntroGirlfriendVO, soundManager.GetSoundVol(), SoundManager.SoundType.VO);
        StartCoroutine(Subtitles(longIntroGirlfriendVO.length, longIntroGirlfriendVOIndex, false));
        yield return new WaitForSeconds(longIntroGirlfriendVO.length * Time.timeScale);
        soundManager.PlaySoundNoSource(yellSound, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds);
    }

    /// <summary>
    /// Records the zombie intro as seen, then walks the chaser along zombieWaypoints, which needs
    /// at least three entries. The chaser runs from point 0 to point 1 over 3 s and turns its yaw
    /// from 180 to 90 over 0.3 s. It then runs to point 2 over 2 s while the camera yaw eases from
    /// 160 to 145. After that it is hidden and parked behind the house for the regular intro. The
    /// caller waits for this whole routine before continuing.
    /// </summary>
    IEnumerator ZombieIntro()
    {
        KeychainPrefs.SetInt("SeenLongZombieIntro", 1);

        Quaternion tempRot = Quaternion.identity;
        tempRot.eulerAngles = new Vector3(25f, 160f, 0);
        mainCam.rotation = tempRot;

        chaser.position = zombieWaypoints[0].position;
        chaser.rotation = zombieWaypoints[0].rotation;
        chaserScript.myRenderer.enabled = true;
        chaserScript.animation.Play("chaserzombierun");

        float startTime = Time.time;
        while (Time.time - startTime < 3f)
        {
            chaser.position = Vector3.Lerp(zombieWaypoints[0].position, zombieWaypoints[1].position, (Time.time - startTime) / 3f);
            yield return new WaitForEndOfFrame();
        }

        // The last lerp step stops short of 1, so the position is snapped to the waypoint exactly.
        chaser.position = zombieWaypoints[1].position;
        startTime = Time.time;

        while (Time.time - startTime < 0.3f)
        {
            tempRot.eulerAngles = new Vector3(0, Mathf.Lerp(180f, 90f, (Time.time - startTime) / 0.3f), 0f);
            chaser.rotation = tempRot;
            yield return new WaitForEndOfFrame();
        }

        chaser.rotation = zombieWaypoints[1].rotation;
        startTime = Time.time;

        while (Time.time - startTime < 2f)
        {
            tempRot.eulerAngles = new Vector3(25f, Mathf.Lerp(160f, 145f, (Time.time - startTime) / 2f), 0f);
            mainCam.rotation = tempRot;

            chaser.position = Vector3.Lerp(zombieWaypoints[1].position, zombieWaypoints[2].position, (Time.time - startTime) / 2f);
            yield return new WaitForEndOfFrame();
        }

        chaserScript.myRenderer.enabled = false;
        chaser.position = new Vector3(0f, -1.5f, -7.667566f);
        chaser.rotation = Quaternion.identity;

        tempRot.eulerAngles = new Vector3(25f, 145f, 0);
        mainCam.rotation = tempRot;

        soundManager.PlaySoundNoSource(zombieDoorCrashSound, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds);

        // The random brains clip and its message start only after the crash sound has finished.
        yield return new WaitForSeconds(zombieDoorCrashSound.length);

        soundManager.PlaySoundNoSource(zombieBrainsSounds[Random.Range(0, zombieBrainsSounds.Length)], soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds);
        StartCoroutine(gameHud.ShowMessage("Braaaaaaains!", GameHud.ChaseFaceType.zombie, 2f));

        yield return new WaitForSeconds(1.5f);
    }

    /// <summary>
    /// Main intro sequence. It sets up state, optionally runs the zombie intro, starts the voice
    /// lines, pushes the camera forward, starts the house and character intro animations, then runs
    /// the 160-step sweep before handing off to normal play.
    /// </summary>
    public IEnumerator PlayAnimationRoutine()
    {
        inIntro = true;

        gameHud.inMainMenu = false;

        mainCam.parent = null;

        //this changes his material since it's not in intro until this point, so change it back sine this is the setup sequence
        if (UtilScript.isShittyDevice())
        {
            chaserScript.MakeShittyShader();
        }

        // Subtitles default to on when the option has never been saved.
        if (!KeychainPrefs.HasKey(OptionsPanelScript.SUBTITLE_KEY) || KeychainPrefs.GetInt(OptionsPanelScript.SUBTITLE_KEY) == 1)
        {
            showSubtitles = true;
        }
        else
        {
            showSubtitles = false;
        }

        StartGame();

        soundManager.StopMusic();

        PowerupManager.instance.InitMountAndPowerups(false);
        PlayerController playerScript = player.GetComponent<PlayerController>();
        playerScript.censorBar.DeactivateBox();

        playerScript.playingOpenAnim = true;
        playerScript.BeforeIntro();

        // The fat guy appears with a 10% chance, and only once StartupCount has reached 5; a
        // zombie chaser always rules him out.
        fatGuyActive = Random.value < 0.10f && KeychainPrefs.GetInt("StartupCount") >= 5;

        if (chaserScript.zombieChaser)
        {
            fatGuyActive = false;
        }

        fatGuy.Enable(!fatGuyActive);
        fatGuy.Renderers(fatGuyActive);

        if (mainCam == null)
        {
            mainCam = Camera.main.transform;
        }

        StartCoroutine(ResetHouse());

        // The two flags cannot both be true: the long intro needs a default, non-zombie chaser and
        // the zombie intro needs a zombie chaser. Each one plays in the tutorial or until its seen
        // key is set.
        playLongIntro = (tileGeneratorScript.tutorial || KeychainPrefs.GetInt("SeenLongMaleIntro", 0) == 0) && chaserScript.defaultChaser && !chaserScript.zombieChaser;
        playZombieIntro = chaserScript.zombieChaser && (tileGeneratorScript.tutorial || KeychainPrefs.GetInt("SeenLongZombieIntro", 0) == 0);

        if (playZombieIntro)
        {
            // The zombie intro is awaited in full, while the long intro is started without waiting
            // and runs alongside the camera push.
            yield return StartCoroutine(ZombieIntro());
        }

        if (playLongIntro)
        {
            StartCoroutine(PlayLongIntro());
        }
        else if (!chaserScript.zombieChaser) //no vo for zombies, just brains and death
        {
            int numClipsToPlay = 5;
            if (playerScript.currStreaker.Contains("HotBlonde"))
            {
                numClipsToPlay = 5;
            }
            // GetRandomVO returns a pick that avoids repeating the last one, and the taunt is
            // counted from the end of tauntSounds: with 12 taunts and a pick of 2, randomIndex is
            // 9. That same index selects the chaser subtitle.
            lastChaserVO = playerScript.GetRandomVO(numClipsToPlay, lastChaserVO);
            int randomIndex = chaserScript.tauntSounds.Count - lastChaserVO - 1;
            AudioClip startSound = chaserScript.tauntSounds[randomIndex];

            if (chaserScript.defaultChaser)
            {
                soundManager.PlaySoundNoSource(startSound, soundManager.GetSoundVol(), SoundManager.SoundType.VO);
                StartCoroutine(Subtitles(startSound.length, randomIndex, true));
                StartCoroutine(PlayIntroVO(startSound.length));
            }
        }

        // The long intro pushes the camera 150 × 1/60 = 2.5 units over about 11.25 s. Otherwise
        // the camera moves 50 steps (about 0.83 units) in about 1 s, and FinishCameraZoom adds
        // about 1.67 more units alongside the rest of the sequence.
        if (playLongIntro)
        {
            for (int i = 0; i < 150; ++i)
            {
                yield return new WaitForSeconds(0.075f);
                mainCam.Translate((1f / 60f) * Vector3.forward);
            }
        }
        else
        {
            for (int i = 0; i < 50; ++i)
            {
                yield return new WaitForSeconds(0.02f);
                mainCam.Translate((1f / 60f) * Vector3.forward);
            }
            StartCoroutine(FinishCameraZoom());
        }

        // From here Update keeps the blob shadows under the player and chaser.
        playing = true;

        chaserScript.IntroAnimation();
        chaserScript.dead = false;
        // The player's intro duration drives every later timing: PlaySounds and the gnome line
        // wait for fractions of it.
        float timeToWait = playerScript.IntroAnimation();
        StartCoroutine(WaitForSmoke());
        // PlaySounds may drop this speed to 0.35 for part of the long intro and then restore it to
        // 0.7.
        houseAnimation["intro"].speed = 0.7f;
        houseAnimation.Play();

        playerScript.playerRenderer.enabled = true;
        chaserScript.ActivateRenderers(true);

        playerScript.censorBar.ActivateBox();
        
        StartCoroutine(PlaySounds(timeToWait));

        if (!chaserScript.defaultChaser)
        {
            StartCoroutine(PlayIntroGnomeVO(timeToWait));
        }

        yield return new WaitForSeconds(timeToWait);

        // In the long intro, PlaySounds runs the animations at half speed for 0.2 × timeToWait, so
        // they fall 0.1 × timeToWait behind; this extra wait makes up that lag.
        if (playLongIntro)
        {
            yield return new WaitForSeconds(0.1f * timeToWait);
        }

        playerScript.RunAfterIntro();
        chaserScript.RunAfterIntro();

        // x sets the pitch direction: at -1, subtracting x * 0.8 raises the pitch each step, and
        // from step 120 it lowers it.
        float x = -1f;
        float originalTime = Time.timeScale;
        // Fixed 160-step sweep. Steps 0–60 ramp timeScale from half the original value to the
        // original value; with original 1 it goes from 0.5 to 1.0. Steps 0–79 move the camera and
        // chaser forward 0.08 per step. Steps 80–159 turn the camera, with yaw steps rising to
        // about 4.7 and then tapering. Steps 120–159 move the camera toward mainCamPos,
        // accelerating and then easing out. The player advances 0.09 on every step.
        for (int i = 0; i < 160; i++)
        {
            if (i < 61)
            {
                Time.timeScale = ((originalTime / 2f)) + (((float)i) / 120f) * (originalTime);
            }
            if (i > 119)
            {
                x = 1f;
                if (i < 149)
                {
                    mainCam.position = Vector3.MoveTowards(mainCam.position, mainCamPos.position, 0.47f * (((float)(i - 119)) / 40f));
                }
                else
                {
                    mainCam.position = Vector3.MoveTowards(mainCam.position, mainCamPos.position, 0.47f * (((float)(160 - i)) / 14f));
                }
            }
            if (i > 79)
            {
                Quaternion temp = mainCam.rotation;
                if (i < 139)
                {
                    temp.eulerAngles -= new Vector3(x * 0.8f, 4.7f * (((float)(i - 79)) / 80f), 0f);
                }
                else
                {
                    temp.eulerAngles -= new Vector3(x * 0.8f, 4.7f * (((float)(160 - i)) / 24f), 0f);
                }
                mainCam.rotation = temp;
                chaser.Translate(0f, 0f, 0.1f);
            }
            else
            {
                mainCam.Translate(0f, 0f, 0.08f, Space.World);
                chaser.Translate(0f, 0f, 0.08f);
            }
            player.Translate(0f, 0f, 0.09f);
            // Yielding only on every second (or, when skipping, every fourth) step makes the sweep
            // take about 80 short waits instead of 160.
            if (!skip)
            {
                if (i % 2 == 0)
                {
                    yield return new WaitForSeconds(.01f);
                }
            }
            else
            {
                if (i % 4 == 0)
                {
                    yield return new WaitForSeconds(.01f);
                }
            }
        }
        // Snaps the camera exactly onto mainCamPos, because the stepwise moves and turns are not
        // guaranteed to land there. The camera is then re-parented to the arm, and the arm is
        // centred on the player's x and z at its current height.
        mainCam.position = mainCamPos.position;
        mainCam.rotation = mainCamPos.rotation;
        mainCam.parent = cameraArm.transform;
        cameraArm.transform.position = new Vector3(player.position.x, cameraArm.transform.position.y, player.position.z);
        playerScript.SetStartVars();
        // Set to 1.5 regardless of the time scale the sweep started from.
        Time.timeScale = 1.5f;
        skip = false;
        playerScript.dead = false;
        StartCoroutine(gameHud.FinishStarting());
        playing = false;
        playerScript.playingOpenAnim = false;
        // Resets the tutorial checkpoint to the run start so a tutorial failure returns there.
        playerScript.lastTutorialPosition = new Vector3(0F, -1.5f, 20);
        playerScript.lastTutorialState = 1;
        player.GetComponent<InputHandler>().CancelInputFromIntro();
        gameHud.runStartTime = Time.realtimeSinceStartup;
        if (TruckAdControl.instance != null)
        {
            TruckAdControl.instance.trucksActuallySeen = 0;
        }

        // Clears ring and gem counters that the intro movement may have touched before the run
        // officially starts.
        ringCollect.currRings = 0;
        gameHud.inGameHud.gemText.Text = "0";
        inIntro = false;
		
		cameraArm.SetInitialCameraPos();
		
		// The fat guy is disabled and hidden after every intro, whether or not he appeared.
		fatGuy.Enable(false);
        fatGuy.Renderers(false);
    }

    /// <summary>
    /// While the intro plays, both blob shadows follow their master joints in x and z. The shadows
    /// sit at y -1.0 when the joint is behind z -6.4 and at -1.45 otherwise, and the chaser shadow
    /// is visible only while the chaser joint's renderer is.
    /// </summary>
    void Update()
    {
        if (playing == true)
        {
            float playerYPos = (playerScript.playerMasterJoint.position.z < -6.4f) ? -1.0f : -1.45f;
            playerScript.blobShadowProjector.position = new Vector3(playerScript.playerMasterJoint.position.x, playerYPos, playerScript.playerMasterJoint.position.z);
            playerScript.blobShadowProjector.renderer.enabled = true;
            
            playerYPos = (chaserMasterJoint.position.z < -6.4f) ? -1.0f : -1.45f;
            chaserShadow.renderer.enabled = chaserMasterJoint.renderer.enabled;
            chaserShadow.position = new Vector3(chaserMasterJoint.position.x, playerYPos, chaserMasterJoint.position.z);
        }
    }

    /// <summary>
    /// Waits the chaser line's length plus 0.5 s, converted to scaled time. It then plays a
    /// girlfriend clip that does not repeat the last one, shows a subtitle using the same index,
    /// starts the music 0.2 s after the clip ends, and a second later sets lookBackTimer to -1000.
    /// </summary>
    IEnumerator PlayIntroVO(float timeToWait)
    {
        yield return new WaitForSeconds((timeToWait + 0.5f) * Time.timeScale);
        lastGirlfriendVO = playerScript.GetRandomVO(girlSounds.Count, lastGirlfriendVO);

        AudioClip girlSound = girlSounds[lastGirlfriendVO];
        SoundManager.GetInstance.PlaySoundNoSource(girlSound, soundManager.GetSoundVol(), SoundManager.SoundType.VO);
        StartCoroutine(Subtitles(girlSound.length, lastGirlfriendVO, false));

        yield return new WaitForSeconds((girlSound.length + 0.2f) * Time.timeScale);
        soundManager.PlayMusic(gameHud.musicIntro, gameHud.musicLoop);
        yield return new WaitForSeconds(1);
        playerScript.lookBackTimer = -1000;
    }

    /// <summary>
    /// Picks subtitle text from the speaker and the index. Girlfriend lines are shared by all
    /// streakers; chaser lines depend on whether currStreaker contains "HotBlonde". An index with
    /// no entry leaves the text empty, and the message is still shown for waitTime.
    /// </summary>
    IEnumerator Subtitles(float waitTime, int index, bool chaser)
    {
        if (!showSubtitles)
        {
            yield break;
        }

        string subText = string.Empty;
        bool female = playerScript.currStreaker.Contains("HotBlonde");
        if (!chaser)
        {
            if (index == 0)
            {
                subText = "Call me!";
            }
            if (index == 1)
            {
                subText = "You forgot your pants... again!";
            }
            if (index == 2)
            {
                subText = "Oh my... you're home early!";
            }

            if (index == 3)
            {
                subText = "Honey, it's not what it looks like!";
            }

            if (index == 4)
            {
                subText = "There goes another window!";
            }
            if (index == 5)
            {
                subText = "Oh don't hurt my sweetums!";
            }

            if (index == 6)
            {
                subText = "I have no idea who that is!";
            }
            if (index == 7)
            {
                subText = "We were just doing aerobics!";
            }
            if (index == 8)
            {
                subText = "Run Shmoopie, run!";
            }
            if (index == 9)
            {
                subText = "We were just playing dress-up!";
            }
            if (index == 10)
            {
                subText = "Darling, we were just testing the mattress!";
            }

            if (index == 11)
            {
                subText = "Oh no!";
            }

            if (index == 12)
            {
                subText = "Why does this always happen to me?";
            }
        }

        if (chaser && playerScript.currStreaker.Contains("HotBlonde")) 
        { 
            if (index == 0)
            {
                subText = "Come back here, sweet buns!";
            }
            if (index == 1)
            {
                subText = "I'm gonna squish you like a bug!";
            }
            if (index == 4)
            {
                subText = "I'll teach you to mess with my snookums!";
            }
            if (index == 5)
            {
                subText = "These boots are made for stompin'!";
            }

            if (index == 8)
            {
                subText = "Hey! Those aren't your panties!";
            }
            if (index == 9)
            {
                subText = "You said you were clam diggin'!";
            }
            if (index == 10)
            {
                subText = "Where is that home wrecker?";
            }

            if (index == 11)
            {
                subText = "I'm home!";
            }

            if (index == 12)
            {
                subText = "Hey! Why do I hear the bed squeakin'?";
            }
        }

        if (chaser && !playerScript.currStreaker.Contains("HotBlonde"))
        {
            if (index == 0)
            {
                subText = "I will destroy you!";
            }

            if (index == 4)
            {
                subText = "You mess with the bull, you get the horns!";
            }
            if (index == 5)
            {
                subText = "I'll show you the meaning of pain...";
            }

            if (index == 7)
            {
                subText = "Honey! I'm home!";
            }
            if (index == 8)
            {
                subText = "Whose shoes are those?";
            }
            if (index == 9)
            {
                subText = "So, whose car is that in the driveway?";
            }
            if (index == 10)
            {
                subText = "Ok... where is he?";
            }

            if (index == 11)
            {
                subText = "Hey! Why are there clothes on the stairs?";
            }
        }

        // Chaser lines always use the male face and girlfriend lines the female face.
        if (chaser)
        {
            StartCoroutine(gameHud.ShowMessage(subText, GameHud.ChaseFaceType.male, waitTime));
        }
        else
        {
            StartCoroutine(gameHud.ShowMessage(subText, GameHud.ChaseFaceType.female, waitTime));
        }
    }

    /// <summary>
    /// Continues the short camera push with 100 steps of 1/60 unit (about 1.67 units) every 0.02 s.
    /// </summary>
    IEnumerator FinishCameraZoom()
    {
        for (int i = 0; i < 100; ++i)
        {
            mainCam.Translate((1f / 60f) * Vector3.forward);
            yield return new WaitForSeconds(0.02f);
        }
    }

    /// <summary>
    /// Waits out each trigger clip stretched as if played at 0.75 speed (a 1.5 s clip waits 2 s).
    /// The waits follow one another: the window swaps to smashed, landing smoke emits 10 particles,
    /// then the run smoke plays.
    /// </summary>
    IEnumerator WaitForSmoke()
    {
        yield return new WaitForSeconds(animationTrigger["windowSmash"].length / 0.75f);
        windowNotSmash.renderer.enabled = false;
        windowSmash.renderer.enabled = true;
        yield return new WaitForSeconds(animationTrigger["landingPoof"].length / 0.75f);
        fallSmoke.Emit(10);
        yield return new WaitForSeconds(animationTrigger["runningPoof"].length / 0.75f);
        StartCoroutine(playerScript.PlayParticleAndDie(playerScript.runSmoke, 10));
    }

    /// <summary>
    /// Times the intro sounds as fractions of the intro duration T. With T = 5 in the short intro:
    /// window at 0.5 s, thud at 1.5 s, door slam at 2.0 s, growl at 4.0 s. In the long intro the
    /// thud moves to 0.4 T while the animations run at half speed. A zombie chaser also yells at
    /// the start and gets a random taunt plus music at the end.
    /// </summary>
    IEnumerator PlaySounds(float animationTime)
    {
        if (playZombieIntro)
        {
            soundManager.PlaySoundNoSource(playerScript.yellSound, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds);
        }

        yield return new WaitForSeconds(.1f * animationTime);
        SoundManager.GetInstance.PlaySoundNoSource(windowOpen, SoundManager.GetInstance.GetSoundVol(), SoundManager.SoundType.GameSounds);
        
        if (fatGuyActive)
        {
            fatGuy.animation.Play("startled");
        }
        yield return new WaitForSeconds(.1f * animationTime);

        if (playLongIntro)
        {
            soundManager.PlaySoundNoSource(stairsDownSound, soundManager.GetSoundVol() * 1.5f, SoundManager.SoundType.GameSounds);
            houseAnimation["intro"].speed = 0.35f;
            playerScript.modelOffset.animation["intro"].speed = 0.35f;
            chaserScript.animation["intro"].speed = 0.35f;
            yield return new WaitForSeconds(.2f * animationTime);
            houseAnimation["intro"].speed = 0.7f;
            playerScript.modelOffset.animation["intro"].speed = 0.7f;
            chaserScript.animation["intro"].speed = 0.7f;
        }
        else
        {
            yield return new WaitForSeconds(.1f * animationTime);
        }

        SoundManager.GetInstance.PlaySoundNoSource(thudSounds[Random.Range(0, thudSounds.Length)], soundManager.GetSoundVol() * 0.8f, SoundManager.SoundType.GameSounds);
        yield return new WaitForSeconds(.1f * animationTime);
        
        if (playLongIntro)
        {
            // The long intro starts music here because PlayIntroVO is not started on that path.
            soundManager.PlayMusic(gameHud.musicIntro, gameHud.musicLoop);
        }
        
        SoundManager.GetInstance.PlaySoundNoSource(doorSlam, soundManager.GetSoundVol() * 0.5f, SoundManager.SoundType.GameSounds);
        yield return new WaitForSeconds(.4f * animationTime);

        if (chaserScript.zombieChaser)
        {
            soundManager.PlaySoundNoSource(chaserScript.tauntSounds[Random.Range(0, chaserScript.tauntSounds.Count)], soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds);
            yield return new WaitForSeconds(0.1f);
            soundManager.PlayMusic(gameHud.musicIntro, gameHud.musicLoop);
        }
        else if (chaserScript.defaultChaser) //gnomes and zombies don't make these sounds
        {
            SoundManager.GetInstance.PlaySoundNoSource(chaserGrowl, soundManager.GetSoundVol() * 0.5f, SoundManager.SoundType.GameSounds, 0.9f);
        }
    }

    /// <summary>
    /// At 0.6 of the intro duration, plays the giggle with a fourth argument of 1 for a gnome herd
    /// and 0.3 otherwise. It shows the matching subtitle and starts the music once the giggle ends.
    /// </summary>
    IEnumerator PlayIntroGnomeVO(float animationTime)
    {
        yield return new WaitForSeconds(.6f * animationTime);
        SoundManager.GetInstance.PlaySoundNoSource(gnomeGiggleSound, soundManager.GetSoundVol(), SoundManager.SoundType.VO, chaserScript.gnomeHerd? 1 : 0.3f);

        if (showSubtitles)
        {
            StartCoroutine(gameHud.ShowMessage(chaserScript.gnomeHerd ? "He he he he he..." : "Haw haw hawwww...", GameHud.ChaseFaceType.gnome, gnomeGiggleSound.length * Time.timeScale));
        }

        yield return new WaitForSeconds(gnomeGiggleSound.length * Time.timeScale);
        soundManager.PlayMusic(gameHud.musicIntro, gameHud.musicLoop);
    }

    /// <summary>
    /// Plays the house animation for a single frame and stops it, so the house is posed from the
    /// start of its clip before the intro plays.
    /// </summary>
    IEnumerator ResetHouse()
    {
        houseAnimation.Play();
        yield return new WaitForEndOfFrame();
        houseAnimation.Stop();
    }

    /// <summary>
    /// Re-initialises every subsystem before another intro, with Init here re-fetching the camera.
    /// It optionally clears all sound sources, restores the unsmashed window, and hides both
    /// shadows, the chaser and the censor bar until PlayAnimationRoutine shows them again.
    /// </summary>
    public void Restart(bool cleanSounds = true, bool resetCam = true)
    {
        camArm.StopShaking();
        tileGeneratorScript.Init();
        playerScript.Init();
        chaserScript.Init();
        gameHud.Init();
        playerScript.GetComponent<RingCollect>().Init();
        Init();
        pauseHandler.Init();
        if(cleanSounds)
        {
            soundManager.CleanAllSources();
        }
        StartCoroutine(ResetHouse());
        windowNotSmash.renderer.enabled = true;
        windowSmash.renderer.enabled = false;
        playerScript.blobShadowProjector.renderer.enabled = false;
        chaserShadow.renderer.enabled = false;
        chaserScript.ActivateRenderers(false);

        playerScript.censorBar.renderer.enabled = false;
    }
}
