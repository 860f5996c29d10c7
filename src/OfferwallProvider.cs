using UnityEngine;

/// <summary>
/// Base for offerwall providers; OfferwallManager sets Manager before calling Initialize, and a
/// provider credits what the user earned through offerwallManager.
/// </summary>
public abstract class OfferwallProvider : MonoBehaviour
{
	protected OfferwallManager offerwallManager;

	public abstract bool SupportsPlatform(RuntimePlatform platform);
	public abstract void Initialize();

	public abstract bool HasOffers();
	public abstract void ShowOfferwall();
	public abstract void CheckForNewCurrency();

	public OfferwallManager Manager
	{
		set { this.offerwallManager = value; }
	}
}
