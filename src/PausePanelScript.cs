/*
 * Fills the pause panel's score, distance, multiplier and ring labels each time it is enabled,
 * reading GameHud, the player and its RingCollect component.
 */
using UnityEngine;

public class PausePanelScript : MonoBehaviour
{
    public SpriteText distanceText;
    public SpriteText ringText;
    public SpriteText scoreText;
    public SpriteText multiplierText;

    public GameHud gameHud;
    public PlayerController player;
    TileGenerator tileGenerator;

    void Start()
    {
        player = PlayerController.GetInstance;
    }

    /// <summary>
    /// OnEnable can run before Start, so the player is fetched here too when still null.
    /// </summary>
    void OnEnable()
    {
        if (player == null)
        {
            player = PlayerController.GetInstance;
        }
        
        // Concatenating a Color puts its text ahead of the number, which SpriteText reads as an
        // inline colour code for the characters after it.
        scoreText.Text = Color.yellow + "" + ((int)gameHud.currScore).ToString();

        distanceText.Text = Color.yellow + "" + (int)player.Distance + "<";

        multiplierText.Text = Color.yellow + "" + gameHud.multiplier.ToString() +"*";

        ringText.Text = Color.white + ">  " + new Color (0.192f, 0.659f, 1, 1) + (int)player.GetComponent<RingCollect>().currRings;
    }

}
