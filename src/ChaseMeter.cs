using UnityEngine;

/// <summary>
/// Moves the chaser face below the player face by how close the chaser is.
/// </summary>
public class ChaseMeter : MonoBehaviour
{

   public ChaseMeterFaceGroup player;
   
   private Transform myPlayerTransform;

   public SpriteSharesSheet chaseMeter;

   private Transform myChaseMeterTransform;

   public UIProgressBar ringBar;

   public Chaser chaser;

   private PlayerController playerControl;
   
   private Camera        guiCamera;
   private GameHud       gameHud;

   [HideInInspector]
   public bool gameOver;

   private static ChaseMeter myInstance;

   public static ChaseMeter GetInstance
   {
      get
      {
         return myInstance;
      }
   }
   
   /// <summary>
   /// Keeps the first instance only; low-end devices hide the meter entirely.
   /// </summary>
   void Awake ()
   {
      if (myInstance != null)
      {
         Destroy(gameObject);
         return;
      }
      
      myInstance = this;
      gameOver = false;

      chaser = Chaser.instance;
      
      // turn off chase meter if it's a shitty device
      if (UtilScript.isShittyDevice())
      {
         gameObject.SetActiveRecursively (false);
      }
   }

   // Use this for initialization
   void Start ()
   {
      this.gameHud = GameHud.GetInstance;
      this.playerControl = PlayerController.GetInstance;
      Init();
   }

   /// <summary>
   /// Replaces any existing player face with a fresh copy from the player, placed 0.28 above and
   /// 0.01 nearer the camera than the meter.
   /// </summary>
   public void Init ()
   {
      // turn off chase meter if it's a shitty device
      if (UtilScript.isShittyDevice())
      {
         gameObject.SetActiveRecursively (false);
         return;
      }
      if (this.playerControl == null)
      {
         this.playerControl = PlayerController.GetInstance;
      }

      myChaseMeterTransform = chaseMeter.transform;
      Vector3 initialPosition = new Vector3(myChaseMeterTransform.position.x, myChaseMeterTransform.position.y + 0.28f, myChaseMeterTransform.position.z - 0.01f);

      if (player)
      {
         Destroy (player.gameObject);
      }

      player = (ChaseMeterFaceGroup)Instantiate(playerControl.myFaceGroup, initialPosition, Quaternion.identity);
      player.transform.parent = transform;
      
      player.ActivateFace(ChaseMeterFaceGroup.Face.far);
      myPlayerTransform = player.transform;
   }


   void Update ()
   {
      // turn off chase meter if it's a shitty device
      if (UtilScript.isShittyDevice())
      {
         return;
      }

      if (chaser == null)
      {
         chaser = Chaser.instance;
      }

      AdjustSprite();

      // targetStep 0-2 shows close, 3-4 medium, anything higher far.
      if (chaser.targetStep <= 2)
      {
         chaser.GetFaceGroup.ActivateFace(ChaseMeterFaceGroup.Face.close);
         player.ActivateFace(ChaseMeterFaceGroup.Face.close);
      }
      else if (chaser.targetStep <= 4)
      {
         chaser.GetFaceGroup.ActivateFace(ChaseMeterFaceGroup.Face.medium);
         player.ActivateFace(ChaseMeterFaceGroup.Face.medium);
      }
      else 
      {
         chaser.GetFaceGroup.ActivateFace(ChaseMeterFaceGroup.Face.far);
         player.ActivateFace(ChaseMeterFaceGroup.Face.far);
      }
      
   }

   void AdjustSprite ()
   {

      // turn off chase meter if it's a shitty device
      if (UtilScript.isShittyDevice())
      {
         return;
      }

      // Position is frozen while the chaser is tackling.
      if (chaser.tackle)
      {
         return;
      }
      
      // make sure my transforms are good to go
      if (player == null || myPlayerTransform == null || myChaseMeterTransform == null)
      {
         Init();
      }

      // E.g. a 0.5 height gap times an offset of 0.8 gives 0.4 below the player; clamped to
      // 0..0.58.
      float offset = (myPlayerTransform.position.y - myChaseMeterTransform.position.y) * chaser.CalculateOffset();
      
      // clamp it so it doesn't go off the edge
      offset = Mathf.Clamp(offset, 0.0f, 0.58f);
      
      Vector3 newPos = new Vector3(myPlayerTransform.position.x, myPlayerTransform.position.y - offset, myPlayerTransform.position.z);
      
      // this looks dumb if the player moves really quick at the start of the game
      if( playerControl.Distance < 2.0f )
      {
         chaser.GetFaceGroup.transform.position  = newPos;
      }
      else
      {
         chaser.GetFaceGroup.transform.position = Vector3.Lerp(chaser.GetFaceGroup.transform.position, newPos, 0.2f);
      }
   }
}
