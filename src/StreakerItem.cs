/// <summary>
/// Equipable item whose equip type is always Streaker.
/// </summary>
public class StreakerItem : EquipableItem {
    public string streakerName;

    public StreakerItem() {
    }

    public override StoreManager.EquipType equipType() {
        return StoreManager.EquipType.Streaker;
    }
}
