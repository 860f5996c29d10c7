/*
 * Fills one leaderboard row from an FBScore: a name cut to fifteen characters, an optional medal
 * for places one to three, and either the score in the valid colour or "No score" in the other
 * colour.
 */
using UnityEngine;

public class FBLeaderboardListItem : MonoBehaviour {
	
	public SpriteText nameLabel;
	public SpriteText scoreLabel;
	public GameObject first;
	public GameObject second;
	public GameObject third;
	public Color validScoreColor;
	public Color noScoreColor;
	
	public void PopulateFields(FBScore score,int place=0)
	{
		// A 20-character name shows its first 15 characters plus "..", so 17 in all.
		if(score.player.name.Length > 15)
			nameLabel.Text = score.player.name.Substring(0, 15) + "..";
		else
			nameLabel.Text = score.player.name;
		
		// Every medal is hidden first, so a reused row never keeps an old one; place 0 or above 3
		// leaves all hidden.
		first.SetActive(false);
		second.SetActive(false);
		third.SetActive(false);
		
		switch(place)
		{
			case 1:
				first.SetActive(true);
				break;	
			case 2:
				second.SetActive(true);
				break;	
			case 3:
				third.SetActive(true);
				break;	
		}

		if(score.score.HasValue)
		{
			scoreLabel.Text = score.score.Value.ToString();
			scoreLabel.Color = validScoreColor;
		}
		else
		{
		    scoreLabel.Text = "No score";
			scoreLabel.Color = noScoreColor;
		}
	}
}
