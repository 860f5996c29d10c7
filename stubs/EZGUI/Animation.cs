// Stand-in for EZ GUI's tweens (EZAnimation, AnimatePosition, AnimateScale, EZAnimator): written for this project from how the game
// calls them, not EZ GUI's code. Nothing is drawn, so a tween does not play out over time: Do calls the start delegate, sets the
// end value and calls the completion delegate at once. The easing functions work (the usual easing equations).
using UnityEngine;

public abstract class EZAnimation
{
    public enum ANIM_MODE { To }
    public enum EASING_TYPE { Linear, BounceOut, BounceInOut }

    public delegate void CompletionDelegate(EZAnimation anim);
    /// <summary>Value at `time` of a change from start by delta over duration.</summary>
    public delegate float Interpolator(float time, float start, float delta, float duration);

    protected GameObject subject;

    /// <summary>Puts the end value on the subject.</summary>
    protected abstract void Finish(Vector3 dest);

    protected void Run(GameObject sub, Vector3 dest, CompletionDelegate startDel, CompletionDelegate del)
    {
        subject = sub;
        if (startDel != null) startDel(this);
        Finish(dest);
        if (del != null) del(this);
    }

    public static Interpolator GetInterpolator(EASING_TYPE type)
    {
        switch (type)
        {
            case EASING_TYPE.BounceOut: return BounceOut;
            case EASING_TYPE.BounceInOut: return BounceInOut;
            default: return Linear;
        }
    }

    static float Linear(float t, float b, float c, float d)
    {
        return d <= 0 ? b + c : c * t / d + b;
    }

    static float BounceOut(float t, float b, float c, float d)
    {
        if (d <= 0) return b + c;
        t /= d;
        if (t < 1 / 2.75f) return c * (7.5625f * t * t) + b;
        if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return c * (7.5625f * t * t + 0.75f) + b; }
        if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return c * (7.5625f * t * t + 0.9375f) + b; }
        t -= 2.625f / 2.75f;
        return c * (7.5625f * t * t + 0.984375f) + b;
    }

    static float BounceIn(float t, float b, float c, float d)
    {
        return c - BounceOut(d - t, 0, c, d) + b;
    }

    static float BounceInOut(float t, float b, float c, float d)
    {
        if (t < d / 2) return BounceIn(t * 2, 0, c, d) * 0.5f + b;
        return BounceOut(t * 2 - d, 0, c, d) * 0.5f + c * 0.5f + b;
    }
}

/// <summary>Moves an object's local position to dest.</summary>
public class AnimatePosition : EZAnimation
{
    public static AnimatePosition Do(GameObject sub, ANIM_MODE mode, Vector3 dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel, CompletionDelegate del)
    {
        var anim = new AnimatePosition();
        anim.Run(sub, dest, startDel, del);
        return anim;
    }

    protected override void Finish(Vector3 dest) { subject.transform.localPosition = dest; }
}

/// <summary>Scales an object (local scale) to dest.</summary>
public class AnimateScale : EZAnimation
{
    public static AnimateScale Do(GameObject sub, ANIM_MODE mode, Vector3 dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel, CompletionDelegate del)
    {
        var anim = new AnimateScale();
        anim.Run(sub, dest, startDel, del);
        return anim;
    }

    protected override void Finish(Vector3 dest) { subject.transform.localScale = dest; }
}

/// <summary>The object that runs tweens; made when first asked for.</summary>
public class EZAnimator : MonoBehaviour
{
    static EZAnimator theInstance;

    public static EZAnimator instance
    {
        get
        {
            if (theInstance == null) theInstance = new GameObject("EZAnimator").AddComponent<EZAnimator>();
            return theInstance;
        }
    }

    /// <summary>Stops the tweens of obj. Every tween here has already finished inside its Do, so none is ever left running.</summary>
    public void Stop(object obj)
    {
    }
}
