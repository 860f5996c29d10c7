/*
 * Marks this equipable item as belonging to the store's Censor equip slot.
 */
using UnityEngine;

public class CensorItem : EquipableItem {

	public override StoreManager.EquipType equipType()
	{
		return StoreManager.EquipType.Censor;
	}
}
