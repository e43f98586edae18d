using UnityEngine;

// This script is used on nebula object example to move it and reset its position on a range
// so it'll look like an infinite object.
public class OBRELINNebula : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Moves 1000 units per second toward -Z. Wrapping from -2150 to +2150 makes a 4300-unit
		// loop.
		transform.position -= Vector3.forward * Time.deltaTime * 1000f ;

		// If it's on a given range, put it other side of the map
		if(transform.position.z < -2150)
		{
			Vector3	newPos = transform.position ;
			newPos.z = 2150 ;
			transform.position = newPos ;

			// Also, rotate and scale it to give more variety
			transform.rotation = Random.rotation ;
			// Integer Range excludes its maximum, so scale is 200 to 799.
			transform.localScale = new Vector3(1f, 1f, 1f) * Random.Range(200, 800) ;
		}
	}
}
