/*
 * Logs this object's name at error level whenever it is enabled or disabled.
 */
using UnityEngine;

public class WhoActivatedMe : MonoBehaviour 
{
    void OnEnable() 
    {
        Debug.LogError("------------------- " + name + " was enabled");
    }

    void OnDisable() 
    {
        Debug.LogError("------------------- " + name + " was disabled");
    }
}
