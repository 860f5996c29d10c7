/*
 * Game-over ad provider that hands its panel and image to TruckAdControl, reports Running while
 * the ad shows, and reports Complete once AdPanelDismissed clears the flag.
 */
using UnityEngine;

public class TruckAdProvider : GameOverAdProvider
{
   public SlideUpPanelScript adPanel;
   public Renderer           adImage;

   private static TruckAdProvider currentInstance = null;
   public static TruckAdProvider CurrentInstance { get { return currentInstance; } }
   
   private bool running;

   private void Awake()
   {
      // Each Awake overwrites the static reference, so CurrentInstance is the most recently woken
      // provider.
      currentInstance = this;
   }

   public override string GetAdTag ()
   {
      return "TruckAds";
   }

   public override bool RunAd ()
   {
      if (TruckAdControl.instance == null)
      {
         Debug.LogError("TruckAdControl is null");
         return false;
      }
      
      running = TruckAdControl.instance.GameOver(adPanel, adImage);
      return running;
   }
   
   public override AdStatus GetAdStatus ()
   {
      // Also reports Complete before RunAd is called and when TruckAdControl declined to show the
      // ad.
      return running ? AdStatus.Running : AdStatus.Complete;
   }
   
   public void AdPanelDismissed ()
   {
      running = false;
   }
}
