// Stand-in for EZ GUI's controls (IUIObject, POINTER_INFO, the input/value delegates, AutoSpriteControlBase, UIButton,
// UIStateToggleBtn, UIProgressBar, UISlider, UIScrollKnob): written for this project from how the game calls them, not EZ GUI's
// code. Controls keep their state; input reaches them through OnInput (the start's `tap`, see EZGUIHost).
using System;
using System.Reflection;
using UnityEngine;

public interface IUIObject
{
}

public interface IUIListObject : IUIObject
{
}

public struct POINTER_INFO
{
    public enum INPUT_EVENT { PRESS, RELEASE, TAP, MOVE_OFF, RELEASE_OFF, DRAG }

    public INPUT_EVENT evt;
    public IUIObject targetObj;
}

public delegate void EZInputDelegate(ref POINTER_INFO ptr);
public delegate void EZValueChangedDelegate(IUIObject obj);

public abstract class AutoSpriteControlBase : AutoSpriteBase, IUIObject
{
    /// <summary>A disabled control ignores input.</summary>
    public bool controlIsEnabled = true;
    /// <summary>The method named methodToInvoke is called on this script when the input event whenToInvoke arrives.</summary>
    public MonoBehaviour scriptWithMethodToInvoke;
    public string methodToInvoke = "";
    public POINTER_INFO.INPUT_EVENT whenToInvoke = POINTER_INFO.INPUT_EVENT.TAP;

    EZInputDelegate inputDelegate;
    EZValueChangedDelegate changeDelegate;

    public void AddInputDelegate(EZInputDelegate del) { inputDelegate += del; }
    public void RemoveInputDelegate(EZInputDelegate del) { inputDelegate -= del; }
    public void AddValueChangedDelegate(EZValueChangedDelegate del) { changeDelegate += del; }

    /// <summary>Input for this control: its input delegates, then on whenToInvoke the method to invoke.</summary>
    public virtual void OnInput(ref POINTER_INFO ptr)
    {
        if (!controlIsEnabled) return;
        if (inputDelegate != null) inputDelegate(ref ptr);
        if (ptr.evt == whenToInvoke) InvokeMethod();
    }

    protected void ValueChanged()
    {
        if (changeDelegate != null) changeDelegate(this);
    }

    void InvokeMethod()
    {
        if (scriptWithMethodToInvoke == null || string.IsNullOrEmpty(methodToInvoke)) return;
        for (Type t = scriptWithMethodToInvoke.GetType(); t != null; t = t.BaseType)
        {
            MethodInfo m = t.GetMethod(methodToInvoke, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            if (m == null) continue;
            m.Invoke(scriptWithMethodToInvoke, null);
            return;
        }
        Debug.LogError("Trying to Invoke method: " + scriptWithMethodToInvoke.GetType().Name + "." + methodToInvoke + " couldn't be called.");
    }
}

public class UIButton : AutoSpriteControlBase
{
}

/// <summary>A button with several states (names in stateNames; state 0 is "On", 1 "Off" by default) that steps to the
/// next state when tapped (on whenToInvoke), before its delegates run.</summary>
public class UIStateToggleBtn : AutoSpriteControlBase
{
    public string[] stateNames = { "On", "Off" };
    int toggleState;

    public string StateName
    {
        get { return toggleState < stateNames.Length ? stateNames[toggleState] : toggleState.ToString(); }
    }

    public void SetToggleState(int s)
    {
        toggleState = Mathf.Max(0, s);
        stateIndex = toggleState;
    }

    /// <summary>Steps to the next state and returns it.</summary>
    public int ToggleState()
    {
        SetToggleState((toggleState + 1) % Mathf.Max(1, stateNames.Length));
        return toggleState;
    }

    /// <summary>The shown state of a toggle button is its toggle state; the game's delegates change it.</summary>
    public override void SetState(int index) { SetToggleState(index); }
}

/// <summary>A bar filled from 0 to 1.</summary>
public class UIProgressBar : AutoSpriteControlBase
{
    float value;

    public float Value
    {
        get { return value; }
        set { this.value = Mathf.Clamp01(value); }
    }
}

/// <summary>A slider from 0 to 1. It starts at defaultValue; every change of Value, by a drag or from code, calls the value-changed
/// delegates.</summary>
public class UISlider : AutoSpriteControlBase
{
    public float defaultValue;
    public UIScrollKnob knob;
    float value;
    bool valueSet;

    public float Value
    {
        get { return valueSet ? value : Mathf.Clamp01(defaultValue); }
        set
        {
            this.value = Mathf.Clamp01(value);
            valueSet = true;
            ValueChanged();
        }
    }

    /// <summary>The knob that is dragged along the slider: a child object, made when first asked for.</summary>
    public UIScrollKnob GetKnob()
    {
        if (knob == null)
        {
            UIScrollKnob[] found = GetComponentsInChildren<UIScrollKnob>(true);
            if (found.Length > 0) knob = found[0];
        }
        if (knob == null)
        {
            GameObject go = new GameObject(name + " - Knob");
            go.layer = gameObject.layer;
            go.transform.parent = transform;
            go.transform.localPosition = Vector3.zero;
            knob = go.AddComponent<UIScrollKnob>();
        }
        return knob;
    }
}

public class UIScrollKnob : AutoSpriteControlBase
{
}
