using UnityEngine;

/// <summary>
/// Base of everything the store and the inventory hand out by key (StoreManager.GetItem); every
/// StoreItem is one.
/// </summary>
public abstract class ItemBase : MonoBehaviour {
}
