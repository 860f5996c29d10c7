/// <summary>
/// Asked by ConsumableDisplay when its counter is pressed: true when the tap used the consumable,
/// which starts the counter's cooldown.
/// </summary>
public delegate bool ConsumableCounterTapDelegate();
