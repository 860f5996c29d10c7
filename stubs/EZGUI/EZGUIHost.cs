// The start's way into the EZ GUI stand-in (in Unity, EZ GUI's UIManager turned touches into control input): tap a control or
// drag a slider by its object's name, and list the showing panels and the texts on screen. Written for this project.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class EZGUIHost
{
    /// <summary>Active components of a type that are on the screen: a panel slid away (e.g. by ten units) can be neither seen nor
    /// touched. The GUI's screen spans a few units around its camera.</summary>
    static IEnumerable<T> Active<T>() where T : Component
    {
        return UnityEngine.Object.FindObjectsOfType(typeof(T)).Cast<T>().Where(OnScreen);
    }
    static bool OnScreen(Component c)
    {
        Vector3 p = c.transform.position - c.transform.root.position;
        return Mathf.Abs(p.x) < 4f && Mathf.Abs(p.y) < 4f;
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

    /// <summary>Names of the active, enabled controls of a showing panel (not those of a panel inside it).</summary>
    public static IEnumerable<string> PanelControls(string panelName)
    {
        UIPanelBase panel = Active<UIPanelBase>().FirstOrDefault(p => p.Showing && p.name == panelName);
        if (panel == null) return new string[0];
        return panel.GetComponentsInChildren<AutoSpriteControlBase>().Where(c => c.enabled && c.GetComponentInParent<UIPanelBase>() == panel)
            .Select(c => c.name).Distinct().ToList();
    }

    /// <summary>Each active SpriteText that is drawn (its renderer enabled) as "name: text".</summary>
    public static IEnumerable<string> ActiveTexts()
    {
        return Active<SpriteText>().Where(t => t.renderer == null || t.renderer.enabled).Select(t => t.name + ": " + t.Text).ToList();
    }
}
