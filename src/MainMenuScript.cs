/*
 * Once the menu panel activates, hides the game-over panel's high-score and unlock markers.
 */
using UnityEngine;

public class MainMenuScript : UIBistateInteractivePanel
{
    public GameOverScript gameOverPanel;

    public override void PostActivationHook()
    {
		gameOverPanel.newHighScoreSprite.SetActive(false);
		gameOverPanel.nowUnlockedHeaderText.gameObject.SetActive(false);
    }
}
