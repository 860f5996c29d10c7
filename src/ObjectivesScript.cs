/*
 * Dismisses the objectives panel at start, then each physics step refreshes the multiplier label
 * and colours each objective from PlayerPrefs.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectivesScript : MonoBehaviour
{
    public UIBistateInteractivePanel objectivesPanel;
    public List<SpriteText> objectiveList;
    public SpriteText multiplierText;

    void Start ()
    {
        objectivesPanel.Dismiss();
	}
	
    void FixedUpdate ()
    {
        multiplierText.Text = "Multiplier: " + PlayerPrefs.GetInt("multiplier");

        foreach(SpriteText item in objectiveList)
        {
            item.Color = Color.black;

            // Objectives are keyed by their GameObject name; a stored 1 shows white, anything else
            // black.
            if (PlayerPrefs.GetInt(item.name) == 1)
            {
                item.Color = Color.white;
            }
        }
    }
}
