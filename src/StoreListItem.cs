/*
 * Copies a StoreItem's product name and description into this row's two text labels.
 */
using UnityEngine;

public class StoreListItem : MonoBehaviour {
	
	public SpriteText itemName;
	public SpriteText itemDesc;
	
	private void Awake()
	{
	}
	
	public void SetStoreItem(StoreItem details)
	{
		itemName.Text = details.productName;
		itemDesc.Text = details.productDesc;
	}
}
