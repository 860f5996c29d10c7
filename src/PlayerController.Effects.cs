/*
 * Holds the player's visual and audio helpers. HideParticles stops the emitters and deactivates
 * the effect objects. Two coroutines each show a particle system once, then deactivate it.
 * GetRandomVO picks a voice-line index that differs from the last one. Other parts show a fading
 * new-high-score banner and switch the gnome pool and its break texture between gold and normal.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class PlayerController : MonoBehaviour {
	
	public enum Action { TurnLeft, TurnRight, Jump, Slide, None }
	
	public void HideParticles() {
		// The buttSparks object being inactive is taken to mean the effects are already hidden.
		if(!buttSparks.gameObject.active) {
			return;
		}
		
		buttFire.emit = false;
		buttFireSmoke.emit = false;
		buttSmoke.emit = false;
		buttSparks.emit = false;
		StartCoroutine(HideParticleEmitters());
		dustParticle.gameObject.SetActiveRecursively(false);
		starParticle.gameObject.SetActiveRecursively(false);
		lightningParticle.gameObject.SetActiveRecursively(false);
		leaveParticle.gameObject.SetActiveRecursively(false);
		coinParticle.gameObject.SetActiveRecursively(false);
		waterParticle.gameObject.SetActiveRecursively(false);
		woodParticle.gameObject.SetActiveRecursively(false);
		runSmoke.gameObject.SetActiveRecursively(false);
		envelopeParticle.gameObject.SetActiveRecursively(false);
	}
	
	IEnumerator PlayParticleAndDie(ParticleSystem pSystem) {
		// The start delay is waited out here with the object active, then the system is played
		// with no delay of its own. It is deactivated after one duration.
		float delay = pSystem.startDelay;
		pSystem.startDelay = 0;
		pSystem.gameObject.SetActiveRecursively(true);
		yield return new WaitForSeconds(delay);
		pSystem.Play();
		yield return new WaitForSeconds(pSystem.duration);
		pSystem.gameObject.SetActiveRecursively(false);
	}
	
	public IEnumerator PlayParticleAndDie(ParticleSystem pSystem, int emitCount) {
		pSystem.gameObject.SetActiveRecursively(true);
		// Emits a burst of emitCount particles, then checks every 0.2 s until the system stops
		// playing.
		pSystem.Emit(emitCount);
		while(pSystem.isPlaying) {
			yield return new WaitForSeconds(0.2f);
		}
		pSystem.gameObject.SetActiveRecursively(false);
	}
	
	// returns index of next VO, different from the last one
	public int GetRandomVO(int arrayLength, int notThisOne) {
		// Index 0 is the only choice for one entry. Otherwise it rolls again until the result
		// differs, e.g. length 3 and notThisOne 1 give 0 or 2.
		if(arrayLength == 1) {
			return 0;
		}
		
		int result = UnityEngine.Random.Range(0, arrayLength);
		
		while(result == notThisOne) {
			result = UnityEngine.Random.Range(0, arrayLength);
		}
		return result;
	}
	
	IEnumerator ShowHighScore() {
		highScoreText.GetComponent<SpriteTextLocalizer>().Key = "new_high_score";
		highScoreText.renderer.enabled = true;
		Color temp = new Color(1,1,1,1);
		
		// The text shows fully for 1.2 s, then alpha falls by 0.1 every 0.2 s over ten steps (2 s)
		// to about zero. After that it is hidden and reset to opaque white for the next use.
		yield return new WaitForSeconds(1.2f);
		
		int i = 0;
		while(i < 10) {
			yield return new WaitForSeconds(0.2f);
			temp.a -= 0.1f;
			highScoreText.Color = temp;
			i++;
		}
		
		highScoreText.renderer.enabled = false;
		highScoreText.Color = new Color(1, 1, 1, 1);
	}
	
	void ToggleGoldGnomes(bool enabled) {
		if(gnomeRef == null || gnomeRef.Length == 0) {
			// The gnome list is looked up only when it is empty or missing.
			gnomeRef = ObjectFinder.mapping[ObjectFinder.ObjectName.AccessoryPool].GetComponentsInChildren<GnomeExplode>();
		}
		
		Material gnomeBreakTexture = null;
		foreach(GnomeExplode gnomer in gnomeRef) {
			gnomer.ToggleGold(enabled);
			// The shared material is taken from the last gnome, and changing its texture affects
			// every renderer that shares it.
			gnomeBreakTexture = gnomer.paritcleEffect.renderer.sharedMaterial;
		}
		
		if(gnomeBreakTexture != null) {
			if(enabled) {
				gnomeBreakTexture.mainTexture = Resources.Load("Textures/Effects/leprechaunBreak") as Texture;
			}
			else {
				gnomeBreakTexture.mainTexture = Resources.Load("Textures/Effects/gnomeBreak") as Texture;
			}
		}
	}
}
