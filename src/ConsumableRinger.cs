using UnityEngine;
using System.Collections;

/// <summary>
/// Rings a consumable up like a till: its total on countText counts up from the old total to the new
/// one, with a tick for each step. A ringer that creditsInventory (the spinner's, for its prizes) adds
/// the count to the inventory itself; one that does not (the game over's) shows a count that was
/// already banked (the run's gems, by GameHud.SaveGameQuitData).
/// </summary>
public class ConsumableRinger : MonoBehaviour
{
	public SpriteText countText;
	public AudioClip ringSound;
	public float ringTime = 1.0f;
	public int maxTicks = 20;
	public bool creditsInventory;

	private int ringFrom;
	private int ringTo;

	public void RingUpConsumable(int count, InventoryManager.ComsumableType type)
	{
		int total = InventoryManager.instance.GetItemCount(type);
		if (creditsInventory && count != 0) {
			total = InventoryManager.instance.AddItemCount(type, count, InventoryManager.TransactionType.Earned);
			KeychainPrefs.Save();
		}

		StopCoroutine("RingUp");
		ringFrom = total - count;
		ringTo = total;
		if (countText == null) {
			return;
		}
		if (gameObject.activeInHierarchy && ringTime > 0f && count > 0) {
			StartCoroutine("RingUp");
		} else {
			countText.Text = total.ToString();
		}
	}

	private IEnumerator RingUp()
	{
		int ticks = Mathf.Clamp(ringTo - ringFrom, 1, Mathf.Max(1, maxTicks));
		countText.Text = ringFrom.ToString();
		for (int i = 1; i <= ticks; i++) {
			yield return new WaitForSeconds(ringTime / ticks);
			countText.Text = (ringFrom + (ringTo - ringFrom) * i / ticks).ToString();
			if (ringSound != null && SoundManager.GetInstance != null) {
				SoundManager.GetInstance.PlaySoundNoSource(ringSound, SoundManager.GetInstance.GetGuiSoundVol(), SoundManager.SoundType.GUISounds);
			}
		}
	}
}
