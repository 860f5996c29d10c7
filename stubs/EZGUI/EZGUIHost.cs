// The start's way into the EZ GUI stand-in (in Unity, EZ GUI's UIManager turned touches into control input): tap a control or
// drag a slider by its object's name, and list the showing panels and the texts on screen. Written for this project.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class EZGUIHost
{
    static IEnumerable<T> Active<T>() where T : UnityEngine.Object
    {
        return UnityEngine.Object.FindObjectsOfType(typeof(T)).Cast<T>();
    }

    /// <summary>Taps the active control named name: PRESS, TAP and RELEASE go through its OnInput (its input delegates, a toggle
    /// button's toggle, its method to invoke). An exception in game code is reported and the next event goes on. A disabled
    /// control gets nothing. False when there is no such control.</summary>
    public static bool Tap(string name)
    {
        AutoSpriteControlBase control = Active<AutoSpriteControlBase>().Where(c => c.name == name)
            .OrderBy(c => c.controlIsEnabled ? 0 : 1).FirstOrDefault();
        if (control == null) return false;
        foreach (var evt in new[] { POINTER_INFO.INPUT_EVENT.PRESS, POINTER_INFO.INPUT_EVENT.TAP, POINTER_INFO.INPUT_EVENT.RELEASE })
        {
            if (control == null) break;
            var ptr = new POINTER_INFO { evt = evt, targetObj = control };
            try { control.OnInput(ref ptr); }
            catch (Exception e) { Engine.Report(e); }
        }
        return true;
    }

    /// <summary>Drags the active slider named name to value (0 to 1), so its value-changed delegates run. False when there is no
    /// such slider or it is disabled.</summary>
    public static bool Slide(string name, float value)
    {
        UISlider slider = Active<UISlider>().FirstOrDefault(s => s.name == name && s.controlIsEnabled);
        if (slider == null) return false;
        try { slider.Value = value; }
        catch (Exception e) { Engine.Report(e); }
        return true;
    }

    /// <summary>Names of the panels that are showing and active.</summary>
    public static IEnumerable<string> ShowingPanels()
    {
        return Active<UIPanelBase>().Where(p => p.Showing).Select(p => p.name).ToList();
    }

    /// <summary>Each active SpriteText as "name: text".</summary>
    public static IEnumerable<string> ActiveTexts()
    {
        return Active<SpriteText>().Select(t => t.name + ": " + t.Text).ToList();
    }
}
