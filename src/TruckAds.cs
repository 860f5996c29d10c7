using UnityEngine;
using System.Collections;

/// <summary>
/// Per-truck billboard renderers. Fills them from TruckAdControl and counts the truck once when it
/// is shown.
/// </summary>
public class TruckAds : MonoBehaviour {

	public Renderer[] ads;
	
	private Tile myTile;
	
	private bool countedThisTruck = false;
	
	void Awake ()
	{
		this.myTile = transform.GetComponent<Tile>();
	}
	
	public void HandleTruckAds(bool enabled)
	{
        StartCoroutine(HandleTruckAdsRoutine(enabled));
	}
    private IEnumerator HandleTruckAdsRoutine(bool enabled)
    {
        

        TruckAdControl taControl = TruckAdControl.instance;
		if (enabled) {
			// should add truck ads
			// check if we already have them cached
            if (taControl != null)
            {
                // PickAd depends on the seen count, so all renderers on one truck get the same
                // image.
                Texture2D nextAd = taControl.PickAd();
        		
        		// paranoid null checks
        		if (nextAd != null) {
        			foreach (Renderer ad in ads) {
        				ad.material.mainTexture = nextAd;
        				ad.enabled = true;
        			}
        			// start fading them 
        			countedThisTruck = false;
        			// Calls AdsFadeWithTruck every 0.05s until ads are disabled. The flag reset
        			// above lets this truck count once.
        			InvokeRepeating("AdsFadeWithTruck",0,0.05f);
        		} else {
        			// no ads available, hide this truck
				
        			foreach (Renderer ad in ads) {
        				// The renderers stay disabled until a later enable finds an ad.
        				ad.enabled = false;
					}
				}
			}
            yield break;
        } else {
			// should disable truck ads
			CancelInvoke("AdsFadeWithTruck");
			// "hide" them one last time
			Color temp = new Color(1f,1f,1f,1f);
			foreach (Renderer ad in ads) {
				ad.material.color = temp;
			}
		}
        yield break;
	}
	
	private void AdsFadeWithTruck()
	{
        if (!countedThisTruck)
        {
            countedThisTruck = true;
            // Counts each showing once, however many times the repeat fires.
            TruckAdControl.instance.trucksActuallySeen += 1;
        }
    }
	
}
