using UnityEngine;

/// <summary>
/// A photo of the collection gallery: the photo and its caption once unlocked, the locked picture
/// otherwise, and a mark while it is new. The gallery builds its photos in CollectionManager's order,
/// so the last one clears the new marks once every photo has read its own.
/// </summary>
public class CollectionListItem : MonoBehaviour
{
	public Renderer photoRenderer;
	public Texture2D lockedTexture;
	public SpriteText captionText;
	public GameObject lockedIcon;
	public GameObject newIcon;

	public void UpdateWithCollectable(Collectable collectable)
	{
		bool unlocked = CollectionManager.instance.IsCollectionUnlocked(collectable);
		bool isNew = unlocked && BadgeUtility.IsNewAchievement(BadgeUtility.BadgeableItem.CollectionItem, collectable.BadgeCode);

		name = collectable.name;
		if (photoRenderer) {
			photoRenderer.material.mainTexture = unlocked ? collectable.collectionTexture : lockedTexture;
		}
		if (captionText) {
			captionText.Text = unlocked ? collectable.caption : "LOCKED";
		}
		if (lockedIcon) {
			lockedIcon.SetActive(!unlocked);
		}
		if (newIcon) {
			newIcon.SetActive(isNew);
		}

		var all = CollectionManager.instance.allCollectables;
		if (all.Count > 0 && all[all.Count - 1] == collectable) {
			BadgeUtility.ResetNewAchievementCount(BadgeUtility.BadgeableItem.CollectionItem);
		}
	}
}
