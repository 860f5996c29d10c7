using UnityEngine;

/// <summary>
/// The "collection won" panel at game over. GameOverScript puts the photo just unlocked on
/// loadingImage's renderer and its caption in its caption text, and GameHud shows the panel; the
/// close button hands back to the game over (GameHud.CloseTrophyButtonDelegate). The photo shown is
/// counted as a new collection item until the gallery is opened.
/// </summary>
public class CollectionWonScript : MonoBehaviour
{
	public GameObject loadingImage;
	public UIButton closeButton;

	void Awake()
	{
		// The photo is drawn by a renderer on loadingImage.
		if (loadingImage && !loadingImage.renderer) {
			loadingImage.AddComponent<MeshRenderer>();
		}
		if (closeButton) {
			closeButton.AddInputDelegate(CloseButtonDelegate);
		}
	}

	void OnEnable()
	{
		// Shown by switching it on: an EZ GUI panel on it is brought in with it.
		UIPanelBase panel = GetComponent<UIPanelBase>();
		if (panel != null) {
			panel.BringIn();
		}
		Collectable won = ShownCollectable();
		if (won != null && !BadgeUtility.IsNewAchievement(BadgeUtility.BadgeableItem.CollectionItem, won.BadgeCode)) {
			BadgeUtility.AddNewAchievement(BadgeUtility.BadgeableItem.CollectionItem, won.BadgeCode);
		}
	}

	void CloseButtonDelegate(ref POINTER_INFO pointer)
	{
		GameHud.GetInstance.CloseTrophyButtonDelegate(ref pointer);
	}

	/// <summary>
	/// The unlocked photo whose picture is on loadingImage, or null.
	/// </summary>
	private Collectable ShownCollectable()
	{
		if (CollectionManager.instance == null || !loadingImage || !loadingImage.renderer) {
			return null;
		}
		Texture shown = loadingImage.renderer.material.mainTexture;
		if (shown == null) {
			return null;
		}
		foreach (Collectable col in CollectionManager.instance.allCollectables) {
			if (col.collectionTexture == shown && CollectionManager.instance.IsCollectionUnlocked(col)) {
				return col;
			}
		}
		return null;
	}
}
