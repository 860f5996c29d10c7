/*
 * Controls an accessory that attaches to the player during a power-up. Activate parents it to an
 * attach point at a fixed local offset and shows its renderers; DeActivate hides it and moves it
 * to the tile generator's pool. PutToSleep switches an optional child rigidbody between a
 * kinematic trigger at its rest pose and a falling physics body.
 */
using UnityEngine;

public class PowerUpAccessory : MonoBehaviour {

    public Vector3 posRelativeToPlayer;
    public Vector3 rotRelativeToPlayer;

    public ParticleSystem particlesOnEnable;

    public GameObject animatableObj;
    public Renderer myRenderer;

    private Renderer[] myRenderers;

    private TileGenerator tileGenerator;
    Rigidbody myRigidbody;
    Collider myCollider;
    Vector3 origPos;
    Quaternion origRot;

	// Use this for initialization
	void Awake () {
        // Renderers are gathered once from the children, and Awake then hides them, so the
        // accessory stays invisible until Activate.
        if (myRenderers == null || myRenderers.Length == 0)
        {
            myRenderers = GetComponentsInChildren<Renderer>();
        }
        Renderers(false);

        if (animatableObj)
        {
            myRigidbody = animatableObj.GetComponentInChildren<Rigidbody>();
            myCollider = animatableObj.GetComponentInChildren<Collider>();
            origPos = animatableObj.transform.localPosition;
            origRot = animatableObj.transform.localRotation;
        }
        PutToSleep(true);
	}

    void Start()
    {
        tileGenerator = TileGenerator.GetInstance;
        transform.rotation = Quaternion.identity;
    }

    /// <summary>
    /// With sleep true it restores the animatable child's saved local pose and makes the body
    /// kinematic with a trigger collider. With false it enables gravity and solid collision. Either
    /// way it returns the rigidbody so a caller can push it, or null when there is none.
    /// </summary>
    public Rigidbody PutToSleep(bool sleep)
    {
        if (animatableObj && sleep)
        {
            animatableObj.transform.localPosition = origPos;
            animatableObj.transform.localRotation = origRot;
        }
        if (myRigidbody)
        {
            myRigidbody.isKinematic = sleep;
            myRigidbody.useGravity = !sleep;
            myCollider.isTrigger = sleep;
            return myRigidbody;
        }
        return null;
    }

    public void Activate(Transform attachPoint)
    {
        PutToSleep(true);
        Renderers(true);
        transform.parent = attachPoint;
        transform.localPosition = posRelativeToPlayer;
        transform.localRotation = Quaternion.Euler(rotRelativeToPlayer.x, rotRelativeToPlayer.y, rotRelativeToPlayer.z);
        if (particlesOnEnable)
        {
            particlesOnEnable.Play();
        }
    }

    public void DeActivate()
    {
        PutToSleep(true);
        Renderers(false);
        transform.parent = tileGenerator.poolGameObject;
        transform.position = tileGenerator.poolPosition;
    }

    void Renderers(bool enabled)
    {
        foreach (Renderer r in myRenderers)
            r.enabled = enabled;
    }
}
