/*
 * Selection button for one mount: it shows the mount's icon, a badge with the owned count unless
 * the mount's upgrade is maxed, and passes taps to GameHud.
 */
using UnityEngine;
using System.Collections;


public class ChooseMountButton : MonoBehaviour
{
   private MountItem         mount;
   public  SimpleSprite      buttonIconSprite;
   public  BadgeScript       badge;
   
   private EZAnimation.Interpolator EASING = EZAnimation.GetInterpolator (EZAnimation.EASING_TYPE.Linear);
   
   public void InitWithMount(MountItem aMount)
   {
      mount = aMount;
      
      if (aMount.buttonIcon != null && buttonIconSprite != null)
      {
         buttonIconSprite.renderer.material.mainTexture = aMount.buttonIcon;
      }
      
      // only init if mount can still be ugpraded
      if (aMount.mountUpgrade != null && aMount.mountUpgrade.IsMaxed())
      {
      }
      else
      {
         // Mounts with no upgrade object also get the badge, filled with the inventory count for
         // their product key.
         badge.Initialize(InventoryManager.instance.GetItemCount(aMount.productKey));
      }
      
      GetComponent<UIButton>().AddInputDelegate(this.SelectDelegate);
   }

   void SelectDelegate (ref POINTER_INFO pointer)
   {
      // Taps are ignored once GameHud reports that a mount is selected.
      if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP && !GameHud.GetInstance.mountSelected)
      {
         GameHud.GetInstance.MountClicked(mount);
      }
   }
   
   public IEnumerator ZoomIn(Vector3 endPosition)
   {
      // The coroutine returns after one frame; the 0.5-second move keeps running without it.
      AnimatePosition.Do(gameObject, EZAnimation.ANIM_MODE.To, endPosition, EASING, 0.5f, 0, null, null);
      yield return null;
   }
}
