/*
 * Keeps one of three face renderers (close, medium or far) visible, after Start hides all three.
 */
using UnityEngine;

public class ChaseMeterFaceGroup : MonoBehaviour
{
   public enum Face
   {
      close, medium, far
   };
   
   public MeshRenderer closeFace;
   public MeshRenderer medFace;
   public MeshRenderer farFace;
   
   void Start ()
   {
      closeFace.renderer.enabled = false;
      medFace.renderer.enabled = false;
      farFace.renderer.enabled = false;
   }
   
   /// <summary>
   /// Returns early when the requested face already shows, so repeated calls with the same band
   /// change nothing; any value other than close or medium selects far.
   /// </summary>
   public void ActivateFace (Face toActivate)
   {
      if (toActivate == Face.close)
      {
         if (closeFace.renderer.enabled)
         {
            return;
         }
         
         closeFace.renderer.enabled = true;
         medFace.renderer.enabled = false;
         farFace.renderer.enabled = false;
      }
      
      else if (toActivate == Face.medium)
      {
         if (medFace.renderer.enabled)
         {
            return;
         }
         
         closeFace.renderer.enabled = false;
         medFace.renderer.enabled = true;
         farFace.renderer.enabled = false;
      }
      
      else
      {
         if (farFace.renderer.enabled)
         {
            return;
         }
         
         closeFace.renderer.enabled = false;
         medFace.renderer.enabled = false;
         farFace.renderer.enabled = true;
      }
   }
   
}
