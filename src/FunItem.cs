/*
 * Marks this equipable item as belonging to the store's Fun equip slot.
 */
using UnityEngine;

public class FunItem : EquipableItem {

	public override StoreManager.EquipType equipType()
	{
		return StoreManager.EquipType.Fun;
	}	
}
