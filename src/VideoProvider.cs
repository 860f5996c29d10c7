/*
 * Base for video ad sources; OfferwallManager finds subclasses among its children, filters them by
 * platform, sets Manager and calls Initialize.
 */
using UnityEngine;

public abstract class VideoProvider : MonoBehaviour
{
   protected OfferwallManager offerwallManager;

   public abstract bool SupportsPlatform (RuntimePlatform platform);
   public abstract void Initialize ();
   
   public abstract bool HasVideos ();
   public abstract void ShowVideo ();

   public OfferwallManager Manager
   {
      set { this.offerwallManager = value; }
   }
}
