using UnityEngine;

/// <summary>
/// Equips storeItem as a trial, then takes the player straight into play.
/// </summary>
class SpinPrizeTrial : SpinPrize
{
	public StoreItem storeItem;
	public AudioClip prizeSound;
	
	public override void SpecificallyAward()
	{
		// write a delegate to avoid a chicken and egg issue (inventory manager and game hud need to reload from each other)
		InventoryManager.instance.SetEquipChangeDelegate(new InventoryManager.OnEquipChanged(GameHud.GetInstance.EquipmentMayHaveChanged));
		InventoryManager.instance.EquipItem(storeItem, true);
		
		ShowPrize();
	}
	
	public void ShowPrize()
	{
		// represent as a special powerup
		SoundManager sound = SoundManager.GetInstance;
		sound.PlaySoundNoSource(prizeSound, sound.GetGuiSoundVol());
		// The dialog button calls StartPlaying on this object by name.
		SpinnerManager.GetInstance.PresentPrize(description, "streak_now", this, "StartPlaying", this);				
	}
	
	private void StartPlaying()
	{		
		SpinnerManager.GetInstance.Deactivate();

		GameHud.GetInstance.BeginPlaying();
	}
	
	public override bool SpecificallyUnavailable()
	{	
	     // Unavailable once the item is owned, so a trial is never offered for owned gear.
	     return InventoryManager.instance.OwnsItem(storeItem.productKey);
	}

}
