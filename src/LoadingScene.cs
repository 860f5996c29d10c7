/*
 * Asks BatchAssetUnloader to release unused assets on wake, then swaps the loading panel for the
 * menu panel. When timeScale is above 1.5, the menu is shown after a zero-second wait, one frame
 * later, instead of immediately.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LoadingScene : MonoBehaviour
{
    public Transform loadingText;
    public GameHud gameHud;

    void Awake ()
    {
        BatchAssetUnloader.Instance.UnloadUnusedAssets (1f);
	}
	
    void Start ()
    {
        if(Time.timeScale > 1.5f)
        {
            StartCoroutine(RetryLoad());
        }
        else
        {
            StartCoroutine(Load());
        }
	}

    IEnumerator Load()
    {
        gameHud.HidePanel(GameHud.Panels.LoadingPanel);
        gameHud.ShowPanel(GameHud.Panels.MenuPanel, null, true);
        yield break;
    }

    IEnumerator RetryLoad()
    {
        gameHud.HidePanel(GameHud.Panels.LoadingPanel);
        yield return new WaitForSeconds(0);
        gameHud.ShowPanel(GameHud.Panels.MenuPanel, null, true);
    }
}
