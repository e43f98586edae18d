using UnityEngine;

// Script used to rotate hangar pad for demo scene
public class OBRELINTurnTable : MonoBehaviour
{
	public float speed ;
	
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Right-multiplying spins around local Y, speed degrees per second.
		transform.rotation = transform.rotation * Quaternion.Euler(0f, speed * Time.deltaTime, 0f) ;
	}
}
