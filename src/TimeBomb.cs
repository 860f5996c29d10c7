/*
 * On Awake, when the time bomb setting is on and today is on or after a fixed expiry date, shows
 * an OK dialog. The dialog's callback logs a banner and then asks the application to quit.
 * Quitting waits for the user to press OK, so the message is seen first.
 */
using UnityEngine;

public class TimeBomb : MonoBehaviour 
{
	public GenericDialog dialog;
	
	// beta expiry date
	private System.DateTime date1 = new System.DateTime(2012, 9, 30, 0, 0, 0);
	/// <summary>
	/// Today carries no time of day, so comparing it with date1, which is set at midnight, makes
	/// the expiry day itself count as expired.
	/// </summary>
	private System.DateTime date2 = System.DateTime.Today;
	
	public void TimeBombKillAppDelegate()
	{
		string asciiBoom = @"
............................................________ 
....................................,.-'""...................``~., 
.............................,.-""...................................""-., 
.........................,/..............................................."":, 
.....................,?......................................................, 
.................../...........................................................,} 
................./......................................................,:`^`..} 
.............../...................................................,:""........./ 
..............?.....__.........................................:`.........../ 
............./__.(.....""~-,_..............................,:`........../ 
.........../(_....""~,_........""~,_....................,:`........_/ 
..........{.._$;_......""=,_.......""-,_.......,.-~-,},.~"";/....} 
...........((.....*~_.......""=-._......"";,,./`..../""............../ 
...,,,___.`~,......""~.,....................`.....}............../ 
............(....`=-,,.......`........................(......;_,,-""
............/.`~,......`-...................................../ 
.............`~.*-,.....................................|,./.....,__ 
,,_..........}.>-._...................................|..............`=~-, 
.....`=~-,__......`,................................. 
...................`=~-,,.,............................... 
................................`:,,...........................`..............__ 
.....................................`=-,...................,%`>--==`` 
........................................_..........._,-%.......` 
..................................., 
";
		Debug.Log(asciiBoom);
		
		string logs = "************\n";
		
		// Produces 22 lines in all: 8 asterisk rows (the header plus i 0 to 6), then 7 "TIME
		// BOMBED" rows for i 7 to 13, then 7 more asterisk rows for i 14 to 20.
		for(int i = 0; i < 21; i++)
		{
			if(i>6 && i<14)
				logs+="TIME BOMBED\n";
			else
				logs+="************\n";
		}
		
	 	Debug.Log(logs);
		
        Application.Quit();
		Debug.Log("Application quit");
	}
	
	// Use this for initialization
	void Awake()
	{
		// if beta is expired display the dialog since the game can't be closed
		if(GameConstants.timeBombEnabled && date2 >= date1)
		{
			// TimeBombKillAppDelegate is passed as the OK callback, so the quit happens only on
			// that press. The dialog field must be assigned before Awake runs.
			dialog.ShowOk("Beta Expired!", "Please Contact Brinerex for an updated version.", "Ok", TimeBombKillAppDelegate);
		}
	}
}
