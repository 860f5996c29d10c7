/*
 * Awards a consumable spin prize by presenting its description through SpinnerManager, then either
 * adding store items to inventory or ringing up a consumable count.
 */
using UnityEngine;

class SpinPrizeConsumable : SpinPrize
{
	public StoreItem consumableStoreItem;
	public AudioClip prizeSound;
	public InventoryManager.ComsumableType comsumableType;
	public int consumableCount;
	public override void SpecificallyAward()
	{
		//ring up what the player got
		SpinnerManager.GetInstance.PresentPrize(description, "ok", SpinnerManager.GetInstance, "Back", this);
		
		// A store item takes precedence; the consumable type is rung up only when there is none
		// and the count is not 0.
		if (consumableStoreItem != null)
		{
			// gem spin goes here
			SoundManager sound = SoundManager.GetInstance;
			sound.PlaySoundNoSource(prizeSound, sound.GetGuiSoundVol());
			InventoryManager.instance.AddItemCount(consumableStoreItem.productKey, consumableCount,false);
		}
		else if (consumableCount != 0)
		{
			SpinnerManager.GetInstance.ringer.RingUpConsumable(consumableCount, comsumableType);
		}
	}
	
	public override bool SpecificallyUnavailable()
	{	
		return false;		
	}

}
