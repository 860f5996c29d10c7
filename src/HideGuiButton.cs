using UnityEngine;

/// <summary>
/// Toggles the pause menu each time the pause/resume button is touched.
/// </summary>
public class HideGuiButton : MonoBehaviour {
    public UIButton pauseResumeButton;
    public UIBistateInteractivePanel pauseMenu;
    bool hidden = false;

    // Use this for initialization
    void Start() {
        pauseResumeButton.AddInputDelegate(HideGui);
    }

    private void HideGui(ref POINTER_INFO pointer) {
        // Both PRESS and RELEASE flip the state, so one full tap toggles twice and the menu ends
        // up where it started.
        if (pointer.evt == POINTER_INFO.INPUT_EVENT.RELEASE || pointer.evt == POINTER_INFO.INPUT_EVENT.PRESS) {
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
