using UnityEngine;

/// <summary>
/// A ride-on mount sold by count: each purchase adds one to the inventory count under productKey and
/// each run started on it uses one up. Once its mountUpgrade is maxed the mount is the player's for good.
/// </summary>
public class MountItem : StoreItem {

	public UpgradeItem mountUpgrade;
}
