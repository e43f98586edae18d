/*
 * Logs the name of every collider that enters this object's trigger.
 */
using UnityEngine;

public class DebugTrigger : MonoBehaviour {

    void OnTriggerEnter(Collider c)
    {
        Debug.Log("Detected collider " + c.name);
    }
}
