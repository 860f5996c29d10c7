/*
 * Tapjoy offerwall provider for iOS. It starts a connect request on Initialize and records the
 * result in connected. A coroutine turns available tap points into Bucks by fetching the balance,
 * spending all of it and crediting the spent amount. The plugin answers through methods called by
 * name on this object, so Initialize renames the GameObject first.
 */
using UnityEngine;
using System.Collections;

public class TapjoyOfferwallIOS : OfferwallProvider
{
   private const string APP_ID = "YOUR_TAPJOY_APP_ID";
   private const string APP_SECRET = "YOUR_TAPJOY_SECRET_KEY";

   private const string GAMEOBJECT_NAME = "TapjoyOfferwallIOS";

   /// <summary>
   /// Null until a connect callback arrives; HasOffers treats null as not connected, and the
   /// currency coroutine waits until it has a value.
   /// </summary>
   private bool? connected;
   /// <summary>
   /// Prevents overlapping currency checks; any request made while one is running is dropped.
   /// </summary>
   private bool  checkingForCurrency;
   
   private int? fetchedTapPoints;
   private int? spentTapPoints;

   public override bool SupportsPlatform (RuntimePlatform platform)
   {
      return (platform == RuntimePlatform.IPhonePlayer);
   }

   public override void Initialize ()
   {
   
      // The callback handler is found by this name, so the rename must come before
      // SetCallbackHandler.
      gameObject.name = GAMEOBJECT_NAME;


      TapjoyPlugin.SetCallbackHandler(GAMEOBJECT_NAME);
      StartTapjoy();
   }
   
   public override bool HasOffers ()
   {
      return connected.GetValueOrDefault(false);
   }
   
   public override void ShowOfferwall ()
   {
      TapjoyPlugin.ShowOffers();
   }

   public override void CheckForNewCurrency ()
   {
      if (!checkingForCurrency)
      {
         StartCoroutine(CheckForNewCurrencyInternal());
      }
   }

   private void StartTapjoy ()
   {
      UtilScript.Log("Starting Tapjoy!");
      TapjoyPlugin.RequestTapjoyConnect(APP_ID, APP_SECRET);
   }

   public void TapjoyConnectSuccess (string message)
   {
      UtilScript.Log("Tapjoy connected: "+message);
      this.connected = true;
      this.offerwallManager.RefreshAvailability();
   }

   public void TapjoyConnectFail (string message)
   {
      UtilScript.Log("Tapjoy connect failed: "+message);
      this.connected = false;
      this.offerwallManager.RefreshAvailability();
   }
   
   private IEnumerator EchoCoroutine (string msg)
   {
      for (int i = 0; i < 10; ++i)
      {
         yield return null;
      }
      
      UtilScript.Log(msg);
   }
   
   private IEnumerator CheckForNewCurrencyInternal ()
   {
      checkingForCurrency = true;
      
      while (!connected.HasValue)
      {
         yield return null;
      }
      
      if (!connected.Value)
      {
         checkingForCurrency = false;
         yield break;
      }
      
      // Cleared before the request, so the loop waits for this request's callback and not a value
      // left from an earlier check.
      fetchedTapPoints = null;
      
      TapjoyPlugin.GetTapPoints();
      while (!fetchedTapPoints.HasValue)
      {
         yield return null;
      }
      
      // A load error sets the value to 0, so errors and empty balances both stop here without
      // spending anything.
      if (fetchedTapPoints.Value <= 0)
      {
         checkingForCurrency = false;
         yield break;
      }
      
      spentTapPoints = null;
      
      TapjoyPlugin.SpendTapPoints(fetchedTapPoints.Value);
      while (!spentTapPoints.HasValue)
      {
         yield return null;
      }
      
      // A spend error sets the value to 0 and nothing is credited; on success the whole fetched
      // balance, for example 40 points, is credited as 40 Bucks.
      if (spentTapPoints.Value > 0)
      {
         UtilScript.Log("Tapjoy rewarded currency: "+spentTapPoints.Value);
         this.offerwallManager.GotCurrency(InventoryManager.ComsumableType.Bucks, spentTapPoints.Value);
      }
      
      checkingForCurrency = false;
   }
   
   public void TapPointsLoaded (string message)
   {
      fetchedTapPoints = TapjoyPlugin.QueryTapPoints();
   }

   public void TapPointsLoadedError (string message)
   {
      fetchedTapPoints = 0;
   }
  
   public void TapPointsSpent (string message)
   {
      spentTapPoints = fetchedTapPoints.Value;
   }
   
   public void TapPointsSpendError (string message)
   {
      spentTapPoints = 0;
   }
}
