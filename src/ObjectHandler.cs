using UnityEngine;
/// <summary>
/// 
/// Knows when the controller is not resposible for destoying Mesh objects that are not needed 
/// and destroys them on Arrival. 
/// </summary>

public class ObjectHandler : MonoBehaviour {
	/// <summary>
	/// Start runs before the first Update, so the object never renders a frame.
	/// </summary>
	void Start () {
		Object.Destroy (gameObject);
	}
}
