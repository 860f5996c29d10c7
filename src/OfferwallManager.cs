/*
 * Gathers offerwall and video providers from its child objects, reports whether offers can be
 * shown, opens them on request, and credits earned currency to the inventory. Availability depends
 * on internet reachability, FetchSettings flags and BrinerexAdsManager. It is pushed to listeners
 * through the static AvailabilityChanged delegate when settings change, when a provider calls
 * RefreshAvailability, or when the app resumes. Offerwall providers are polled for new currency at
 * start and on resume, and they report rewards back through GotCurrency.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class OfferwallManager : MonoBehaviour
{
   public delegate void AvailabilityChangeDelegate (Availability available);

   /// <summary>
   /// These are flags so that both kinds can combine; OfferwallAndVideo is 3, the union of bits 0
   /// and 1.
   /// </summary>
   [Flags]
   public enum Availability
   {
      None				= 0,
      Offerwall		= 1 << 0,
      Video				= 1 << 1,
      OfferwallAndVideo	= Offerwall | Video
   };

   public enum OfferType
   {
      Offerwall = 0,
      Video = 1
   };

   /// <summary>
   /// Starts as an empty delegate, so RefreshAvailability can invoke it without a null check when
   /// nothing has subscribed.
   /// </summary>
   public static AvailabilityChangeDelegate AvailabilityChanged = delegate(Availability a) {};

   /// <summary>
   /// Compares whole values, not bits. None gives false, OfferwallAndVideo gives true for either
   /// type, and a single flag matches only its own type, so Video with OfferType.Offerwall returns
   /// false.
   /// </summary>
   public static bool AvailabilityContainsOfferType (Availability availability, OfferType offerType)
   {
      if (availability == Availability.None)
      {
         return false;
      }
      if (availability == Availability.OfferwallAndVideo)
      {
         return true;
      }
      if (availability == Availability.Offerwall && offerType == OfferType.Offerwall)
      {
         return true;
      }
      if (availability == Availability.Video && offerType == OfferType.Video)
      {
         return true;
      }

      return false;
   }

   public static Availability GetAvailability ()
   {
      // The static entry points return None, or do nothing, until a manager has woken.
      if (sharedInstance == null)
      {
         return Availability.None;
      }
      return sharedInstance.GetAvailabilityStatus ();
   }

   public static void Show (OfferType offerType)
   {
      if (sharedInstance == null)
      {
         return;
      }

      if (offerType == OfferType.Offerwall)
      {
         sharedInstance.ShowOfferwall ();
      }
      else if (offerType == OfferType.Video)
      {
         sharedInstance.ShowVideo ();
      }
   }
   
   private static OfferwallManager sharedInstance;
   
   private List<OfferwallProvider> offerwallProviders;
   private List<VideoProvider> videoProviders;

   private bool showedOfferwall;

   public static OfferwallManager Instance
   {
      get { return sharedInstance; }
   }

   private void Awake ()
   {
      // A second manager destroys itself, so the first one stays the only instance and is kept
      // across scene loads.
      if (sharedInstance != null)
      {
         Destroy (gameObject);
         return;
      }
      sharedInstance = this;
      DontDestroyOnLoad (gameObject);
   }

   private void Start ()
   {
      UtilScript.Log("[OfferwallManager] - Initializing Offerwall Manager");

      // find all the different providers
      this.offerwallProviders = new List<OfferwallProvider>();
      // Only providers on this object or its children are found; those that don't support the
      // running platform are neither kept nor initialized.
      OfferwallProvider[] providers = this.GetComponentsInChildren<OfferwallProvider>();
      foreach (OfferwallProvider provider in providers)
      {
         if (provider.SupportsPlatform(Application.platform))
         {
            // Manager is assigned before Initialize so that callbacks a provider triggers while
            // initializing can reach RefreshAvailability.
            provider.Manager = this;
            this.offerwallProviders.Add(provider);
            provider.Initialize();
         }
      }

      this.videoProviders = new List<VideoProvider>();
      VideoProvider[] foundVideoProviders = this.GetComponentsInChildren<VideoProvider>();
      foreach (VideoProvider provider in foundVideoProviders)
      {
         if (provider.SupportsPlatform(Application.platform))
         {
            provider.Manager = this;
            this.videoProviders.Add(provider);
            provider.Initialize();
         }
      }

      // Any settings change re-evaluates availability and notifies listeners.
      FetchSettings.SettingsChangedEvent += this.RefreshAvailability;

      CheckForNewCurrency();
   }

   private void AppRelaunched ()
   {
      this.showedOfferwall = false;

      this.RefreshAvailability();
      CheckForNewCurrency();
   }

   void OnApplicationPause (bool paused)
   {
      // On resume, AppRelaunched clears showedOfferwall, refreshes availability and polls
      // providers; when showedOfferwall was set, one extra poll runs first.
      if (!paused)
      {
	      if (this.showedOfferwall)
	      {
	         CheckForNewCurrency();
	      }

	      AppRelaunched();
	   }
   }
   
   public void ExplicitCheckForNewCurrency ()
   {
      CheckForNewCurrency();
   }
   
   private void CheckForNewCurrency ()
   {
      // Skips polling when neither offerwall nor video is available, which includes being offline.
      if (GetAvailabilityStatus() == Availability.None)
      {
         return;
      }

      foreach (OfferwallProvider provider in this.offerwallProviders)
      {
         provider.CheckForNewCurrency();
      }
   }

   /// <summary>
   /// Returns providers in the order named by the OfferwallOrder setting, matching each name
   /// against the provider's full type name. Names without a match are skipped, a name listed twice
   /// adds its provider twice, and providers that aren't named are left out; without settings the
   /// list is empty.
   /// </summary>
   private List<OfferwallProvider> GetOfferwallOrder ()
   {
      FetchSettings settings = FetchSettings.GetInstance;

      List<string> orderNames = new List<string>();
      if (settings != null)
      {
         orderNames = settings.GetListSetting(new List<string>(), "Offers", "OfferwallOrder");
      }
      
      List<OfferwallProvider> result = new List<OfferwallProvider>();
      foreach (string name in orderNames)
      {
         foreach (OfferwallProvider provider in this.offerwallProviders)
         {
            if (provider.GetType().ToString() == name)
            {
               result.Add(provider);
               break;
            }
         }
      }
      
      return result;
   }
   
   /// <summary>
   /// Uses the same matching as GetOfferwallOrder, but with the VideoOrder setting and the video
   /// providers.
   /// </summary>
   private List<VideoProvider> GetVideoOrder ()
   {
      FetchSettings settings = FetchSettings.GetInstance;

      List<string> orderNames = new List<string>();
      if (settings != null)
      {
         orderNames = settings.GetListSetting(new List<string>(), "Offers", "VideoOrder");
      }
      
      List<VideoProvider> result = new List<VideoProvider>();
      foreach (string name in orderNames)
      {
         foreach (VideoProvider provider in this.videoProviders)
         {
            if (provider.GetType().ToString() == name)
            {
               result.Add(provider);
               break;
            }
         }
      }
      
      return result;
   }

   public void RefreshAvailability ()
   {
      AvailabilityChanged (GetAvailabilityStatus ());
   }

   /// <summary>
   /// The result comes from the settings flags and BrinerexAdsManager, not from the collected
   /// providers. For example, online with OfferwallEnabled true and an offerwall present, plus
   /// VideoEnabled true but no video, gives Offerwall; with a video present as well it gives
   /// OfferwallAndVideo. Without a FetchSettings instance both flags count as off, so the result is
   /// None.
   /// </summary>
   public Availability GetAvailabilityStatus ()
   {
      Availability availability = Availability.None;
      // First check to see if they have network connection at all
      if (Application.internetReachability == NetworkReachability.NotReachable)
      {
         return availability;
      }

      FetchSettings settings = FetchSettings.GetInstance;

      if (settings != null && settings.GetSetting(false, "Offers", "OfferwallEnabled"))
      {
         UtilScript.Log("[OfferwallManager] - Offerwall enabled on cloud file: True");
         if (BrinerexAdsManager.Instance.HasOfferwall())
         {
            UtilScript.Log("[OfferwallManager] - Fluikads has Videos: True");
            availability = Availability.Offerwall;
         }
         else
         {
            UtilScript.Log("[OfferwallManager] - Fluikads has Videos: False");
         }
      }
      else
      {
         UtilScript.Log("[OfferwallManager] - Offerwall enabled on cloud file: False");
      }

      if (settings != null && settings.GetSetting(false, "Offers", "VideoEnabled"))
      {
         UtilScript.Log("[OfferwallManager] - Videos enabled on cloud file: True");

         if (BrinerexAdsManager.Instance.IsVideoAvailable())
         {
            UtilScript.Log("[OfferwallManager] - Fluikads has Videos: True");
            if (availability == Availability.Offerwall)
            {
               availability = Availability.OfferwallAndVideo;
            }
            else
            {
               availability = Availability.Video;
            }
         }
         else
         {
            UtilScript.Log("[OfferwallManager] - Fluikads has Videos: False");
         }
      }
      else
      {
         UtilScript.Log("[OfferwallManager] - Videos enabled on cloud file: False");
      }

      return availability;
   }
   
   public void ShowOfferwall ()
   {
      FetchSettings settings = FetchSettings.GetInstance;

      bool offerEnabled = settings != null && settings.GetSetting(false, "Offers", "OfferwallEnabled");
       UtilScript.Log("[OfferwallManager] - Offerwall Enabled: " + offerEnabled);

      // When FetchSettings is missing, the enabled flag is not enforced, and the offerwall still
      // opens if BrinerexAdsManager has one.
      if (settings != null && !offerEnabled)
      {
         return;
      }

      if (BrinerexAdsManager.Instance.HasOfferwall ())
      {
         BrinerexAdsManager.Instance.ShowOffers ();
      }
   }

   public void ShowVideo ()
   {
      FetchSettings settings = FetchSettings.GetInstance;

      bool videoEnabled = settings != null && settings.GetSetting(false, "Offers", "VideoEnabled");
       UtilScript.Log("[OfferwallManager] - Videos Enabled: " + videoEnabled);

      // Same rule as ShowOfferwall: without settings, only video availability decides whether
      // playback starts.
      if (settings != null && !videoEnabled)
      {
         return;
      }

      if (BrinerexAdsManager.Instance.IsVideoAvailable ())
      {
         BrinerexAdsManager.Instance.ShowVideo ();
      }
   }
   
   /// <summary>
   /// Credits the amount as earned right away when InventoryManager exists. Otherwise a coroutine
   /// on this persistent object checks every frame, with no time limit, and credits the amount once
   /// InventoryManager appears.
   /// </summary>
   public void GotCurrency (InventoryManager.ComsumableType type, int amount)
   {
      if (InventoryManager.instance == null)
      {
         StartCoroutine (GotCurrencyInternal (type, amount));
      }
      else
      {
         InventoryManager.instance.AddItemCount(type, amount, InventoryManager.TransactionType.Earned);
      }
   }
   
   private IEnumerator GotCurrencyInternal (InventoryManager.ComsumableType type, int amount)
   {
      Debug.Log ("InventoryManager is null, wait for it before awarding bucks");
      while (InventoryManager.instance == null)
      {
         yield return null;
      }
      
      Debug.Log ("InventoryManager now available, award bucks");
      InventoryManager.instance.AddItemCount(type, amount, InventoryManager.TransactionType.Earned);
   }
}
