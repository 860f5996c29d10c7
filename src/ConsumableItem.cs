using UnityEngine;

/// <summary>
/// A pack of a consumable: buying it adds numberOfConsumables to the balance of consumableType.
/// </summary>
public class ConsumableItem : StoreItem {

	public InventoryManager.ComsumableType consumableType;
	public int numberOfConsumables;
}
