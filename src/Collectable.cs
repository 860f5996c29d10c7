using UnityEngine;

/// <summary>
/// A collection photo, loaded from Resources/CollectionItems: won by the streaker named validStreaker
/// ("Any" for every streaker) dying by myDeathType. CollectionManager keeps its unlock under
/// "col_" + validStreaker + "_" + myDeathType + "_unlocked".
/// </summary>
public class Collectable : MonoBehaviour
{
	public string caption;
	public Texture2D collectionTexture;
	public GameOverScript.DeathType myDeathType;
	public string validStreaker;

	/// <summary>
	/// Its code in the list of new collection items that the trophy badge counts.
	/// </summary>
	public string BadgeCode
	{
		get { return "col_" + validStreaker + "_" + myDeathType; }
	}
}
