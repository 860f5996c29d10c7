/*
 * Pulses an object's scale between its resting scale and a multiple of it, using a chain of
 * EZAnimator scale tweens. Throb sets up the step count and step time, and each finished tween
 * calls DoThrob to start the next one until the last step hands over to ResetScale. StopThrob
 * breaks the chain by pushing the step counter past its end, so a pending DoThrob does nothing
 * more. A static list of live instances lets StopAllThrobs halt every pulse.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ThrobbingIcon : MonoBehaviour
{
    public Vector3 startScale = new Vector3(1f, 1f, 1f);
    private Vector3 targetScale = new Vector3(1f, 1f, 1f);

    private int oscillations;
    private int currOscillation;
    private float oscilDuration;

    public bool isThrobbing;
    public string myTag;

    /// <summary>
    /// Filled in Start and emptied in OnDestroy, so it holds each icon that has started and is not
    /// yet destroyed.
    /// </summary>
    private static List<ThrobbingIcon> allThrobbables = new List<ThrobbingIcon>();

    // Use this for initialization
    void Start()
    {
        // While the object is throbbing it carries the "THROB" tag; StopThrob replaces it with
        // myTag.
        gameObject.transform.tag = "THROB";
        startScale = transform.localScale;
        allThrobbables.Add(this);
    }

    void OnDestroy()
    {
        StopThrob();
        allThrobbables.Remove(this);
    }

    /// <summary>
    /// Iterates the shared list, so an icon must not be added or removed during the loop.
    /// </summary>
    public static void StopAllThrobs()
    {
        foreach (ThrobbingIcon icon in allThrobbables)
        {
            icon.StopThrob();
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// For example, duration 2, speed 3 and throbSize 1.2 give (int)(3*2) = 6 steps of 2/6 ≈ 0.33 s
    /// each. Steps alternate between 1.2 times the current scale and the current scale, ending at
    /// the current scale.
    /// </summary>
    public void Throb(float duration, float speed, float throbSize)
    {
        StopThrob();
        startScale = transform.localScale;
        targetScale = new Vector3(transform.localScale.x * throbSize, transform.localScale.y * throbSize, transform.localScale.z * throbSize);
        // Truncation drops the fraction: speed 2.5 over 1 s gives 2 steps.
        oscillations = (int)(speed * duration);
        oscilDuration = (duration / oscillations);
        currOscillation = 0;

        // A new chain starts only when no pulse is marked active; otherwise the call logs an error
        // and no new tween starts.
        if (!isThrobbing)
        {
            isThrobbing = true;
            DoThrob(null);
        }
        else
        {
            UtilScript.LogError("Already throbbing?!");
        }
    }

    /// <summary>
    /// Returns at once when no pulse is active. Otherwise it cancels this object's tweens, snaps
    /// the scale back to startScale and restores myTag.
    /// </summary>
    public void StopThrob()
    {
        if (!isThrobbing)
        {
            return;
        }
        // Any value at or above the step count ends the chain; 9999 exceeds any realistic count.
        currOscillation = 9999;
        // kill any scale tweening
        EZAnimator.instance.Stop(this);

        // kill both the animations instantly and turn us off
        gameObject.transform.localScale = startScale;
        // Swaps the "THROB" tag set in Start for myTag.
        gameObject.tag = myTag;
    }

    /// <summary>
    /// Tween-complete callback, also called directly by Throb with a null animation to take the
    /// first step. Exceptions are caught and logged, so a failed step just ends the chain.
    /// </summary>
    void DoThrob(EZAnimation anim)
    {
        try
        {
            // stop might of had us detached
            if (gameObject != null && transform != null)
            {
                // Steps continue while any remain, or while the scale is off the resting value,
                // which lets a chain settle back to startScale.
                if (currOscillation < oscillations || transform.localScale.x != startScale.x)
                {
                    Vector3 scaleToUse = targetScale;

                    // Even step numbers grow to targetScale and odd ones shrink back. With 6
                    // steps, steps 0, 2 and 4 grow, and steps 1, 3 and 5 return to rest.
                    if (currOscillation % 2 != 0)
                    {
                        scaleToUse = startScale;
                    }

                    ++currOscillation;

                    // The step is counted before this test, so the final tween hands over to
                    // ResetScale instead of calling DoThrob again.
                    if (currOscillation < oscillations)
                    {
                        AnimateScale.Do(gameObject, EZAnimation.ANIM_MODE.To,
                            scaleToUse,
							EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.BounceInOut),
							oscilDuration,
							0.0f,
							null,
							DoThrob);
                    }
                    else
                    {
                            AnimateScale.Do(gameObject, EZAnimation.ANIM_MODE.To,
                            scaleToUse,
							EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.BounceInOut),
							oscilDuration,
							0.0f,
							null,
							ResetScale);
                    }
                }
                else
                {
                    transform.localScale = startScale;

                    isThrobbing = false;
                }
            }
        }
        catch (Exception e)
        {
            UtilScript.Log(e.Message);
        }
    }

    /// <summary>
    /// Completion callback of the last tween: it marks the pulse finished and snaps to the exact
    /// resting scale.
    /// </summary>
    void ResetScale(EZAnimation anim)
    {
        isThrobbing = false;
        transform.localScale = startScale;
    }
}
