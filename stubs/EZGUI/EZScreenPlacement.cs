// Stand-in for EZ GUI's EZScreenPlacement (keeps an object at a place on the screen of a camera): written for this project from
// how the game calls it, not EZ GUI's code. Nothing is drawn, so it only keeps the camera it places against.
using UnityEngine;

public class EZScreenPlacement : MonoBehaviour
{
    public Camera renderCamera;
}
