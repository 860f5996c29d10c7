/*
 * Shows a loading screen with a cycling "Loading." label while the "Game" scene loads additively
 * on top of it, then hides itself after a short real-time delay. Visibility is the OR of two
 * flags: one held during that load, and one set by Show and Hide on the static instance.
 * UpdateVisibility acts on that result. When visible, it loads the background texture from
 * Resources; otherwise it swaps in a 1x1 placeholder and unloads unused assets. It then activates
 * or deactivates the GameObject. Awake also starts platform social authentication, whose result is
 * only logged.
 */
using System.Collections;
using UnityEngine;

public class InitialLoadScene : MonoBehaviour
{
    public SpriteText loadingText;
    public Renderer loadImageRenderer;

    /// <summary>
    /// Set in Awake, so the last instance to wake is the one other code reaches through instance.
    /// </summary>
    private static InitialLoadScene s_Instance = null;
    public static InitialLoadScene instance
    {
        get {
            return s_Instance;
        }
    }

    private Texture2D bgTexture;
    private Texture2D dummyTex;

    private static readonly string[] TextStates = new string[] { "Loading.", "Loading..", "Loading..." };
    private const float TextUpdateInterval = 0.2f;

    private int textState = 0;
    private float lastTextUpdate = 0;

    /// <summary>
    /// showingInternally covers the additive load in Load; showingExternally follows Show and Hide.
    /// </summary>
    private bool showingInternally = false;
    private bool showingExternally = false;
    private bool killingApp = false;

    void Awake()
    {
        s_Instance = this;
        Social.localUser.Authenticate( ProcessAuthentication );
    }

    /// <summary>
    /// Shows a notice, moves the label so it fits, waits four seconds and quits the application.
    /// </summary>
    IEnumerator KillApp()
    {
        loadingText.Text = "Killing to purge old version";
        loadingText.transform.localPosition = new Vector3(-2, -5, 8.86f);
        
        yield return new WaitForSeconds(4);

        Application.Quit();
    }

    void LoadBG()
    {
        if(!dummyTex)
        {
            dummyTex = new Texture2D(1, 1);
        }
        bgTexture = (Texture2D)Resources.Load("Textures/Loading1", typeof(Texture2D));
        loadImageRenderer.material.mainTexture = bgTexture;
    }
    /// <summary>
    /// The placeholder replaces the texture on the material first, so the material no longer
    /// references the loaded texture when unused assets are released.
    /// </summary>
    void UnloadBG()
    {
        loadImageRenderer.material.mainTexture = dummyTex;
        bgTexture = null;
        Resources.UnloadUnusedAssets();
    }

    void ProcessAuthentication (bool success) 
    {
        if (success) {
            UtilScript.Log ("Social authentication succeeded in load scene....");
        } else {
            UtilScript.Log ("Social authentication FAILED in load scene....");
        }
    }

    void Start ()
    {
        // Kept across scene loads so the same loading screen can be shown again later through
        // Show.
        DontDestroyOnLoad(gameObject);

        Debug.Log("InitialLoad.Start - trigger load routine ");

        StartCoroutine(Load());
    }

    IEnumerator Load()
    {
        if(killingApp)
        {
            yield break;
        }

        gameObject.tag = "Untagged";
        gameObject.name = "LoadingScreenCamera";

        showingInternally = true;
        Debug.Log("InitialLoad.Load - load main scene ");
        //asynch load the main game on top of us
        AsyncOperation load = Application.LoadLevelAdditiveAsync("Game");
        yield return load;

        showingInternally = false;

        // On first launch (StartupCount 0) the screen hides after 0.02 s of real time; otherwise
        // it stays up for 1.4 s. Real time is used so a changed timeScale does not stretch the
        // wait.
        if (KeychainPrefs.GetInt("StartupCount", 0) == 0)
        {
            Debug.Log("InitialLoad.Load - update visibility after 0.02 ");
            //pause
            float start = Time.realtimeSinceStartup;
            while (Time.realtimeSinceStartup < start + 0.02f)
            {
                yield return null;
            }
            
            UpdateVisibility();
        }
        else
        {
            Debug.Log("InitialLoad.Load - update visibility after 1.4 ");
            float start = Time.realtimeSinceStartup;
            while (Time.realtimeSinceStartup < start + 1.4f)
            {
                yield return null;
            }
            
            
            UpdateVisibility();
        }
    }

    void UpdateVisibility ()
    {
        bool active = showingExternally || showingInternally;
        
        Debug.Log("InitialLoad.UpdateVisibility, active == " + active);

        if(active)
        {
            LoadBG();
        }
        else
        {
            UnloadBG();
        }

        // While inactive, Update does not run and the label stops cycling until Show reactivates
        // the object.
        gameObject.SetActive(active);
    }

    public void Show()
    {
        Debug.Log("InitialLoad.Show");
        showingExternally = true;
        UpdateVisibility();
    }
    public void Hide()
    {
        Debug.Log("InitialLoad.Hide");
        showingExternally = false;
        UpdateVisibility();
    }
    
    void Update ()
    {
        //if we're killing the app, don't do anything
        if(killingApp)
        {
            return;
        }

        // Example: with textState 2 and more than 0.2 s since lastTextUpdate, textState wraps to 0
        // and the label reads "Loading.".
        if (Mathf.Abs(Time.realtimeSinceStartup - lastTextUpdate) > TextUpdateInterval)
        {
            textState++;
            if (textState >= TextStates.Length)
            {
                textState = 0;
            }
            
            loadingText.Text = TextStates[textState];
            lastTextUpdate = Time.realtimeSinceStartup;
        }
    }
    
}
