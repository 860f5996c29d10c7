/*
 * Controls one pooled power-up pickup. AddToScene shows it on a tile at a height and lane chosen
 * by type, registers it with the gem sparkle manager and marks the tile; RemoveFromScene undoes
 * this and parks it at the pool position. While it is placed and flagged visible, Update spins it
 * so that one turn takes as long as the player needs to run to it. It also drives up to two
 * PowerUpAccessory instances: attaching them, detaching them with the streaker's velocity,
 * returning them and playing their animations.
 */
using UnityEngine;
using System.Collections.Generic;

public class PowerupControl : MonoBehaviour {
	public Renderer myRenderer;
    public PowerUpAccessory powerUpAccessory1;
    public PowerUpAccessory powerUpAccessory2;
    public PowerUpAccessory powerUpAccessory1Instance;
    public PowerUpAccessory powerUpAccessory2Instance;
    public ParticleSystem particleOnActivate;
    public ParticleSystem particleOnFollow;
    public Vector3 activatedParticleOffset;
    public Vector3 followParticleOffset;
    public bool particlesFollowJump = false;
    public Transform powerupParticleParent;
    private ParticleSystem[] particlesBehindPowerup;
    public ParticleSystem[] GetParticlesBehindPowerup
    {
        get { return particlesBehindPowerup; }
    }
    private ParticleEmitter[] particleEmittersBehindPowerup;
    public ParticleEmitter[] GetParticleEmittersBehindPowerup
    {
        get { return particleEmittersBehindPowerup; }
    }
    Transform myTransform;
    public PowerupManager.PowerupType powerupType;
    public InventoryManager.UpgradeableType upgradeType;

	[HideInInspector]
	private TileGenerator tileGenerator;
	[HideInInspector]
	public	 bool isBeingUsed;
	public bool isMount;
	public string animationPrefix;
    private Renderer[] myRenderers;
    private ParticleSystem[] allParticleSystems;
    PowerupManager powerupManager;
    public bool usesSprite = true;
   
	// Use this for initialization
	void Awake () {
        // Particle systems are gathered once from the children; Start then deactivates each one's
        // game object recursively.
        if (allParticleSystems == null || allParticleSystems.Length == 0)
        {
            allParticleSystems = GetComponentsInChildren<ParticleSystem>();
        }
        // Renderers only toggles myRenderer, so the pickup stays hidden from Awake until
        // AddToScene.
        Renderers(false);
	}
	
	void Start () {
		tileGenerator = TileGenerator.GetInstance;
        powerupManager = PowerupManager.instance;
	    myTransform = transform;
        EnableParticlesOnBillboard(false);
        DisableAllPowerupsAtStart();        
	}

    private void DisableAllPowerupsAtStart()
    {
        foreach (ParticleSystem ps in allParticleSystems)
        {
            ps.gameObject.SetActiveRecursively(false);
        }
    }

    //adds and removes the billboard and pickup to active sparkle effects
    public void EnableParticlesOnBillboard(bool enable)
    {
        // Both lists get this transform, and only Mower, Pogo, Skateboard and Tricycle also join
        // the sunburst list; nothing happens when no GemParticleManager instance exists.
        GemParticleManager particleMngr = GemParticleManager.instance;
        if (enable && particleMngr)
        {
            particleMngr.powerupsToSparkle.Add(myTransform);
            if (powerupType == PowerupManager.PowerupType.Mower ||
                powerupType == PowerupManager.PowerupType.Pogo ||
                powerupType == PowerupManager.PowerupType.Skateboard ||
                powerupType == PowerupManager.PowerupType.Tricycle)
            {
                particleMngr.powerupsToSunburst.Add(myTransform);
            }
        }

        if (!enable && particleMngr)
        {
            particleMngr.powerupsToSparkle.Remove(myTransform);
            if (powerupType == PowerupManager.PowerupType.Mower ||
                powerupType == PowerupManager.PowerupType.Pogo ||
                powerupType == PowerupManager.PowerupType.Skateboard ||
                powerupType == PowerupManager.PowerupType.Tricycle)
            {
                particleMngr.powerupsToSunburst.Remove(myTransform);
            }
        }
       
    }

	public void AddToScene(Tile tile, int entrance)
    {
        Renderers(true);
        tile.currentPowerUp = this;
		isBeingUsed = true;
	    EnableParticlesOnBillboard(true);

	    if (isMount)
	    {
	        // Mounts sit 1.5 units to one side of the tile center. Range(0, 100) gives 0 to 99,
	        // and values 51 to 99 flip the offset to -1.5, so the negative side is picked 49 times
	        // in 100. On roof tiles mounts sit centered.
	        float distFromMiddle = 1.5f;
            
	        if (Random.Range(0, 100) > 50)
	        {
	            distFromMiddle = -1.5f;
	        }

            if (tileGenerator.currentTileSet == TileGenerator.TileSet.Roof)
            {
                distFromMiddle = 0;
            }
           
	        // Bottom or top entrances put the side offset on x, and left or right ones put it on
	        // z; mounts stand one unit above the tile floor.
	        if (entrance == GameValues.tileBottom || entrance == GameValues.tileTop)
	        {
                transform.position = tile.transform.position + new Vector3(distFromMiddle, tileGenerator.GetFloorForTile(tile) + 1, 0);
	        }
	        else
	        {
                transform.position = tile.transform.position + new Vector3(0, tileGenerator.GetFloorForTile(tile) + 1, distFromMiddle);
	        }
			    
		}else{


            // Non-mounts float three units above the floor, except the two cash types and
            // FreeSpin, which float two units above it.
            float height = tileGenerator.GetFloorForTile(tile) + 3;
            if (powerupType == PowerupManager.PowerupType.BucketOCash ||
                powerupType == PowerupManager.PowerupType.WadOCash ||
                powerupType == PowerupManager.PowerupType.FreeSpin)
            {
                height = tileGenerator.GetFloorForTile(tile) + 2;
            }
            transform.position = tile.transform.position + new Vector3(0, height, 0);
		}
		
		// Only mounts become the tile's blocking object, but every placed power-up marks the tile
		// as an obstacle.
		if(isMount){
		    tile.blockingObject = transform;
		}

		tile.obstacle = true;
		myTransform.parent = tile.transform;
		// Sets a fixed 90-degree yaw relative to the tile; BecameVisible later turns the pickup to
		// face the camera.
		myTransform.localRotation = Quaternion.Euler(new Vector3(0, 90, 0));
		
	}

	public void RemoveFromScene(Tile tile)
    {
        Renderers(false);
        tile.currentPowerUp = null;
		isBeingUsed = false;
	    EnableParticlesOnBillboard(false);

        // Returns under the manager and parks at the shared pool position.
        myTransform.parent = powerupManager.transform;
        transform.localPosition = Vector3.zero;
        transform.position = tileGenerator.poolPosition;
		
		// Only straight tiles get their obstacle flag cleared here.
		if(tile.currentType == Tile.TileType.Straight){
			tile.obstacle = false;
		}		
        

        // Accessories are reset to their rest pose and kinematic state but stay visible and
        // parented; DeActivate is what hides and pools them.
        if(powerUpAccessory1Instance){
            powerUpAccessory1Instance.PutToSleep(true);
        }
        if(powerUpAccessory2Instance){
            powerUpAccessory2Instance.PutToSleep(true);
        }
	}

    public void Renderers(bool enabled)
    {
        myRenderer.enabled = enabled;
    }

    void Update () {
        // Spins only after BecameVisible; once the pickup is unused or not a sprite, isVisible
        // clears, and BecameVisible must run again before it spins.
        if(usesSprite && isBeingUsed && isVisible){
            myTransform.Rotate(0, 360 * Time.deltaTime / timeForFullRotation, 0);
        } else {
            isVisible = false;
        }
	}


	float timeForFullRotation;
	bool isVisible;
	public void BecameVisible () {
		myTransform.LookAt(Camera.main.transform);
        // Seconds per full turn equal the distance to the camera divided by run speed: 30 units at
        // speed 15 gives 2 s, so Update turns it 180 degrees per second.
        timeForFullRotation = Vector3.Distance(Camera.main.transform.position, myTransform.position) / PlayerController.GetInstance.runSpeed;
		isVisible = true;
	}

    /// <summary>
    /// Wakes each accessory's physics body, adds the streaker's rigidbody velocity to it, and
    /// unparents it so it moves freely in world space.
    /// </summary>
    public void DetachFromStreaker(Transform streaker)
    {
        if (powerUpAccessory1Instance)
        {
            ApplyForce(streaker, powerUpAccessory1Instance.PutToSleep(false));
            powerUpAccessory1Instance.transform.parent = null;
        }
        if (powerUpAccessory2Instance)
        {
            ApplyForce(streaker, powerUpAccessory2Instance.PutToSleep(false));
            powerUpAccessory2Instance.transform.parent = null;
        }
    }

    /// <summary>
    /// Skips accessories that have no rigidbody, since PutToSleep returns null for them.
    /// </summary>
    private void ApplyForce(Transform streaker, Rigidbody r)
    {
        if (r)
        {
            r.velocity += streaker.rigidbody.velocity;
        }
    }

    public void Activate1(Transform attachPoint)
    {
        if (powerUpAccessory1Instance)
        {
            powerUpAccessory1Instance.Activate(attachPoint);
        }
    }

    public void Activate2(Transform attachPoint)
    {
        if (powerUpAccessory2Instance)
        {
            powerUpAccessory2Instance.Activate(attachPoint);
        }
    }

    /// <summary>
    /// Each accessory is parented under the manager at its origin, and its own DeActivate then
    /// hides it and reparents it to the tile generator's pool object.
    /// </summary>
    public void DeActivate()
    {
        if (powerUpAccessory1Instance)
        {
            powerUpAccessory1Instance.transform.parent = powerupManager.transform;
            powerUpAccessory1Instance.transform.localPosition = Vector3.zero;
            powerUpAccessory1Instance.DeActivate();
        }
        if (powerUpAccessory2Instance)
        {
            powerUpAccessory2Instance.transform.parent = powerupManager.transform;
            powerUpAccessory2Instance.transform.localPosition = Vector3.zero;
            powerUpAccessory2Instance.DeActivate();
        }
    }
    public void StopAnimations()
    {
        if(powerUpAccessory1Instance != null && powerUpAccessory1Instance.animatableObj){
            powerUpAccessory1Instance.animatableObj.animation.Stop();
        }
        if(powerUpAccessory2Instance != null && powerUpAccessory2Instance.animatableObj){
            powerUpAccessory2Instance.animatableObj.animation.Stop();
        }
    }
    /// <summary>
    /// Plays only on accessories whose animation has a clip named anim; the current clip is stopped
    /// first, so CrossFade has nothing to blend from.
    /// </summary>
    public void PlayAnimation(string anim)
    {
        if (powerUpAccessory1Instance != null && powerUpAccessory1Instance.animatableObj && powerUpAccessory1Instance.animatableObj.animation[anim])
        {
            powerUpAccessory1Instance.animatableObj.animation.Stop();
            powerUpAccessory1Instance.animatableObj.animation.CrossFade(anim);
        }
        if (powerUpAccessory2Instance != null && powerUpAccessory2Instance.animatableObj && powerUpAccessory2Instance.animatableObj.animation[anim])
        {
            powerUpAccessory2Instance.animatableObj.animation.Stop();
            powerUpAccessory2Instance.animatableObj.animation.CrossFade(anim);
        }
    }
}
