using UnityEngine;

// Simple script to send "OnSpawned" event to simulate an InstanceManager spawn
public class OBRELINDummyEvent : MonoBehaviour
{

	// Use this for initialization
	void Start ()
	{
		// Send a OnSpawned message ot emulate a spawn
		BroadcastMessage("OnSpawned", SendMessageOptions.DontRequireReceiver) ;
	}
}
