/*
 * On each enable, hides the renderer and then, two frames later, shows it if the named section has
 * a sale, or if any sale exists and activateIfAnySale is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SaleIcon : MonoBehaviour {
    public string saleSectionName;
    public bool activateIfAnySale = false;

    public SaleIcon() {
    }

    void OnEnable() {
        StartCoroutine(DelayedCheck());
    }
	
	IEnumerator DelayedCheck() {
		//Delay until Economy is fetched in Start
		yield return null;
		
		yield return null;
		
        // The renderer stays hidden when no StoreManager exists.
        renderer.enabled = false;
        if(StoreManager.instance != null) {
            Debug.Log("SaleIcon - Sale Section " + saleSectionName + " enabled? " + FetchPrices.SectionHasSale(saleSectionName));
            renderer.enabled = FetchPrices.SectionHasSale(saleSectionName);
            // Overrides a false section result whenever any sale exists.
            if(activateIfAnySale && FetchPrices.AnySales) {
                Debug.Log("SaleIcon - Sale Section " + saleSectionName + " enabled because we detected at least one sale item in cloud ");
                renderer.enabled = true;
            }
        }
        else {
            Debug.Log("SaleIcon - not enabling, no store manager");
        }
    }
}
