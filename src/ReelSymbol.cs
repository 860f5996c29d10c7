using UnityEngine;

/// <summary>
/// One picture on a Reel, a child of the reel's object; the reel orders its symbols by name. Filler
/// symbols belong to no prize and fill the reels that do not show the prize's symbol.
/// </summary>
public class ReelSymbol : MonoBehaviour, System.IComparable<ReelSymbol>
{
	public bool isFiller;

	public bool active
	{
		get { return gameObject.activeSelf; }
		set { gameObject.SetActive(value); }
	}

	public int CompareTo(ReelSymbol other)
	{
		return name.CompareTo(other.name);
	}
}
