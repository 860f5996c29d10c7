/*
 * Keeps a camera rig on the player every physics step and runs short timed coroutines that lower
 * and level the camera while sliding through certain tiles, raise it again afterwards, turn the
 * rig and shake the camera. FixedUpdate drives everything: it reads the player's sliding, boosting
 * and jumping state and the tile generator's current tile type to decide which coroutine to start.
 * DropCamera, RaiseCamera and ResetCamera share origCamPos and origCamRot as the camera's rest
 * pose, and dropCamera records whether the camera is currently lowered. The first instance to run
 * Awake becomes the static instance, and any later one destroys its GameObject.
 */
using UnityEngine;
using System.Collections;

public class CameraArm : MonoBehaviour 
{
	private Chaser chaser;
	
    public bool turning;
    public bool dropCamera;
	
	public Transform myCamera;

	public Transform mainCamTransform;
	
	private Transform myTransform;
	private Transform player;
	private PlayerController playerScript;
	
	private TileGenerator tileGenerator;

    private Vector3 origCamPos = Vector3.zero;
    private Quaternion origCamRot = Quaternion.identity;

    /// <summary>
    /// Counts the remaining shake steps. ScreenShake refills it, ScreenShakeRoutine counts it down,
    /// and 0 means no shake is running.
    /// </summary>
    private int shakeTimer = 0;
	
	private Vector3 startPosition = new Vector3(-5.913555f, 5.555769f, 1.191005f);
	private Vector3 startRotation = new Vector3(25, 145, 0);
	
	public static CameraArm instance;

	void Awake()
    {
        // The first instance wins. A duplicate destroys its own GameObject, so only one rig
        // responds to the static instance.
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            GameObject.Destroy(this.gameObject);
        }
    }

    // Use this for initialization
    void Start() 
    {
		myTransform = transform;
		
		playerScript = PlayerController.GetInstance;
		player = playerScript.gameObject.transform;
		
		tileGenerator = TileGenerator.GetInstance;
	}
	
    void FixedUpdate() 
    {
		if (GameHud.GetInstance.inMainMenu == true)
		{
			// The parent check makes the main-menu offsets apply once, when the camera is not yet
			// under the player, rather than every step.
			if (myCamera.parent != player)
			{
				SetMainMenuOffsets();
			}
		}

        // The camera drops only while sliding without a boost, when it is not already dropped, and
        // only on the two slide-avoid tile types.
        if (playerScript.sliding > 0 && playerScript.boosting == false && dropCamera == false)
        {
            if (tileGenerator.currentTile.currentType == Tile.TileType.JumpSlideAvoidDeath || tileGenerator.currentTile.currentType == Tile.TileType.SlideAvoidDeath)
            {
                // DropCamera sets dropCamera to true before its first yield, so the next
                // FixedUpdate sees the flag and does not start a second drop.
                StartCoroutine("DropCamera");
            }
        }
        
        // Once the current tile is neither slide-avoid type, the camera is raised. RaiseCamera
        // clears dropCamera before its first yield, so this starts it only once.
        if (dropCamera == true && (tileGenerator.currentTile.currentType != Tile.TileType.JumpSlideAvoidDeath && tileGenerator.currentTile.currentType != Tile.TileType.SlideAvoidDeath))
        {
            StartCoroutine("RaiseCamera");
        }
		
		if (chaser == null)
		{
			chaser = Chaser.instance;
		}
		
		// The rig holds its own height only during a jump on a non-roof tile with the player no
		// more than 1.5 below the last floor, and with the rig already within 0.01 of that floor
		// minus 1.5. For example, with lastFloorTouched at 10, y is frozen only while the rig sits
		// at about 8.5; otherwise the rig follows the player fully.
		if (playerScript.jumping == false || TileGenerator.GetInstance.currentTile.myType == Tile.TileType.ToRoof || (player.position.y < playerScript.lastFloorTouched - 1.5f || Mathf.Abs(myTransform.position.y - (playerScript.lastFloorTouched - 1.5f)) > 0.01f))
		{
			myTransform.position = new Vector3(player.position.x, player.position.y, player.position.z);
		}
        else
        {
            myTransform.position = new Vector3(player.position.x, myTransform.position.y, player.position.z);
        }
    }

    public enum CameraPosition
    {
        mainMenu,
        startGame
    }

    public void SetInitialCameraPos()
    {
        // Zero and identity act as "not recorded yet". The rotation is also re-recorded when its
        // yaw no longer matches the camera's, as after a turn.
        if (origCamPos == Vector3.zero)
        {
            origCamPos = myCamera.transform.localPosition;
        }

        if (origCamRot == Quaternion.identity || origCamRot.eulerAngles.y != myCamera.transform.rotation.eulerAngles.y)
        {
            origCamRot = myCamera.transform.rotation;
        }
    }

    IEnumerator DropCamera()
    {
        StopCoroutine("RaiseCamera");

        chaser.makeInvisible = true;
        dropCamera = true;

        if (origCamPos == Vector3.zero)
        {
            origCamPos = myCamera.transform.localPosition;
        }

        if (origCamRot == Quaternion.identity || origCamRot.eulerAngles.y != myCamera.transform.rotation.eulerAngles.y)
        {
            origCamRot = myCamera.transform.rotation;
        }

        // The pitch is read once and removed in 7 equal steps, so the camera ends level. For
        // example, a 30 degree pitch rotates by about -4.29 per step. Each step also moves the
        // camera at most 0.7145 toward the rig's height plus 0.5, about 5 units in total.
        float rotateAmount = myCamera.rotation.eulerAngles.x;
        int i = 0;
        while (i < 7)
        {     
            myCamera.position = Vector3.MoveTowards(myCamera.position, new Vector3(myCamera.position.x, myTransform.position.y + 0.5f, myCamera.position.z), 0.7145f);

			yield return new WaitForSeconds(0.0125f);

            myCamera.Rotate(-rotateAmount / 7, 0, 0);

            i++;
        }
    }

    IEnumerator RaiseCamera()
    {
        StopCoroutine("DropCamera");

        dropCamera = false;
		
		// Before the game has started, the raise only clears the flag and leaves the pose as it
		// is.
		if ( !tileGenerator.startGame )
		{
			yield break;
		}

        // yAmount is how far the camera's local height sits below its rest height. rotateAmount is
        // the pitch gap to mainCamTransform, split over the same 7 steps as the drop.
        float yAmount = origCamPos.y - myCamera.transform.localPosition.y;

        float rotateAmount = mainCamTransform.rotation.eulerAngles.x - myCamera.rotation.eulerAngles.x;

        int i = 0;
        while (i < 7)
        {
            myCamera.position = Vector3.MoveTowards(myCamera.position, new Vector3(myCamera.position.x, myTransform.position.y + yAmount - 0.5f, myCamera.position.z), 0.7145f);
            yield return new WaitForSeconds(0.0125f);

            myCamera.Rotate(rotateAmount / 7, 0, 0);

            i++;
        }

        chaser.makeInvisible = false;
        
        // ResetCamera snaps to the exact rest pose, which removes any leftover from the stepped
        // movement.
        ResetCamera();
    }

    public void ResetCamera()
    {
        // Both coroutines are stopped first, so that neither can overwrite the restored pose on a
        // later step.
        StopCoroutine("RaiseCamera");
        StopCoroutine("DropCamera");

        Quaternion newRotation = Quaternion.identity;
        // The pitch comes from the stored rest rotation, while yaw and roll come from the rig, so
        // the camera faces the rig's current heading.
        newRotation.eulerAngles = new Vector3(origCamRot.eulerAngles.x, myTransform.rotation.eulerAngles.y, myTransform.rotation.eulerAngles.z);

        myCamera.transform.rotation = newRotation;
        myCamera.localPosition = origCamPos;
    }

    public void Turn(float direction)
    {
        StartCoroutine(TurnRoutine(direction));
    }
    
    /// <summary>
    /// Ten steps of 9 degrees make a 90 degree turn whose sign follows direction, about 0.1 s in
    /// all. Calls are not stopped, so two quick calls overlap and add up.
    /// </summary>
    IEnumerator TurnRoutine(float direction)
    {
        turning = true;
        int i = 0;

        while (i < 10)
        {
            myTransform.Rotate(0, direction * 9, 0);
            yield return new WaitForSeconds(0.01f);
            i++;
        }
        turning = false;
    }

    public void ScreenShake(bool dead)
    {
        // While a shake runs, only the timer is refilled: 16 steps, or 30 on death. This lengthens
        // the running routine instead of starting a second one.
        if (shakeTimer > 0)
        {
            shakeTimer = 16;
            if (dead == true)
            {
                shakeTimer = 30;
            }
        }
        else
        {
            shakeTimer = 16;
            if (dead == true)
            {
                shakeTimer = 30;
            }
            StartCoroutine("ScreenShakeRoutine");
        }
    }
	
	public void StopShaking()
	{
		shakeTimer = 0;
	}

    public IEnumerator ScreenShakeRoutine()
    {
        // Even counts snap back to the position captured at the start, and odd counts jitter up to
        // 0.2 locally. 16 steps at 0.04 s last about 0.64 s. StopShaking ends the loop at its next
        // check, and the position is then restored.
        Vector3 originalCamPos = myCamera.localPosition;

        while (shakeTimer > 0)
        {
            if (shakeTimer % 2 == 0)
            {
                myCamera.localPosition = originalCamPos;
            }
            else
            {
                myCamera.Translate(Random.Range(-0.2f, 0.2f), Random.Range(-0.2f, 0.2f), 0);
            }

            shakeTimer--;
            yield return new WaitForSeconds(0.04f);
        }

        myCamera.localPosition = originalCamPos;
        yield break;
    }

	public void SetCameraPositionRotation()
	{
		myCamera.position = startPosition;
		myCamera.rotation = Quaternion.Euler(startRotation);
	}
	
	public void SetMainMenuOffsets()
	{
		// Parenting to the player makes the local offset and pitch follow the player from then on.
		myCamera.parent = player;
		myCamera.transform.localPosition = new Vector3(0, 5.217637f, -3.958557f);
		
		myCamera.transform.localRotation = Quaternion.Euler(33.5f, 0, 0);
	}
}
