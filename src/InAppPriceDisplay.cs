using UnityEngine;

/// <summary>
/// Shows the localized price of the in-app product ProductIdentifier: the price the billing service
/// reported (InAppPurchaseManager), else the catalogue's price text. On an ItemButton it writes the
/// label only while the button leaves it to this display (priceTextExternallyControlled). Store prices
/// can arrive later, so the label is refreshed every second while enabled.
/// </summary>
public class InAppPriceDisplay : MonoBehaviour {

	public SpriteText priceText;	// when unset, the price label of the ItemButton on this object

	private string productIdentifier;

	public string ProductIdentifier {
		get { return productIdentifier; }
		set {
			productIdentifier = value;
			UpdatePrice();
		}
	}

	void OnEnable()
	{
		InvokeRepeating("UpdatePrice", 0f, 1f);
	}

	void OnDisable()
	{
		CancelInvoke("UpdatePrice");
	}

	void UpdatePrice()
	{
		if (string.IsNullOrEmpty(productIdentifier))
			return;

		ItemButton button = GetComponent<ItemButton>();
		if (button != null && !button.priceTextExternallyControlled)
			return;

		SpriteText label = priceText != null ? priceText : (button != null ? button.priceText : null);
		if (label == null)
			return;

		string price = InAppPurchaseManager.instance != null ? InAppPurchaseManager.instance.GetPriceForProductID(productIdentifier) : null;
		if (string.IsNullOrEmpty(price) && StoreManager.instance != null)
		{
			StoreItem item = StoreManager.instance.GetProductForCode(productIdentifier);
			if (item != null)
				price = item.priceString;
		}
		label.Text = price;
	}
}
