// Stand-in for EZ GUI's panels (UIPanelBase, UIBistateInteractivePanel): written for this project from how the game calls them,
// not EZ GUI's code. There are no transitions: BringIn activates the panel's object and shows it at once, Dismiss hides and
// deactivates it.
using UnityEngine;

public abstract class UIPanelBase : MonoBehaviour
{
    protected bool showing;

    internal bool Showing { get { return showing; } }

    public virtual void BringIn()
    {
        gameObject.SetActive(true);
        showing = true;
    }

    public virtual void Dismiss()
    {
        showing = false;
        gameObject.SetActive(false);
    }
}

/// <summary>A panel that is either showing or dismissed.</summary>
public class UIBistateInteractivePanel : UIPanelBase
{
    public bool IsShowing { get { return showing; } }

    public override void BringIn()
    {
        base.BringIn();
        PostActivationHook();
    }

    /// <summary>Called each time the panel has been brought in and activated; subclasses add their work.</summary>
    public virtual void PostActivationHook()
    {
    }
}
