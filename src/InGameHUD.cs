/*
 * Runs the in-game HUD. Awake binds the screen anchors to the shared GUI camera and hides the
 * distance panel. MeterFill lights one of four multiplier renderers, and level 4 adds a shine
 * sweep over the gem renderers. ResetGemWidgets cancels that sweep and turns off every renderer it
 * touches.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class InGameHUD : MonoBehaviour
{
    public EZScreenPlacement leftAnchor;
    public EZScreenPlacement rightAnchor;
    public EZScreenPlacement upperCenterAnchor;
    public EZScreenPlacement bottomRightAnchor;

    public SpriteText bonusText;
    public UIProgressBar scoreProgBar;
    public UIButton pauseButton;

    public UIBistateInteractivePanel distancePanel;

    public Renderer x1;
    public Renderer x2;
    public Renderer x3;
    public Renderer x4;
    public List<Renderer> gemShine;
    public ParticleSystem meterFillParticles;

    public SpriteSharesSheet scoreBox;
    public SpriteText scoreText;

    public SpriteSharesSheet gemBox;
    public SpriteSharesSheet gemSprite;
    public SpriteText gemText;

    void Awake()
    {
        GameHud game = GameHud.GetInstance;

        leftAnchor.renderCamera = game.guiCamera;
        rightAnchor.renderCamera = game.guiCamera;
        // The upper-center and bottom-right anchors are optional, unlike the left and right ones.
        if (upperCenterAnchor != null)
        {
            upperCenterAnchor.renderCamera = game.guiCamera;
        }
        if (bottomRightAnchor != null)
        {
            bottomRightAnchor.renderCamera = game.guiCamera;
        }
        distancePanel.Dismiss();
    }
		
    public void ResetGemWidgets()
    {
        // StopAllCoroutines halts a sweep midway, so it cannot turn x4 or a shine renderer back on
        // after the reset.
        StopAllCoroutines();
        x1.enabled = false;
        x2.enabled = false;
        x3.enabled = false;
        x4.enabled = false;
        foreach (Renderer r in gemShine)
        {
            r.enabled = false;
        }
    }

    public void MeterFill(int level)
    {
        StartCoroutine(MeterFillRoutine(level));
    }

    IEnumerator MeterFillRoutine(int level)
    {
        meterFillParticles.Play();

        // For levels 1 to 4 exactly one of x1 to x4 stays lit; any other level, such as 0 or 5,
        // turns all four off.
        x1.enabled = (level == 1);
        x2.enabled = (level == 2);
        x3.enabled = (level == 3);
        x4.enabled = (level == 4);
        if (!x4.enabled)
        {
            yield break;
        }
        // Level 4 blinks x4 off for a forward sweep with each shine lit for 0.05 s, back on for
        // 0.5 s, then off for a reverse sweep, and finally leaves it on; with 10 shines this takes
        // 1 + 0.5 + 0.5 + 0.5 = 2.5 s.
        yield return new WaitForSeconds(1);
        x4.enabled = false;
        for (int i = 0; i < gemShine.Count; i++)
        {
            gemShine[i].enabled = true;
            yield return new WaitForSeconds(0.05f);
            gemShine[i].enabled = false;
        }
        x4.enabled = true;
        yield return new WaitForSeconds(0.5f);
        x4.enabled = false;
        for (int i = gemShine.Count - 1; i >= 0; i--)
        {
            gemShine[i].enabled = true;
            yield return new WaitForSeconds(0.05f);
            gemShine[i].enabled = false;
        }
        x4.enabled = true;
    }
}
