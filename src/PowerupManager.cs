using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Holds the pickups: the power-ups placed on the track and the ride-on mounts, made from
/// powerupPrefabs (one prefab per type from Resources "Powerups/Type" when the scene gives none) with
/// their accessories. Idle pickups wait under this object at the tile generator's pool position until
/// TileGenerator places them (GetIdlePowerup, PowerupControl.AddToScene). The current mount is the one
/// shown ahead of the runner in the menu and ridden from the start of a run.
/// </summary>
public class PowerupManager : MonoBehaviour
{
	public enum PowerupType
	{
		BucketOCash,
		FreeSpin,
		Mower,
		Pelican,
		Pogo,
		Rings,
		Shadow,
		Skateboard,
		Tricycle,
		Vacuum,
		WadOCash
	}

	public static PowerupManager instance;

	public List<PowerupControl> powerupPrefabs = new List<PowerupControl>();

	/// <summary>
	/// Copies made of each prefab, so that more than one of a kind can be out at once.
	/// </summary>
	public int copiesPerPowerup = 2;

	/// <summary>
	/// Every pickup made from the prefabs.
	/// </summary>
	[HideInInspector]
	public List<PowerupControl> powerups = new List<PowerupControl>();

	private PowerupControl currentMount;
	private bool mountAnimationsLoaded;

	void Awake()
	{
		if (instance != null && instance != this) {
			Destroy(gameObject);
			return;
		}
		instance = this;

		if (powerupPrefabs.Count == 0) {
			foreach (PowerupType type in Enum.GetValues(typeof(PowerupType))) {
				PowerupControl prefab = Resources.Load("Powerups/" + type, typeof(PowerupControl)) as PowerupControl;
				if (prefab != null) {
					powerupPrefabs.Add(prefab);
				} else {
					UtilScript.LogError("PowerupManager: no pickup prefab at Resources/Powerups/" + type);
				}
			}
		}

		foreach (PowerupControl prefab in powerupPrefabs) {
			for (int i = 0; i < Mathf.Max(1, copiesPerPowerup); i++) {
				powerups.Add(MakePowerup(prefab));
			}
		}
	}

	void Start()
	{
		// Everything made in Awake goes to the pool, out of the runner's way.
		foreach (PowerupControl pc in powerups) {
			if (pc != currentMount && !pc.isBeingUsed) {
				pc.transform.position = PoolPosition();
				PlaceAccessory(pc.powerUpAccessory1Instance);
				PlaceAccessory(pc.powerUpAccessory2Instance);
			}
		}
	}

	private PowerupControl MakePowerup(PowerupControl prefab)
	{
		PowerupControl pc = (PowerupControl)Instantiate(prefab);
		pc.name = prefab.name;
		pc.transform.parent = transform;
		pc.transform.localPosition = Vector3.zero;
		if (pc.powerUpAccessory1) {
			pc.powerUpAccessory1Instance = MakeAccessory(pc.powerUpAccessory1);
		}
		if (pc.powerUpAccessory2) {
			pc.powerUpAccessory2Instance = MakeAccessory(pc.powerUpAccessory2);
		}
		return pc;
	}

	private PowerUpAccessory MakeAccessory(PowerUpAccessory prefab)
	{
		PowerUpAccessory accessory = (PowerUpAccessory)Instantiate(prefab);
		accessory.name = prefab.name;
		accessory.transform.parent = transform;
		accessory.transform.localPosition = Vector3.zero;
		return accessory;
	}

	private void PlaceAccessory(PowerUpAccessory accessory)
	{
		if (accessory && accessory.transform.parent == transform) {
			accessory.transform.position = PoolPosition();
		}
	}

	private Vector3 PoolPosition()
	{
		TileGenerator tileGenerator = TileGenerator.GetInstance;
		return tileGenerator != null ? tileGenerator.poolPosition : transform.position;
	}

	/// <summary>
	/// An idle pickup of that type: not on the track, not the current mount and not in use by the
	/// runner; null when all are out.
	/// </summary>
	public PowerupControl GetIdlePowerup(PowerupType type)
	{
		PlayerController player = PlayerController.GetInstance;
		foreach (PowerupControl pc in powerups) {
			if (pc.powerupType != type || pc.isBeingUsed || pc == currentMount) {
				continue;
			}
			if (player != null && (pc == player.currMount || pc == player.currPowerup)) {
				continue;
			}
			return pc;
		}
		return null;
	}

	// ----- Mounts

	/// <summary>
	/// Makes the mount of the given item current (a random kind when there is no item and useRandom is
	/// set; none otherwise) and puts it ahead of the runner. In the menu it is only shown; for a run the
	/// runner gets its animations and rides it on reaching it.
	/// </summary>
	public void InitMount(bool forMenu, bool useRandom, MountItem mount)
	{
		UnloadMount();

		PowerupControl chosen = null;
		if (mount != null) {
			chosen = MountFor(mount);
		} else if (useRandom) {
			List<PowerupType> kinds = new List<PowerupType>();
			foreach (PowerupControl pc in powerups) {
				if (pc.isMount && !kinds.Contains(pc.powerupType)) {
					kinds.Add(pc.powerupType);
				}
			}
			if (kinds.Count > 0) {
				chosen = GetIdlePowerup(kinds[UnityEngine.Random.Range(0, kinds.Count)]);
			}
		}
		if (chosen == null) {
			return;
		}

		currentMount = chosen;
		if (!forMenu && PlayerController.GetInstance != null) {
			PlayerController.GetInstance.LoadMountAnimations(currentMount.powerupType);
			mountAnimationsLoaded = true;
		}
		PlaceMount(forMenu);
	}

	/// <summary>
	/// Readies the pickups: every one not in use goes back to the pool, and the current mount is put at
	/// the start of the track (only shown when forMenu).
	/// </summary>
	public void InitMountAndPowerups(bool forMenu)
	{
		PlayerController player = PlayerController.GetInstance;
		foreach (PowerupControl pc in powerups) {
			if (pc == currentMount || (player != null && (pc == player.currMount || pc == player.currPowerup))) {
				continue;
			}
			Park(pc);
		}
		if (currentMount) {
			PlaceMount(forMenu);
		}
	}

	/// <summary>
	/// Puts the current mount away, unless the runner is riding it, and takes its animations off the
	/// runner.
	/// </summary>
	public void UnloadMount()
	{
		PlayerController player = PlayerController.GetInstance;
		if (currentMount) {
			PowerupControl mount = currentMount;
			currentMount = null;
			if (player == null || player.currMount != mount) {
				Park(mount);
			}
		}
		if (mountAnimationsLoaded && player != null) {
			player.UnloadMountAnimations();
		}
		mountAnimationsLoaded = false;
	}

	public PowerupControl GetCurrentMount()
	{
		return currentMount;
	}

	/// <summary>
	/// The pickup of the mount item's kind: matched by its upgrade, else by its product key naming the
	/// kind.
	/// </summary>
	private PowerupControl MountFor(MountItem mount)
	{
		PowerupType? kind = null;
		foreach (PowerupControl pc in powerups) {
			if (pc.isMount && mount.mountUpgrade != null && pc.upgradeType == mount.mountUpgrade.upgradableType) {
				kind = pc.powerupType;
				break;
			}
		}
		if (kind == null && !string.IsNullOrEmpty(mount.productKey)) {
			foreach (PowerupControl pc in powerups) {
				if (pc.isMount && mount.productKey.ToLower().Contains(pc.powerupType.ToString().ToLower())) {
					kind = pc.powerupType;
					break;
				}
			}
		}
		if (kind == null) {
			UtilScript.LogError("PowerupManager: no mount pickup for " + mount.productKey);
			return null;
		}
		return GetIdlePowerup(kind.Value);
	}

	/// <summary>
	/// Where the menu and the start of a run show the mount: 12 ahead of the second tile, raised by one
	/// except for the pogo stick. In the menu it cannot be run into.
	/// </summary>
	private void PlaceMount(bool forMenu)
	{
		currentMount.transform.parent = transform;
		currentMount.Renderers(true);
		if (currentMount.collider) {
			currentMount.collider.enabled = !forMenu;
		}
		TileGenerator tileGenerator = TileGenerator.GetInstance;
		if (tileGenerator != null && tileGenerator.secondTileLocation != null) {
			float offsetAmt = currentMount.powerupType == PowerupType.Pogo ? 0f : 1f;
			currentMount.transform.position = tileGenerator.secondTileLocation.position + new Vector3(0, offsetAmt, 12);
		}
	}

	/// <summary>
	/// Takes a pickup off its tile, or hides it, and puts it in the pool.
	/// </summary>
	private void Park(PowerupControl pc)
	{
		Tile tile = pc.transform.parent ? pc.transform.parent.GetComponent<Tile>() : null;
		if (pc.isBeingUsed && tile != null && tile.currentPowerUp == pc) {
			pc.RemoveFromScene(tile);
		} else {
			pc.isBeingUsed = false;
			pc.Renderers(false);
			pc.transform.parent = transform;
			pc.transform.localPosition = Vector3.zero;
			pc.transform.position = PoolPosition();
		}
		if (pc.collider) {
			pc.collider.enabled = true;
		}
	}

	// ----- Power-ups

	/// <summary>
	/// The pelican that carries the runner off after a resurrect: an idle one if there is one.
	/// </summary>
	public PowerupControl GetPelican()
	{
		PowerupControl pelican = GetIdlePowerup(PowerupType.Pelican);
		if (pelican == null) {
			pelican = powerups.Find(pc => pc.powerupType == PowerupType.Pelican);
		}
		return pelican;
	}

	/// <summary>
	/// Off (at game over) stops every pickup's effects and takes the pickups off the sparkle lists; on
	/// (on resurrect) puts the pickups on the track back on them.
	/// </summary>
	public void ToggleAllParticles(bool on)
	{
		foreach (PowerupControl pc in powerups) {
			pc.EnableParticlesOnBillboard(false);
			if (on) {
				if (pc.isBeingUsed) {
					pc.EnableParticlesOnBillboard(true);
				}
				continue;
			}
			foreach (ParticleSystem ps in pc.GetComponentsInChildren<ParticleSystem>(true)) {
				ps.Stop();
			}
			if (pc.particleOnActivate) {
				pc.particleOnActivate.Stop();
			}
			if (pc.particleOnFollow) {
				pc.particleOnFollow.Stop();
			}
			StopAccessoryParticles(pc.powerUpAccessory1Instance);
			StopAccessoryParticles(pc.powerUpAccessory2Instance);
		}
	}

	private void StopAccessoryParticles(PowerUpAccessory accessory)
	{
		if (accessory && accessory.particlesOnEnable) {
			accessory.particlesOnEnable.Stop();
		}
	}
}
