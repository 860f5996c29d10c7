/*
 * Toggles the pause menu panel off and back on each time the given button is released.
 */
using UnityEngine;

public class HideGuiButton : MonoBehaviour {
    public UIButton pauseResumeButton;
    public UIBistateInteractivePanel pauseMenu;
    bool hidden = false;

    // Use this for initialization
    void Start() {
        pauseResumeButton.AddInputDelegate(HideGui);
    }

    /// <summary>
    /// Reacts to RELEASE only, so each tap flips the state once; the flag records whether Dismiss
    /// or BringIn ran last.
    /// </summary>
    private void HideGui(ref POINTER_INFO pointer) {
        if (pointer.evt == POINTER_INFO.INPUT_EVENT.RELEASE) {
            if (!hidden) {
                pauseMenu.Dismiss();
                hidden = true;
            }
            else {
                pauseMenu.BringIn();
                hidden = false;
            }
        }
    }
}
