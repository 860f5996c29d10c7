using UnityEngine;

/// <summary>
/// Base for spinner prizes; Award keeps the count and the stats, then hands over to the subclass.
/// </summary>
public abstract class SpinPrize : MonoBehaviour, System.IComparable<SpinPrize> 
{
	public string prizeTag;
	public bool featured;
	public bool available;
	public int symbolCountRequrement = 3;
	public int weight = 20;
	public string description;
	public ReelSymbol reelSymbol;
	
	public string prizeType; // used to track what the prize was.  Like StoreItem, or Consumable, or Currency
	public int valueLevel; // used to track what the prize was.  Like the level of currency	
	
	private static int smallestNumOfSingleStoreItemsAwardedEver = int.MaxValue;


	public void Start()
	{
	    
	}
		
	public void Award()
	{
		// track the number of each prizes 
		int oldCount = KeychainPrefs.GetInt(PrefsKey(), 0);
		oldCount ++;
        SpinnerManager.GetInstance.totalSpins ++;
		KeychainPrefs.SetInt(PrefsKey(), oldCount);
		StatsTracking.logEvent("Spin Prize","Prize Name",prizeTag);
		// The stats event is committed before the subclass awards the prize.
		StatsTracking.CommitLogTransaction();
		SpecificallyAward();	
	}

	public string PrefsKey()
	{
		// Prizes that share a prizeTag also share one counter.
		return "SpinPrize." + prizeTag;
	}
	
	public bool Unavailable()
	{
		if(!available)
		{
			return true;
		}
		return SpecificallyUnavailable();
	}
	
	
    public int CompareTo(SpinPrize obj)
    {
        // Ordered by object name, the same way as sorting reel symbols.
        return name.CompareTo(obj.name);
    }
    	
	public abstract void SpecificallyAward();

	public abstract bool SpecificallyUnavailable();		
}
