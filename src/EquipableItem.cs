using UnityEngine;

/// <summary>
/// A store item the player equips: one item of each StoreManager.EquipType is equipped at a time.
/// It is bought once and owned from then on (its inventory count is 1).
/// </summary>
public abstract class EquipableItem : StoreItem {

	public abstract StoreManager.EquipType equipType();
}
